/*
 * Common show-hide contract: ViewState runs through Hidden, Showing, Shown and Hiding, and the
 * ThenDoAction variants take an Action callback alongside showing or hiding.
 */
namespace GameViews
{
    using System;

    public enum ViewState {
        Hidden,
        Showing,
        Shown,
        Hiding
    }

	public interface IShowHideView {
        bool isShown { get; set; }
        ViewState viewState { get; }
        bool isVisible { get; }
        bool isFullyVisible { get; }
        bool isFullyHidden { get; }
        void Show();
        void Hide();
		void ShowAndThenDoAction(Action func);
        void HideAndThenDoAction(Action func);
    }
}
