/*
 * Picks, every frame, which ambient audioscape should play and keeps one AudioscapeInstance child
 * playing it. Update asks CalculateAudioscape for the wanted audioscape. On a change, the old
 * instance is told to stop and destroy itself once silent. A new instance is created lazily on a
 * later frame that needs one, and its volume is set every frame from whether the story is visible.
 */
using Game.Audio;
using UnityEngine;

namespace Game.Audio
{
    public class AudioscapeController : MonoBehaviour
    {
        public AudioscapeInstance audioscapeInstancePrefab;
        /// <summary>
        /// Null when nothing should play. Update compares it by reference with the newly calculated
        /// value.
        /// </summary>
        GameResources.IAudioscape _currentAudioscape;
        /// <summary>
        /// Holds the audioscape of the most recently created instance and is not cleared when
        /// currentAudioscape becomes null. Returning to the same audioscape after a gap is
        /// therefore not treated as brand new.
        /// </summary>
        GameResources.IAudioscape _lastNonNullAudioscape;

        /// <summary>
        /// Instance volume while gameController.storyVisible is true; otherwise volumeWithoutStory
        /// applies.
        /// </summary>
        public float volumeWithStory = 0.2f;
        public float volumeWithoutStory = 0.8f;

        AudioscapeInstance _audioscapeInstance;
	
        public GameResources.IAudioscape currentAudioscape
        {
            get { return _currentAudioscape; }
            private set { _currentAudioscape = value; }
        }

        void Awake()
        {

        }

	    void Update()
	    {
            GameResources.IAudioscape audioscape = CalculateAudioscape();

	        // Any change, including to or from null, drops the owned instance before the new value
	        // is stored. The controller therefore owns at most one instance at a time.
	        if (audioscape != currentAudioscape)
	        {
	            ClearAudioscapeInstance();
                currentAudioscape = audioscape;   
	        }

            // When audioscapes are disabled or nothing is chosen, no new instance is made. A
            // cleared instance is left to fade out on its own.
            if (currentAudioscape != null && !Constants.kDisableAudioscapes)
            {
                if (audioscapeInstance == null)
                {
                    CreateAudioscapeInstance();
                }

                // Written every frame; AudioscapeInstance forwards it to its elements only when
                // the value differs.
                audioscapeInstance.volume = gameController.storyVisible ? volumeWithStory : volumeWithoutStory;
            }

	    }

        /// <summary>
        /// Priority is the player's override, then the current city's audioscape, then the
        /// transport audioscape, which applies only while a journey is active. Returns null when
        /// there is no game controller, when it is not focused on the player, or while credits are
        /// visible.
        /// </summary>
        GameResources.IAudioscape CalculateAudioscape()
        {
            GameResources.IAudioscape audioscape = null;
            if (gameController != null && gameController.focussedOnPlayer && !gameController.creditsVisible)
            {
                audioscape = player.audioscapeOverride;

                if (audioscape == null)
                {
                    if (player.currentCity != null)
                    {
                        audioscape = player.currentCity.audioscape;
                    }
                    else
                    {
                        if (player.activeJourney != null)
                        {
                            string transportType = player.currentTransportType;
                            audioscape = assetData.AudioscapeForTransport(transportType);
                        }
                    }
                }
            }

            return audioscape;
        }

        AudioscapeInstance audioscapeInstance
        {
            get { return _audioscapeInstance; }
        }

        /// <summary>
        /// Nothing is destroyed here. Setting destroyOnStop and clearing isPlaying lets the
        /// elements fade, and the instance destroys its own object once all have finished. Dropping
        /// the reference hands that object its own lifetime.
        /// </summary>
        void ClearAudioscapeInstance()
        {
            if (_audioscapeInstance != null)
            {
                _audioscapeInstance.destroyOnStop = true;
                _audioscapeInstance.isPlaying = false;

                _audioscapeInstance = null;
            }
        }

        /// <summary>
        /// Requires currentAudioscape to be non-null, since its name is read.
        /// </summary>
        void CreateAudioscapeInstance()
        {
            _audioscapeInstance = (AudioscapeInstance)Instantiate(audioscapeInstancePrefab);
            _audioscapeInstance.transform.SetParentKeepingLocalTransform(transform);
            _audioscapeInstance.name = "Audioscape (" + currentAudioscape.name + ")";

            _audioscapeInstance.audioscape = currentAudioscape;
            _audioscapeInstance.clock = GameData.Static.clock;
            // False only when the same audioscape as the last created instance comes back. For
            // example, city A, then credits (null), then A gives false, while city A, then
            // transport T, then A gives true.
            _audioscapeInstance.isBrandNew = !(currentAudioscape == _lastNonNullAudioscape);

            _lastNonNullAudioscape = currentAudioscape;
        }

        static IGame game
        {
            get { return Static.game; }
        }

        static GameController gameController
        {
            get { return Static.gameController; }
        }

        static global::Game.Player.IPlayer player
        {
            get { return Static.player; }
        }

        static GameResources.IAssetData assetData
        {
            get { return GameResources.Static.assetData; }
        }
    }
}
