/*
 * Holds the names of player and story events, plus fixed time spans and a flag used by player
 * logic. Each event name equals its identifier without the kEvent_ prefix. The time values are
 * built through Utils.Time.ForHours, and the flag is a compile-time false.
 */
namespace Game.Player {
    public static class Constants {
        /// <summary>
        /// These are const, so their values are copied into the code that uses them when that code
        /// is built. Each string must stay distinct, because two events that shared a value could
        /// not be told apart by anything matching on the string.
        /// </summary>
        public const string kEvent_PlayerChangedState = "PlayerChangedState";
        public const string kEvent_PlayerLeftCity = "PlayerLeftCity";
        public const string kEvent_PlayerBeganTravellingTo = "PlayerBeganTravellingTo";
        public const string kEvent_PlayerArrivedAtCity = "PlayerArrivedAtCity";
        public const string kEvent_PlayerPassingNightInCity = "PlayerPassingNightInCity";
        public const string kEvent_PlayerFinishedNightInCity = "PlayerFinishedNightInCity";
        public const string kEvent_PlayerFinishedCityStory = "PlayerFinishedCityStory";

        public const string kEvent_PlayerSleptRough = "PlayerSleptRough";

        /// <summary>
        /// This group covers the steps of travel between cities, from finishing a time segment to
        /// finishing a journey story.
        /// </summary>
        public const string kEvent_PlayerFinishedIntermediateJourneyTimeSegment = "PlayerFinishedIntermediateJourneyTimeSegment";
        public const string kEvent_PlayerJourneyTimeSegmentContinued = "PlayerJourneyTimeSegmentContinued";
        public const string kEvent_PlayerJourneyStoryPoint = "PlayerJourneyStoryPoint";
        public const string kEvent_PlayerReadyForStory = "PlayerReadyForStory";
        public const string kEvent_PlayerChangedCourse = "PlayerChangedCourse";
        public const string kEvent_PlayerFinishedJourneyStory = "PlayerFinishedJourneyStory";

        public const string kEvent_PlayerFinishedConversation = "PlayerFinishedConversation";
        public const string kEvent_PlayerChangedTransport = "PlayerChangedTransport";
        public const string kEvent_PlayerChangedAudioScape = "PlayerChangedAudioScape";

        /// <summary>
        /// These two events are raised on different paths, one requested by a story and one by
        /// incidents, though both concern the same presence.
        /// </summary>
        public const string kEvent_StoryRequestedFoggPresenceChanged = "StoryRequestedFoggPresenceChanged";
        public const string kEvent_IncidentWorthyFoggPresenceChanged = "IncidentWorthyFoggPresenceChanged";

        public const string kEvent_PlayerHealthChangedTo = "PlayerHealthChangedTo";

        /// <summary>
        /// These cover money gained or spent in cities: bank funds, begging and market purchases.
        /// </summary>
        public const string kEvent_PlayerMoneyChangedTo = "PlayerMoneyChangedTo";
        public const string kEvent_PlayerGotFundsFromBank = "PlayerGotFundsFromBank";
        public const string kEvent_PlayerWentBegging = "PlayerWentBegging";

        public const string kEvent_PlayerEnteredMarket = "PlayerEnteredMarket";
        public const string kEvent_PlayerLeftMarket = "PlayerLeftMarket";
        public const string kEvent_PlayerBoughtPreciousItem = "PlayerBoughtPreciousItem";

        public const string kEvent_PlayerReceivedClue = "PlayerReceivedClue";
        public const string kEvent_PlayerPlannedRoute = "PlayerPlannedRoute";

        public const string kEvent_PlayerDidBribe = "PlayerDidBribe";

        public const string kEvent_PlayerJourneyAvailabilityChanged = "PlayerJourneyAvailabilityChanged";

        public const string kEvent_PlayerSkippedClock = "PlayerSkippedClock";

        public const string kEvent_VisitedFirstMarket = "VisitedFirstMarket";
        public const string kEvent_TappedClockAndSkipped = "TappedClockAndSkipped";
        public const string kEvent_PlayerExploredCurrentCity = "PlayerExploredCurrentCity";

        public const string kEvent_PlayerRouteHistoryChanged = "PlayerRouteHistoryChanged";
        public const string kEvent_PlayerDroppedItem = "PlayerDroppedItem";

        public const string kEvent_PlayerInventoryModified = "PlayerInventoryModified";

        public const string kEvent_PlayerDidLoseSuitcase = "PlayerDidLoseSuitcase";
        public const string kEvent_PlayerDidLoseAllSuitcases = "PlayerDidLoseAllSuitcases";
        public const string kEvent_PlayerDidSellForProfit = "PlayerDidSellForProfit";

        public const string kEvent_StoryReportedIncident = "StoryReportedIncident";
        public const string kEvent_StoryRequestedShowClockUI = "StoryRequestedShowClockUI";

        public const string kEvent_PlayerCrossedDateLine = "PlayerCrossedDateLine";

        /// <summary>
        /// This is a morning time of 6 hours, built with ForHours.
        /// </summary>
        public static readonly Utils.Time kPlayerMorningTime = Utils.Time.ForHours(06);

        /// <summary>
        /// These are spans of time that particular activities take. They are static readonly rather
        /// than const because Utils.Time is not a constant type.
        /// </summary>
        public static readonly Utils.Time kTimeToForceRoughSleeping = Utils.Time.ForHours(2);
        public static readonly Utils.Time kTimeToPassForExploreContent = Utils.Time.ForHours(4);
        public static readonly Utils.Time kTimeToPassForBegging = Utils.Time.ForHours(8);
        public static readonly Utils.Time kTimeToPassForBanking = Utils.Time.ForHours(2);

        /// <summary>
        /// This is a fixed false, so any branch that tests it stays on the path with the intro.
        /// </summary>
        public static readonly bool kSkipLondonIntro = false;
    }
}
