/*
 * Owns the music, audioscape, sting and SFX controllers, found by child name. It sets the global
 * listener volume as the product of a saved settings slider and a pause fade. Awake loads the
 * slider from PlayerPrefs with a default of 1, which also applies the volume. Each Update moves
 * the pause fade toward a target derived from the settings view, the credits view and application
 * focus. It moves at a capped rate using unscaled time, so Time.timeScale does not affect it.
 */
using Game.Audio;
using UnityEngine;
using Maths = Utils.Maths;

namespace Game.Audio
{
    public class GameAudio : MonoBehaviour
    {
        public const string kAudioVolumePlayerPrefName = "Audio Volume";

        MusicController _musicController;
        AudioscapeController _audioscapeController;
        StingController _stingController;
        SFXController _sfxController;

        public float maxVolumeChangeSpeed = 2f;
        public float fadeOutVolumeProportion = 0.2f;

        float _settingsVolumeSlider = 1f;
        float _gamePausedVolume = 1f;

        public float settingsVolumeSlider
        {
            get { return _settingsVolumeSlider; }
            set
            {
                // Clamped to 0..1, written to PlayerPrefs on every assignment, and applied to the
                // listener immediately.
                _settingsVolumeSlider = Mathf.Clamp01(value);
                PlayerPrefs.SetFloat(kAudioVolumePlayerPrefName, _settingsVolumeSlider);
                UpdateVolume();
            }
        }

        public float gamePausedVolume
        {
            get { return _gamePausedVolume; }
            private set
            {
                _gamePausedVolume = Mathf.Clamp01(value);
                UpdateVolume();
            }
        }

        void UpdateVolume()
        {
            AudioListener.volume = settingsVolumeSlider * gamePausedVolume;
        }

        public MusicController musicController
        {
            get { return _musicController; }
        }

        public AudioscapeController audioscapeController
        {
            get { return _audioscapeController; }
        }

        public StingController stingController
        {
            get { return _stingController; }
        }

        public SFXController sfxController
        {
            get { return _sfxController; }
        }

        void Awake()
        {
            // Each named child must exist and carry a component of the matching type.
            _musicController = gameObject.FindChildWithName("Music").GetComponent<MusicController>();
            _audioscapeController = gameObject.FindChildWithName("Audioscapes").GetComponent<AudioscapeController>();
            _stingController = gameObject.FindChildWithName("Stings").GetComponent<StingController>();
            _sfxController = gameObject.FindChildWithName("SFX").GetComponent<SFXController>();
            settingsVolumeSlider = PlayerPrefs.GetFloat(kAudioVolumePlayerPrefName, 1f);
        }

        void Update()
        {
            float focusFade = game.applicationHasFocus ? 0f : 1f;
            // Lerp clamps t to 0..1. A fully shown settings view or lost focus drives the target
            // toward fadeOutVolumeProportion, while credits alpha is subtracted. For example,
            // settings half shown, focused and no credits gives t 0.5 and a target of 0.6.
            float targetVolume = Mathf.Lerp(1f, fadeOutVolumeProportion, GameViews.Static.settingsView.GetShownAlpha() + focusFade - GameViews.Static.creditsView.GetShownAlpha());
            // At the default speed of 2 per second, a full swing from 1 to 0.2 takes 0.4 seconds.
            gamePausedVolume = Maths.MoveTowards(gamePausedVolume, targetVolume, maxVolumeChangeSpeed * UnityEngine.Time.unscaledDeltaTime);

        }

        static IGame game
        {
            get { return Static.game; }
        }
    }

}
