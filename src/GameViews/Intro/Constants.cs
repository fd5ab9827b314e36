namespace GameViews.Intro
{
	public static class Constants {
		/// <summary>
		/// Listeners move on from the intro on this event.
		/// </summary>
		public const string kEvent_IntroSequenceFinished = "IntroSequenceFinished"; // event when the intro sequence completes
	}
}
