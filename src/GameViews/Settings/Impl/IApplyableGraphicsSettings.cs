/*
 * Holds a pending graphics state: resolution, full-screen flag and vSync count. Settings controls
 * implement the interface to report, apply into, or discard their unapplied edits to that state.
 */
using UnityEngine;

namespace GameViews.Settings.Impl
{
    public struct GraphicsSettingsData
    {
        public Resolution resolution;
        public bool fullScreen;
        public int vSyncMode;

        /// <summary>
        /// Either a different resolution or a different full-screen flag needs a screen mode
        /// change.
        /// </summary>
        public bool needsResolutionChange => !Utils.Screen.ResolutionEquality(resolution, Utils.Screen.currentResolution) ||
                                             fullScreen != Utils.Screen.fullScreen;

        public bool needsVSyncChange => vSyncMode != QualitySettings.vSyncCount;
    }

    [System.Serializable]
    public class IApplyableGraphicsSettingsContainer : IUnifiedContainer<IApplyableGraphicsSettings>
    {
    }

    public interface IApplyableGraphicsSettings {
        bool hasChanges { get; }

        void ApplyChangesTo(ref GraphicsSettingsData settings);
        void DiscardPendingChanges();
    }
}
