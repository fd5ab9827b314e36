using UnityEngine;

namespace GameViews.Settings.Impl
{
	/// <summary>
	/// The Apply button of a graphics panel: gathers the pending changes of the panel's settings
	/// into one set, then changes the screen mode and vsync only where they differ from the
	/// current ones.
	/// </summary>
	public class ApplyGraphicsChanges : MonoBehaviour
	{
		public IApplyableGraphicsSettingsContainer[] graphicsSettings = new IApplyableGraphicsSettingsContainer[0];

		public void Apply()
		{
			var settings = new GraphicsSettingsData {
				resolution = Utils.Screen.currentResolution,
				fullScreen = Utils.Screen.fullScreen,
				vSyncMode = QualitySettings.vSyncCount
			};

			foreach (var container in graphicsSettings) {
				if (container.Result.hasChanges) {
					container.Result.ApplyChangesTo(ref settings);
				}
			}

			if (settings.needsResolutionChange) {
				Utils.Screen.SetResolution(settings.resolution, settings.fullScreen);
			}
			if (settings.needsVSyncChange) {
				QualitySettings.vSyncCount = settings.vSyncMode;
			}

			DynamicEvent.Raise(Constants.kEvent_GraphicsSettingsChanged);
		}

		public void DiscardPendingChanges()
		{
			foreach (var container in graphicsSettings) {
				container.Result.DiscardPendingChanges();
			}
		}
	}
}
