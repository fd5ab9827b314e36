/*
 * Info card describing one journey's departure. The constructor fixes, once, whether the player
 * can embark now and builds the coloured rich-text description. The icon, luggage count and health
 * change are recomputed from player and journey data on every read. Equality and hashing use the
 * journey, the text and the embark flag, so a card rebuilt after the departure timing or embark
 * availability changes no longer equals the old one.
 */
using Game.Player;
using GameData.Journeys;
using GameResources;
using GameResources.MapData;
using UnityEngine;
using Hash = Utils.Hash;

namespace GameViews.InfoCard
{
	public class DepartureInfoCard : InfoCard
	{
		/// <summary>
		/// Field initialisers run before the constructor body, so these colours are already set
		/// when the description is built.
		/// </summary>
		public Color transportInfoTextColor = Color.white;
		public Color timeInfoTextColor = new Color32(202, 80, 80, 255);


		internal DepartureInfoCard(IJourneyInfo journey)
		{
			this.journey = journey;
			
			hasEmbarkButton = player.journeysAvailableToLeaveNow.Contains(journey);

			var timeDescription = player.DescriptionOfDaysUntilNextSailingOf(journey).ToLower();
			// When the next sailing is 0 days away, no departure time is appended. Otherwise a
			// space and the time description follow the day description.
			var leaveTimeString = (player.DaysUntilNextSailingOf(journey) == 0) ? string.Empty : " " + TextGen.Calendar.DescribeTimeToDeparture(0, (int)journey.info.departureTime.hours, journey.info.isFlexiblyTimed, false);

			markedUpText = string.Format("The <color=#{0}><b>{1}</b></color> departs for {2} <color=#{3}>{4}{5}</color>",
				transportInfoTextColor.ToHexString(),
				journey.info.routeNameForUseInClues,
				journey.destinationCity.displayName,
				timeInfoTextColor.ToHexString(),
				timeDescription,
				leaveTimeString);
		}


		public IJourneyInfo journey { get; private set; }
		public bool hasEmbarkButton { get; private set; }
		public string markedUpText { get; private set; }


		public Sprite transportIcon => assetData.IconForTransport(journey.info.transportType);
		public string transportTitle => journey.routeName;
		/// <summary>
		/// The journey's base luggage slots plus any extra the player gets for this journey.
		/// </summary>
		public int luggageCount => (journey.info.luggage.luggageSlots + player.ExtraLuggageForJourney(journey));
		
		public int healthChange
		{
			get
			{
				// The per-day health effect is accumulated over the journey's number of days, then
				// converted into the player's health units.
				var healthEffectPerDayOfJourney = journeysData.HealthEffectPerDayOfJourney(journey);
				var daysOfJourney = journey.info.numberOfDays;
				var healthChangeOverJourney = journeysData.HealthChangeOverDays(healthEffectPerDayOfJourney, daysOfJourney);
				var forPlayer = player.HealthFromInkHealth(healthChangeOverJourney);
				return forPlayer;
			}
		}


		public override bool Equals(object other)
		{
			var otherClueCard = other as DepartureInfoCard;
			return otherClueCard != null && (journey == otherClueCard.journey) && (markedUpText == otherClueCard.markedUpText) && (hasEmbarkButton == otherClueCard.hasEmbarkButton);
		}


		public override int GetHashCode()
		{
			return Hash.Combine(new[] { journey.GetHashCode(), markedUpText.GetHashCode(), hasEmbarkButton.GetHashCode() });
		}


		private static IPlayer player => Game.Static.player;
		private static IJourneyData journeysData => GameData.Static.journeyData;
		private static IAssetData assetData => GameResources.Static.assetData;
	}
}
