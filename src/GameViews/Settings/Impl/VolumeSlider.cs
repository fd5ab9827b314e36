/*
 * Mirrors the game audio's settings volume in a child slider. Start copies the audio value into
 * the slider, and each slider change writes it back. Without game audio, both steps are skipped
 * and the slider keeps its own value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings.Impl
{
    public class VolumeSlider : MonoBehaviour
    {
        private Slider _slider;

        public void OnSliderChanged()
        {
            if (Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.settingsVolumeSlider = slider.value;
            }
        }

        private void Start()
        {
            if (Game.Static.gameAudio != null)
            {
                slider.value = Game.Static.gameAudio.settingsVolumeSlider;
            }
        }

        private void Update()
        {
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
