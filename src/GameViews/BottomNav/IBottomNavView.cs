/*
 * Show-hide bottom navigation view holding a settable Fogg panel view.
 */
namespace GameViews.BottomNav
{
    public interface IBottomNavView : IShowHideView {
        IFoggPanelView foggPanelView { get; set; }
    }
}
