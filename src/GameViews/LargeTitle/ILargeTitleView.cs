/*
 * Show-hide view for a large title with settable text and scale.
 */
namespace GameViews.LargeTitle
{
    public interface ILargeTitleView : IShowHideView {
        string titleText { get; set; }
        float scale { get; set; }
    }
}
