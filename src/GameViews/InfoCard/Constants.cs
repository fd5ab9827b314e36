namespace GameViews.InfoCard
{
	/// <summary>
	/// Event names raised by taps on info cards.
	/// </summary>
	public static class Constants {
		public const string kEvent_InfoCardTappedClue = "InfoCardTappedClue"; // event when they tap a clue
		public const string kEvent_InfoCardTappedGhost = "InfoCardTappedGhost"; // event when they tap on a ghost player (someone using the game at that time on that journey, but probably only part way along it)
		/// <summary>
		/// The journey tapped here is the one the player embarks on.
		/// </summary>
		public const string kEvent_InfoCardChoseEmbarkOnJourney = "InfoCardChoseEmbarkOnJourney"; // event when they tap a Journey
		public const string kEvent_InfoCardTappedOfflineSavedGhost = "InfoCardTappedOfflineSavedGhost"; // event when they tap a saved game progress
	}
}
