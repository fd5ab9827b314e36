/*
 * Timetable, cost and health data for journeys: ticket, extra baggage and hotel costs, sailing
 * days, bribe costs, and how journeys and item sets change health. The two enums are option
 * arguments, ExtremeConditionType for ExtremeConditionOf and HealthConditionType for
 * HealthAffectingConditionsOfJourney. Custom journeys are reached through a read view and a
 * mutable view that extends it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Weekday = GameData.Constants.Weekday;
using GameResources.Items;
using GameResources.MapData;
using Time = Utils.Time;

namespace GameData.Journeys {
	public enum ExtremeConditionType {
		Best,
		Worst,
	}

	public enum HealthConditionType {
		All,
		OnlyNegative,
	}

	public interface IJourneyData {
		ReadOnlyCollection<IJourneyInfo> allJourneys { get; }
		ReadOnlyCollection<IJourneyInfo> globallyVisibleJourneys { get; }
		ReadOnlyCollection<IJourneyInfo> AllJourneysWithSameTransportTypeAs (IJourneyInfo journey);
		MoneyValue CostOfTicketForJourney (IJourneyInfo journey);
		MoneyValue CostOfExtraBaggageForJourney (IJourneyInfo journey);
		MoneyValue CostOfHotelInCity(ICityInfo city);

		int DaysUntilNextSailingOf (IJourneyInfo journey);
		/// <summary>
		/// Takes the time to count from explicitly, whereas DaysUntilNextSailingOf takes only the
		/// journey.
		/// </summary>
		int DaysUntilNextSailingOfJourneyAfter(IJourneyInfo journey, Time time);
		IList<Weekday> ArrayOfSailingsFor (IJourneyInfo journey);
		bool CanJourneyStillDepartAfterTime (IJourneyInfo journey, Time time);
		
		/// <summary>
		/// Two bribe costs are declared for the same journey and day count; BribeDiscountFrom and
		/// BestItemSetForBribingOf cover the item-set side.
		/// </summary>
		MoneyValue BribeCostAfterItemsForJourney(IJourneyInfo journey, int daysToBringForward);
		MoneyValue BribeCostForJourney(IJourneyInfo journey, int daysToBringForward);
		float BribeDiscountFrom (IItemSet itemSet);
		IItemSet BestItemSetForBribingOf (IJourneyInfo journey);

		int HealthChangeOfJourneyOnDay (IJourneyInfo journey, int dayNumber);
		int HealthEffectPerDayOfJourney(IJourneyInfo journey);
		float HealthBoostPerDayOfBestItemSet (IJourneyInfo journey);
		float HealthBoostFromItemSet (IItemSet itemSet);
		IItemSet BestItemSetForRigoursOf (IJourneyInfo journey);
		/// <summary>
		/// Takes only a health value and a day count, with no journey.
		/// </summary>
		int HealthChangeOverDays (int healthValue, int numberOfDays);

		IJourneyTypeInfo ExtremeConditionOf (IJourneyInfo journey, ExtremeConditionType conditionType);

		IList<IJourneyTypeInfo> HealthAffectingConditionsOfJourney (IJourneyInfo journey, HealthConditionType healthConditionType);

		ICustomJourneyInfos customJourneys { get; }
		ICustomJourneyInfosMutable customJourneysMutable { get; }

	}
}
