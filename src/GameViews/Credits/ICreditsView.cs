namespace GameViews.Credits
{
	/// <summary>
	/// Credits screen; the audio follows how far it is shown.
	/// </summary>
	public interface ICreditsView : IShowHideViewUsingAnimatorBase {
	}
}
