/*
 * Menu modes and the cloud menu view that reports its current mode.
 */
namespace GameViews.Cloud
{
	public enum MenuMode {
		City,
		Travel,
		Hidden
	}

	public interface ICloudView : IShowHideView {
		bool slowDownAnimation {get;set;}
		MenuMode mode { get; }
	}
}
