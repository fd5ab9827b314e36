/*
 * Runs the main theme and epilogue music on FadingAudioPlayer children of musicPlayers. A player
 * being replaced is stopped and parked in _fadeOutSources instead of being destroyed, so it can
 * fade out. Parked players are destroyed by UpdateFadeOutSources once their volume reaches zero.
 * Update sets the main theme's target volume from camera mode, credits, the epilogue and recent
 * stings. Constants holds global switches that this class and AudioscapeController read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Audio
{
    public class MusicController : MonoBehaviour
    {
        public const bool enableMusic = true;

        public AudioClip mainThemeMusicClip;
        public AudioClip epilogueWinMusicClip;
        public AudioClip epilogueLoseMusicClip;
        public GameObject musicPlayers;
        public FadingAudioPlayer audioSourcePrefab;

        FadingAudioPlayer _mainThemeSource;
        FadingAudioPlayer _epilogueSource;

        /// <summary>
        /// Players that have been stopped and replaced; each is kept until its volume reaches zero.
        /// </summary>
        IList<FadingAudioPlayer> _fadeOutSources = new List<FadingAudioPlayer>();

        public void StartMusic()
        {
            if (!Constants.kDisableMusic && !_mainThemeSource.isPlaying)
            {
                // A stopped theme whose volume has not yet faded to zero is parked, and a fresh
                // player is started instead of restarting the fading one.
                if (_mainThemeSource.volume > 0)
                {
                    ReinstantiateMainMusic();
                }

                _mainThemeSource.Play();
            }
        }

        public void StopMusic()
        {
            _mainThemeSource.Stop();
        }

        public void StartEpilogueMusic(bool didWin)
        {
            ReinstantiateEpilogueMusic(didWin);
            _epilogueSource.Play();
        }

        public void StopEpilogueMusic()
        {
            _epilogueSource.Stop();
        }

        /// <summary>
        /// Chooses a start position within the first 75% of the clip; for a 200 s clip, anywhere
        /// from 0 to 150 s.
        /// </summary>
        public void RandomisePlayhead()
        {
            var clipLength = mainThemeMusicClip.length;
            _mainThemeSource.time = 0.75f * UnityEngine.Random.value * clipLength;
        }

        void Awake()
        {
            // Creating the first player in Awake lets the other methods use _mainThemeSource
            // without a null check.
            ReinstantiateMainMusic();
        }

        void Update()
        {
            UpdateMusicVolume();
        }

        void ReinstantiateMainMusic()
        {
            FadeOutPlayer(ref _mainThemeSource);
            _mainThemeSource = CreatePlayer("MainTheme", mainThemeMusicClip);
            _mainThemeSource.loop = true;
        }

        void ReinstantiateEpilogueMusic(bool didWin)
        {
            // An existing epilogue player is reused only when it already holds the clip for this
            // result.
            var clip = didWin ? epilogueWinMusicClip : epilogueLoseMusicClip;
            if (_epilogueSource == null || _epilogueSource.clip != clip)
            {
                FadeOutPlayer(ref _epilogueSource);
                _epilogueSource = CreatePlayer("Epilogue(" + (didWin ? "Win" : "Lose") + ")", clip);
            }
        }

        /// <summary>
        /// Passing by ref lets this clear the caller's field, so that field never refers to a
        /// player that is fading out.
        /// </summary>
        void FadeOutPlayer(ref FadingAudioPlayer player)
        {
            if (player != null)
            {
                player.Stop();
                _fadeOutSources.Add(player);
                player = null;
            }
        }

        FadingAudioPlayer CreatePlayer(string name, AudioClip audioClip)
        {
            var result = (FadingAudioPlayer)Instantiate(audioSourcePrefab);
            result.transform.SetParentKeepingLocalTransform(musicPlayers.transform);
            result.name = name;
            result.clip = audioClip;

            return result;
        }

        /// <summary>
        /// Destroys each parked player whose volume is zero. Removal uses a second list because the
        /// first loop is iterating _fadeOutSources. Returns whether any players remain parked.
        /// </summary>
        bool UpdateFadeOutSources()
        {
            IList<FadingAudioPlayer> remove = new List<FadingAudioPlayer>();

            foreach (FadingAudioPlayer player in _fadeOutSources)
            {
                if (player.volume == 0)
                {
                    Destroy(player.gameObject);
                    remove.Add(player);
                }
            }

            foreach (FadingAudioPlayer player in remove)
            {
                _fadeOutSources.Remove(player);
            }

            return _fadeOutSources.Count > 0;
        }

        void UpdateMusicVolume()
        {
            // The target volume is only computed while the theme is playing.
            if (!_mainThemeSource.isPlaying)
            {
                return;
            }

            // The checks below override one another in order. Camera mode gives 1 or 0 (0 with no
            // camera controls), credits force 1, a playing epilogue forces 0, and a recent sting
            // forces 0 last, so it wins over all others.
            float volume = 0f;

            if (globeCameraControls != null)
            {
                switch (globeCameraControls.mode)
                {
                    case GlobeCameraControls.Mode.User:
                    case GlobeCameraControls.Mode.SelectJourney:
                    case GlobeCameraControls.Mode.ElasticTracking:
                    case GlobeCameraControls.Mode.PrologueSpin:
                        volume = 1f;
                        break;
                    default:
                        volume = 0;
                        break;
                }
            }

            if (gameController != null && gameController.creditsVisible)
            {
                volume = 1;
            }

            if (_epilogueSource != null && _epilogueSource.isPlaying)
            {
                volume = 0;
            }

            // The sting controller is null when there is no game, so it is checked first.
            if (stingController != null && stingController.timeSinceLastSting < StingController.kAverageStingLength)
            {
                volume = 0;
            }

            _mainThemeSource.targetVolume = volume;
        }

        static IGame game
        {
            get { return Static.game; }
        }

        static GlobeCameraControls globeCameraControls
        {
            // These accessors return null when there is no game.
            get { return game != null ? game.globeCameraControls : null; }
        }

        static GameController gameController
        {
            get { return game != null ? game.gameController : null; }
        }

        static StingController stingController
        {
            get { return game != null ? game.gameAudio.stingController : null; }
        }
    }

    public static class Constants
    {
        public static readonly bool kDisableAudioscapes = false;
        public static readonly bool kDisableStings = false;
        public static readonly bool kDisableMusic = false;
    }
}
