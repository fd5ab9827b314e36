/*
 * Creates a tooltip view from the given tooltip info.
 */
namespace GameViews.Tooltip
{
    public interface ITooltipManagerView {
		TooltipView CreateTooltipView(TooltipInfo tooltipInfo);
    }
}
