/*
 * UI background view with instant show, hide and set-shown calls.
 */
namespace GameViews.UIBackground
{
    public interface IUIBackgroundView : IShowHideView {
        void ShowInstantly();
        void HideInstantly();
        void SetIsShownInstant(bool isShown);
    }
}
