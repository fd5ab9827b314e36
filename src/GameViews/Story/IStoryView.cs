/*
 * Story view: SetupStory starts from a stitch name with a skin, ClearStory removes it, hasStory
 * reports it, and currentText exposes the text.
 */
namespace GameViews.Story
{
	public enum StorySkin {
		Default,
        White,
		Prologue
    }

	public interface IStoryView : IShowHideView {
        bool hasStory { get; }
        void SetupStory(string storyStartStitch, StorySkin skin);
		void ClearStory();
		void EnableDebugFastMode();
		bool useRotationTransitionIn { get; set; }

		string currentText { get; }
	}
}
