namespace Game.Multiplayer.Parse {
	public static class Constants {
		/// <summary>
		/// Raised when the player taps share; the save is uploaded so the shared playthrough is
		/// up to date.
		/// </summary>
		public const		string					kEvent_GameDidTapShare						= "GameDidTapShare";
	}
}
