/*
 * Events for the story view finishing one section and completing.
 */
namespace GameViews.Story
{
	public static class Constants {
		public const string kEvent_StoryViewDidFinishStorySection = "StoryViewDidFinishStorySection";
		public const string kEvent_StoryViewDidComplete = "StoryViewDidComplete";
    }
}
