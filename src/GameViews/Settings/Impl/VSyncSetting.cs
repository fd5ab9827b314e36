using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings.Impl
{
    /// <summary>
    /// Vsync on or off on a graphics panel, held as a pending change until it is applied or
    /// discarded.
    /// </summary>
    public class VSyncSetting : MonoBehaviour, IApplyableGraphicsSettings
    {
        private Text _valueText;
        private int? _pendingVSyncMode;

        public bool hasChanges => _pendingVSyncMode.HasValue;

        public void OnToggleClicked()
        {
            // On is a sync on every vertical blank.
            _pendingVSyncMode = vSyncMode == 0 ? 1 : 0;
            UpdateText();
        }

        public void ApplyChangesTo(ref GraphicsSettingsData settings)
        {
            settings.vSyncMode = _pendingVSyncMode.Value;
        }

        public void DiscardPendingChanges()
        {
            _pendingVSyncMode = null;
            UpdateText();
        }

        private void Awake()
        {
            _valueText = gameObject.FindChildWithName("ValueText").GetComponent<Text>();
        }

        private void UpdateText()
        {
            _valueText.text = vSyncMode == 0 ? "OFF" : "ON";
        }

        private int vSyncMode => _pendingVSyncMode ?? QualitySettings.vSyncCount;
    }
}
