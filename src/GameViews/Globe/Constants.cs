/*
 * Event names raised by the globe: tapping Fogg to look at the player, selecting a city, the start
 * and end of a route demonstration, and multiplayer ghost clicks and ghost selection changes.
 */
namespace GameViews.Globe
{
	public static class Constants {
        public const string kEvent_FoggTappedLookAtPlayer = "FoggTappedLookAtPlayer";
        public const string kEvent_GlobeSelectedCity = "GlobeSelectedCity";
		public const string kEvent_GlobeRouteDemonstrationDidBegin = "GlobeRouteDemonstrationDidBegin";
		public const string kEvent_GlobeRouteDemonstrationDidComplete = "GlobeRouteDemonstrationDidComplete";
        public const string kEvent_GlobeMultiplayerPlayerClickedOnGhostView = "GlobeMultiplayerPlayerClickedOnGhostView";
        public const string kEvent_GlobeMultiplayerGhostSelectionChanged = "GlobeMultiplayerGhostSelectionChanged";
	}
}
