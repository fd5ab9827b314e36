/*
 * Show-hide view that takes and displays a screenshot, with a button toggle.
 */
namespace GameViews.Screenshot
{
    public interface IScreenshotView:IShowHideView 
	{
        bool showScreenshotButton { get; set; }
        void TakeScreenshotAndDisplay();
    }
}
