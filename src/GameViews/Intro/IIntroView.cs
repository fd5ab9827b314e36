/*
 * Intro sequence view reporting its length, progress and completion.
 */
namespace GameViews.Intro
{
	public interface IIntroView : IShowHideView {
		float sequenceLength { get; }
		float timeThroughSequence { get; }
		float proportionThroughSequence { get; }
		bool finished { get; }
	}
}
