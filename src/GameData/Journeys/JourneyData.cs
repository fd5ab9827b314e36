/*
 * Answers journey questions for the game. It lists and filters journeys from map data and prices
 * tickets, extra luggage, hotels and bribes. It also works out on which weekdays a journey sails
 * and how many days remain until the next sailing, and computes per-day health effects. Much of
 * the variation comes from Static.random values seeded by a route, journey or city name. Item sets
 * chosen by Static.gameData.items reduce bribe costs and add health boosts. It also owns the
 * custom-journey collection and exposes it both read-only and mutable.
 */
using UnityEngine;
using GameResources.MapData;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace GameData.Journeys
{
	public class JourneyData : MonoBehaviour, IJourneyData
	{
		private const float kMinBribeScaleFactor = 0.9f;
		private const float kMaxBribeScaleFactor = 1.6f;
		private const float kDayExponentForBribes = 1.8f;

		private const int kStandardHealthCostOfAllTravelling = -150;
		private const float kHealthCostReductionPerDay = 0.8f;
		
		private readonly MoneyValue kMinHotelCost = MoneyValue.ForPounds(65);
		private readonly MoneyValue kMaxHotelCost = MoneyValue.ForPounds(140);
		private readonly MoneyValue kCostOfHotelInBanklessCity = MoneyValue.ForPounds(10);

		private readonly MoneyValue kBasicBribeCost = MoneyValue.ForPounds(500);

		private CustomJourneyInfos _customJourneys = new CustomJourneyInfos();

		public ReadOnlyCollection<IJourneyInfo> allJourneys { get { return mapData.allJourneys; } }
		/// <summary>
		/// Rebuilt on every call from allJourneys, keeping only journeys whose notClued flag is
		/// false.
		/// </summary>
		public ReadOnlyCollection<IJourneyInfo> globallyVisibleJourneys
		{
			get {
				var result = new List<IJourneyInfo>();
				foreach (var journey in allJourneys)
				{
					if (!journey.notClued) result.Add(journey);
				}
				return result.AsReadOnly();
			}
		}

		/// <summary>
		/// Finds the transport types that share the given journey's category, and returns null when
		/// the category has none. Otherwise it returns every globally visible journey whose
		/// transport type is in that set, including the given journey when it is visible.
		/// </summary>
		public ReadOnlyCollection<IJourneyInfo> AllJourneysWithSameTransportTypeAs(IJourneyInfo journey)
		{
			var sameCategoryTransportTypes = mapData.transportCategories[journey.info.transportCategory];
			if (sameCategoryTransportTypes == null) return null;
			List<IJourneyInfo> sameCategoryTransportJourneys = new List<IJourneyInfo>();
			foreach (var otherjourney in globallyVisibleJourneys)
			{
				if (sameCategoryTransportTypes.Contains(otherjourney.info.transportType))
				{
					sameCategoryTransportJourneys.Add(otherjourney);
				}
			}
			return sameCategoryTransportJourneys.AsReadOnly();
		}

		public MoneyValue CostOfTicketForJourney(IJourneyInfo journey)
		{
			// The free-ticket ink flag is checked only while a game is running. When it is set,
			// the price is zero and no tweak or rounding is applied.
			if (journey.makeFreeVariable != null && game != null && game.player.ValueOfInkFlag(journey.makeFreeVariable)) return MoneyValue.zero;

			MoneyValue ticketCost = journey.info.cost;
			// Mathf.Lerp clamps its third argument to 0..1, so the base cost is multiplied by a
			// factor between 0.8 and 2.5 before being rounded.
			MoneyValue tweakedCost = ticketCost * Mathf.Lerp(kHealthCostReductionPerDay, 2.5f, Static.random.TweakValueForString(journey.routeName));
			return SupportingMaths.RoundToMeaningfulPrice(tweakedCost);
		}

		public MoneyValue CostOfExtraBaggageForJourney(IJourneyInfo journey)
		{
			MoneyValue baseRate = journey.info.luggage.extraLuggage.cost;
			// Same scheme as the ticket price, with the factor clamped between 0.8 and 1.4.
			MoneyValue tweakedCost = baseRate * Mathf.Lerp(kHealthCostReductionPerDay, 1.4f, Static.random.TweakValueForString(journey.routeName));
			return SupportingMaths.RoundToMeaningfulPrice(tweakedCost);
		}

		public MoneyValue CostOfHotelInCity(ICityInfo city)
		{
			// A city without a bank always charges £10. Otherwise the price lies between £65 and
			// £140, depending on the city's name.
			if (!city.hasBank) return kCostOfHotelInBanklessCity;
			return MoneyValue.Lerp(kMinHotelCost, kMaxHotelCost, Static.random.TweakValueForString(city.name));
		}
		
		public int DaysUntilNextSailingOf(IJourneyInfo journey) { return DaysUntilNextSailingOfJourneyAfter(journey, Static.gameData.clock.currentTime); }

		public int DaysUntilNextSailingOfJourneyAfter(IJourneyInfo journey, Utils.Time time)
		{
			var firstSailingPointAfter = NextSailingAfterTime(journey, time);
			// Difference in whole day numbers. For example, current day 10 and next sailing on day
			// 13 give 3. A sailing later the same day gives 0.
			int result = (int)firstSailingPointAfter.days - (int)time.days;
			return result;
		}

		private Utils.Time NextSailingAfterTime(IJourneyInfo journey, Utils.Time time)
		{
			var sailings = ArrayOfSailingsFor(journey);
			var gameData = Static.gameData;
			// Only the time-of-day part is passed, so the check compares hours against the daily
			// departure time.
			var canDepartAfterTime = CanJourneyStillDepartAfterTime(journey, time.hoursPart);
			int currentDay = (int)time.days;
			// If today's departure time has already passed, the search starts from tomorrow.
			var startDay = canDepartAfterTime ? currentDay : currentDay + 1;
			var firstDepartWeekday = gameData.DayOfWeekFromDayNumber(startDay);
			// Sailing weekdays are ordered by Constants.DaysBetweenWeekdays from the first
			// possible day, so First picks the nearest one. First throws on an empty list, so at
			// least one sailing day is required.
			var weekdaysInOrderAfterDepartTime = new List<Constants.Weekday>(sailings.OrderBy(weekday => Constants.DaysBetweenWeekdays(firstDepartWeekday, weekday)));
			var firstWeekdayPointAfter = weekdaysInOrderAfterDepartTime.First();
			// Resolved relative to startDay, to turn the weekday back into a day number.
			int firstSailingPointAfterDayNumber = gameData.DayNumberForRelativeWeekday(startDay, firstWeekdayPointAfter, 0);
			// The day number is turned into a time and the daily departure time is added to it.
			var result = Utils.Time.ForDays(firstSailingPointAfterDayNumber) + journey.info.departureTime;
			return result;
		}

		public IList<Constants.Weekday> ArrayOfSailingsFor(IJourneyInfo journey)
		{
			var result = new List<Constants.Weekday>();
			// Weekdays are produced by casting 0..count-1, so the enum's values must run
			// contiguously from zero.
			int weekdayCount = System.Enum.GetNames(typeof(Constants.Weekday)).Length;
			for (int i = 0; i < weekdayCount; i++)
			{
				result.Add((Constants.Weekday)i);
			}
			var numberOfDepartures = journey.info.departuresPerWeek;
			var journeySpecificSeed = journey.startCity.name + journey.info.journeySet;
			var departureDays = Static.random.CreateBooleanCombinationFromArrayWithSeed(result, numberOfDepartures, journeySpecificSeed);
			return departureDays;
		}

		public bool CanJourneyStillDepartAfterTime(IJourneyInfo journey, Utils.Time time)
		{
			// A time exactly equal to the departure time still counts as able to depart.
			var result = time <= journey.info.departureTime;
			return result;
		}

		public MoneyValue BribeCostAfterItemsForJourney(IJourneyInfo journey, int daysToBringForward)
		{
			var cost = MoneyValue.zero;
			// Zero or negative days skip the bribe calculation and cost nothing.
			if (daysToBringForward > 0)
			{
				var fullBribe = BribeCostForJourney(journey, daysToBringForward);
				// For example, an item-set power of 0.25 gives a multiplier of 0.75, so the player
				// pays 75% of the full bribe before rounding.
				var discount = 1f - BribeDiscountFrom(BestItemSetForBribingOf(journey));
				cost = SupportingMaths.RoundToMeaningfulPrice(discount * fullBribe);
			}
			return cost;
		}
		
		public MoneyValue BribeCostForJourney(IJourneyInfo journey, int daysToBringForward)
		{
			// Days are raised to the power 1.8: 1 day gives 1, and 2 days give about 3.48.
			float daysExponentFactor = Mathf.Pow(daysToBringForward, kDayExponentForBribes);
			float seedValue = Static.random.TweakValueForString(journey.name);
			float lerpedRandomFactor = Mathf.Lerp(kMinBribeScaleFactor, kMaxBribeScaleFactor, seedValue);

			var distanceEastScale = 1f + journey.startCity.distanceEastOfLondon;
			
			// Example: 2 days, distanceEastOfLondon 0.5 and random factor 1.0 give 500 × 1.5 × 1.0
			// × 3.48 ≈ 2611, which rounds to 2600 at two significant figures. The random factor is
			// clamped between 0.9 and 1.6.
			return (kBasicBribeCost * distanceEastScale * lerpedRandomFactor * daysExponentFactor).RoundToSignificantFigures(2);
		}
		
		public float BribeDiscountFrom(GameResources.Items.IItemSet itemSet)
		{
			return Static.gameData.items.AvailablePowerOfItemSet(itemSet);
		}

		public GameResources.Items.IItemSet BestItemSetForBribingOf(IJourneyInfo journey)
		{
			var result = Static.gameData.items.BestItemSetForPurposeOnJourney(GameResources.Items.ItemPurpose.Bribe, journey);
			return result;
		}

		public int HealthChangeOfJourneyOnDay(IJourneyInfo journey, int dayNumber)
		{
			var healthMod = HealthEffectPerDayOfJourney(journey) + HealthBoostPerDayOfBestItemSet(journey);
			// Each later day is scaled by another 0.8 and the result is truncated to an int. With
			// no conditions and no items, day 1 is -150, day 2 is -120 and day 3 is -96.
			healthMod *= Mathf.Pow(kHealthCostReductionPerDay, dayNumber - 1);
			return (int)healthMod;
		}

		public int HealthChangeOverDays(int healthValue, int numberOfDays)
		{
			// Sum of a geometric series with ratio 0.8. For example, -150 over 3 days gives -150 ×
			// (1 − 0.512) / 0.2 = -366.
			int totalDaysOfTravel = (int)(healthValue * (1 - Mathf.Pow(kHealthCostReductionPerDay, numberOfDays)) / (1-kHealthCostReductionPerDay));
			return totalDaysOfTravel;
		}

		public IJourneyTypeInfo ExtremeConditionOf(IJourneyInfo journey, ExtremeConditionType conditionType)
		{
			var includeWorst = conditionType == ExtremeConditionType.Worst;
			// Sorted ascending by healthMod, so the most harmful condition comes first and the
			// most helpful last.
			var sorted = new List<IJourneyTypeInfo>(HealthAffectingConditionsOfJourney(journey, HealthConditionType.All).OrderBy(condition => condition.healthMod));
			if (sorted.Count == 0) return null;
			if (includeWorst) {
				var worst = sorted.First();
				// Zero-effect conditions are never in the list, so the worst is returned only when
				// it is negative and the best only when it is positive. A journey with only
				// helpful conditions has no worst one.
				if (worst.healthMod > 0) return null;
				return worst;
			} else {
				var best = sorted.Last();
				if (best.healthMod < 0) return null;
				return best;
			}
		}

		public IList<IJourneyTypeInfo> HealthAffectingConditionsOfJourney(IJourneyInfo journey, HealthConditionType healthConditionType)
		{
			var onlyNegative = healthConditionType == HealthConditionType.OnlyNegative;
			var tags = journey.info.tags;
			var result = new List<IJourneyTypeInfo>();
			foreach (var tag in tags)
			{
				// Tags with no matching condition count as zero and are skipped.
				var condition = mapData.JourneyTypeForCondition(tag);
				var healthMod = condition != null ? condition.healthMod : 0;
				if (healthMod != 0)
				{
					if (!onlyNegative || healthMod < 0)
					{
						result.Add(condition);
					}
				}
			}
			return result;
		}

		public int HealthEffectPerDayOfJourney(IJourneyInfo journey)
		{
			var bestCondition = ExtremeConditionOf(journey, ExtremeConditionType.Best);
			int healthFromBest = bestCondition != null ? bestCondition.healthMod : 0;
			var worstCondition = ExtremeConditionOf(journey, ExtremeConditionType.Worst);
			int healthFromWorst = worstCondition != null ? worstCondition.healthMod : 0;
			// Example: best condition +40 and worst -60 give 40 − 60 − 150 = -170 per day before
			// item boosts.
			int healthMod = healthFromBest + healthFromWorst + kStandardHealthCostOfAllTravelling;
			
			return healthMod;
		}
		
		public float HealthBoostPerDayOfBestItemSet(IJourneyInfo journey)
		{
			return HealthBoostFromItemSet(BestItemSetForRigoursOf(journey));
		}

		public float HealthBoostFromItemSet(GameResources.Items.IItemSet itemSet)
		{
			if (itemSet != null)
			{
				// The item set's effect scale is weighted by how much of the set is currently
				// available, as reported by the items data.
				float healthMod = itemSet.scaleOfEffect * Static.gameData.items.AvailablePowerOfItemSet(itemSet);
				return healthMod;
			}
			else
			{
				return 0;
			}
		}

		public GameResources.Items.IItemSet BestItemSetForRigoursOf(IJourneyInfo journey)
		{
			var result = Static.gameData.items.BestItemSetForPurposeOnJourney(GameResources.Items.ItemPurpose.Health, journey);
			return result;
		}

		/// <summary>
		/// Both properties return the same instance, one through the read-only interface and one
		/// through the mutable one.
		/// </summary>
		public ICustomJourneyInfos customJourneys { get { return _customJourneys; } }
		public ICustomJourneyInfosMutable customJourneysMutable { get { return _customJourneys; } }

		private static IMapData mapData { get { return GameResources.Static.mapData; } }
		private Game.IGame game { get { return Game.Static.game; } }
		private int playthroughIndex { get { return game != null ? game.numberOfCompletions : 0; } }

		private void Awake() { }
	}
}
