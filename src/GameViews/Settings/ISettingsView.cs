/*
 * Settings view with cog visibility, enter and back keys, and shown alpha.
 */
namespace GameViews.Settings
{
	public interface ISettingsView : IShowHideView {
		bool showSettingsCog { get; set; }
		void PressEnterKey();
		void PressBackKey();
		float GetShownAlpha();
	}
}
