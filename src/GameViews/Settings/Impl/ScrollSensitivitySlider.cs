/*
 * Binds a child slider to the stored scroll sensitivity. Awake finds the Slider and ValueText
 * children, and Start loads the saved value. Each change stores the value and refreshes the label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings.Impl
{
    public class ScrollSensitivitySlider : MonoBehaviour
    {
        private Text _valueText;
        private Slider _slider;

        public void OnSliderValueChanged()
        {
            // Stored to two decimals, so 1.237 is saved as 1.24.
            PlayerPrefsReader.scrollSensitivity = (float)Math.Round(_slider.value, 2);

            UpdateText();
        }

        private void Awake()
        {
            _valueText = gameObject.FindChildWithName("ValueText").GetComponent<Text>();
            _slider = gameObject.FindChildWithName("Slider").GetComponent<Slider>();
        }

        private void Start()
        {
            _slider.value = PlayerPrefsReader.scrollSensitivity;
        }

        private void UpdateText()
        {
            // The label shows one decimal, so a stored 1.24 reads "1.2".
            _valueText.text = _slider.value.ToString("0.0");
        }
    }
}
