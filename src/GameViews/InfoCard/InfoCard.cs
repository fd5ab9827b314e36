/*
 * Base info card with no state of its own. Because the base constructor is protected and the
 * subclass constructors are internal, the static factories build each kind of card.
 * SetHasBeenViewed does nothing unless a subclass overrides it.
 */
using GameData;
using GameData.Clues;
using GameData.Multiplayer;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.InfoCard
{
	public class InfoCard
	{
		protected InfoCard()
		{
		}

		public virtual void SetHasBeenViewed()
		{
		}


		public static InfoCard CreateInfoCardWithClue(Clue clue)
		{
			return new ClueInfoCard(clue);
		}


		public static InfoCard CreateInfoCardForDepartureOnJourney(IJourneyInfo journey)
		{
			return new DepartureInfoCard(journey);
		}


		public static InfoCard CreateInfoCardForGhost(Ghost ghost)
		{
			return new GhostInfoCard(ghost);
		}
	}
}
