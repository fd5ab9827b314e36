using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings.Impl
{
    /// <summary>
    /// The screen resolution on a graphics panel: stepped through the viable resolutions and held
    /// as a pending change until it is applied or discarded.
    /// </summary>
    public class ResolutionSetting : MonoBehaviour, IApplyableGraphicsSettings
    {
        private Text _valueText;
        private Resolution? _pendingResolution;

        public bool hasChanges => _pendingResolution.HasValue;

        public void OnPreviousClicked()
        {
            Step(Utils.Screen.PreviousResolutionThanGivenInList(resolution, Utils.Screen.currentViableResolutions));
        }

        public void OnNextClicked()
        {
            Step(Utils.Screen.NextResolutionThanGivenInList(resolution, Utils.Screen.currentViableResolutions));
        }

        public void ApplyChangesTo(ref GraphicsSettingsData settings)
        {
            settings.resolution = _pendingResolution.Value;
        }

        public void DiscardPendingChanges()
        {
            _pendingResolution = null;
            UpdateText();
        }

        private void Step(Resolution? to)
        {
            // Past either end of the list the shown resolution stays.
            _pendingResolution = to ?? resolution;
            UpdateText();
        }

        private void Awake()
        {
            _valueText = gameObject.FindChildWithName("ValueText").GetComponent<Text>();
        }

        private void UpdateText()
        {
            _valueText.text = resolution.ToString();
        }

        private Resolution resolution => _pendingResolution ?? Utils.Screen.currentResolution;
    }
}
