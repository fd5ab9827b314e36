/*
 * Event name for queueing a Fogg speech bubble.
 */
namespace GameViews.BottomNav
{
	public static class Constants {
		public const string kEvent_AddFoggSpeechBubbleToQueue = "AddFoggSpeechBubbleToQueue";

	}
}
