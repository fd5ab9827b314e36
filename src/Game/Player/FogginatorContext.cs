namespace Game.Player {

	/// <summary>
	/// When the valet is asked for advice, which decides what he talks about.
	/// </summary>
	public enum FogginatorContext {
		ArrivingInCity,
		FromMarket,
		OnJourney,
		AfterStory,
	}
}
