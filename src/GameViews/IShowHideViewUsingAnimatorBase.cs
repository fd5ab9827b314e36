/*
 * Show-hide view with an adjustable animation speed and shown alpha.
 */
namespace GameViews
{
    public interface IShowHideViewUsingAnimatorBase : IShowHideView {
        float speed { get; set; }    
        float GetShownAlpha();
    }
}
