using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings.Impl
{
    /// <summary>
    /// Full screen on or off on a graphics panel, held as a pending change until it is applied or
    /// discarded.
    /// </summary>
    public class FullScreenSetting : MonoBehaviour, IApplyableGraphicsSettings
    {
        private Text _valueText;
        private bool? _pendingFullScreen;

        public bool hasChanges => _pendingFullScreen.HasValue;

        public void OnToggleClicked()
        {
            _pendingFullScreen = !fullScreen;
            UpdateText();
        }

        public void ApplyChangesTo(ref GraphicsSettingsData settings)
        {
            settings.fullScreen = _pendingFullScreen.Value;
        }

        public void DiscardPendingChanges()
        {
            _pendingFullScreen = null;
            UpdateText();
        }

        private void Awake()
        {
            _valueText = gameObject.FindChildWithName("ValueText").GetComponent<Text>();
        }

        private void UpdateText()
        {
            _valueText.text = fullScreen ? "ON" : "OFF";
        }

        private bool fullScreen => _pendingFullScreen ?? Utils.Screen.fullScreen;
    }
}
