/*
 * Keeps a child slider in step with the "Text Speed" player preference. Each time the object is
 * enabled, the stored value is loaded into the slider. Each slider change writes the value back
 * and saves PlayerPrefs at once.
 */
using GameViews.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings.Impl
{
    public class TextSpeedSlider : MonoBehaviour
    {
        public const string kTextSpeedPlayerPrefName = "Text Speed";
        private Slider _slider;
        private float _textSpeedSlider = 1f;

        public float textSpeedSlider
        {
            get => _textSpeedSlider;
            // Each assignment persists immediately, including the ones made while loading in
            // GetInitialValue.
            set
            {
                _textSpeedSlider = value;
                PlayerPrefs.SetFloat(kTextSpeedPlayerPrefName, _textSpeedSlider);
                PlayerPrefs.Save();
            }
        }

        public void OnSliderChanged()
        {
            textSpeedSlider = slider.value;
        }

        private void GetInitialValue()
        {
            // With no stored key, the default 1 is written first, so the GetFloat below reads 1
            // instead of its own fallback of 0.
            if (!PlayerPrefs.HasKey(kTextSpeedPlayerPrefName))
            {
                textSpeedSlider = 1f;
            }

            textSpeedSlider = PlayerPrefs.GetFloat(kTextSpeedPlayerPrefName);
        }

        private void OnEnable()
        {
            GetInitialValue();

            slider.value = textSpeedSlider;
        }

        private Slider slider
        {
            get
            {
                if (_slider == null)
                {
                    _slider = gameObject.FindChildWithName("Slider").GetComponent<Slider>();
                }

                return _slider;
            }
        }
    }
}
