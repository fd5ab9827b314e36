namespace GameViews.GameMenu
{
	/// <summary>
	/// Event names raised by the in-game menu.
	/// </summary>
	public static class Constants {
		public const string kEvent_GameMenuRequestedClose = "GameMenuRequestedClose"; // event when they tap to close the GameMenu
		/// <summary>
		/// Listeners reset the game on this event.
		/// </summary>
		public const string kEvent_GameMenuRequestedGameReset = "GameMenuRequestedGameReset"; // event when they tap to reset the game
		public const string kEvent_GameMenuRequestedCredits = "GameMenuRequestedCredits"; // event when they tap to see the credits

	}
}
