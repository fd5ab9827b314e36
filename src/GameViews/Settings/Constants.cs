/*
 * Event name for a change to the graphics settings.
 */
namespace GameViews.Settings
{
	public static class Constants {
		public const string kEvent_GraphicsSettingsChanged = "GraphicsSettingsChanged";
	}
}
