using UnityEngine;
using Utils;

namespace GameViews.Settings.Impl
{
    public struct GraphicsSettingsData
    {
        public Resolution resolution;
        public bool fullScreen;
        public int vSyncMode;

        /// <summary>
        /// Either a size difference or a fullscreen toggle requires reapplying the screen mode.
        /// </summary>
        public bool needsResolutionChange => !Utils.Screen.ResolutionEquality(resolution, Utils.Screen.currentResolution) ||
                                             fullScreen != Utils.Screen.fullScreen;

        public bool needsVSyncChange => vSyncMode != QualitySettings.vSyncCount;
    }

    [System.Serializable]
    public class IApplyableGraphicsSettingsContainer : IUnifiedContainer<IApplyableGraphicsSettings>
    {
    }
}
