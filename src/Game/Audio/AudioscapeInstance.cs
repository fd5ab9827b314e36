/*
 * Groups the element players of one audioscape under a single object. Once it has an audioscape, a
 * clock and a positive volume, its first Update creates one AudioscapeElementInstance child per
 * element, copying clock, isBrandNew and volume into each. Every later Update pushes isPlaying to
 * all elements. When destroyOnStop is set and every element reports finished, it destroys its own
 * game object. Volume changes are forwarded to elements that already exist.
 */
using System.Collections.Generic;
using UnityEngine;
using GameResources;

namespace Game.Audio
{
    public class AudioscapeInstance : MonoBehaviour
    {
        public AudioscapeElementInstance audioscapeElementInstancePrefab;
        private bool _destroyOnStop;
        /// <summary>
        /// Defaults are brand new, playing and full volume until AudioscapeController overrides
        /// them.
        /// </summary>
        private bool _isBrandNew = true;
        private bool _isPlaying = true;
        private float _volume = 1;

        IAudioscape _audioscape;
        GameData.IClock _clock;
        /// <summary>
        /// Null until initialised; its being non-null is what audioscapeInitialised reports.
        /// </summary>
        IList<AudioscapeElementInstance> _audioscapeElements;

        public IAudioscape audioscape
        {
            get { return _audioscape; }
            set { _audioscape = value; }
        }

        public float volume
        {
            get { return _volume; }
            set
            {
                // Only a real change is forwarded to the elements.
                if (volume != value)
                {
                    _volume = value;
                    UpdateElementVolumes();
                }
            }
        }

        public GameData.IClock clock
        {
            get { return _clock; }
            set { _clock = value; }
        }

        public bool isBrandNew
        {
            get { return _isBrandNew; }
            set { _isBrandNew = value; }
        }

        public bool isPlaying
        {
            get { return _isPlaying; }
            set { _isPlaying = value; }
        }

        public bool destroyOnStop
        {
            get { return _destroyOnStop; }
            set { _destroyOnStop = value; }
        }

        void Awake()
        {

        }

        void Update()
        {
            // At volume 0 the whole update is skipped, so both the isPlaying push and the destroy
            // check wait until volume rises again.
            if (audioscape != null && volume > 0 && clock != null)
            {
                if (!audioscapeInitialised)
                {
                    InitialiseAudioscape();
                }
                UpdateAudioscape();
            }
        }

        bool audioscapeInitialised
        {
            get { return _audioscapeElements != null; }
        }

        void InitialiseAudioscape()
        {
            _audioscapeElements = new List<AudioscapeElementInstance>();
            // For an audioscape with no elements the list stays empty. allFinished then stays
            // true, so the instance destroys itself as soon as destroyOnStop is set.
            foreach (IAudioscapeElement element in audioscape.elements)
            {
                var instance = (AudioscapeElementInstance)Instantiate(audioscapeElementInstancePrefab);
                instance.transform.SetParentKeepingLocalTransform(transform);
                instance.name = "AudioscapeElementInstance(" + element.name + ")";

                instance.audioscapeElement = element;
                instance.clock = clock;
                instance.isBrandNew = isBrandNew;
                instance.volume = volume;

                _audioscapeElements.Add(instance);
            }
        }

        void UpdateAudioscape()
        {
            bool allFinished = true;
            foreach (AudioscapeElementInstance element in _audioscapeElements)
            {
                // Assigned every frame; the element acts only when the value changes.
                element.isPlaying = isPlaying;
                // The && short-circuits, so isFinished is not read after the first unfinished
                // element. isPlaying is still assigned to every element.
                allFinished = allFinished && element.isFinished;
            }

            if (allFinished && destroyOnStop)
            {
                Destroy(gameObject);
            }
        }

        void UpdateElementVolumes()
        {
            if (_audioscapeElements != null)
            {
                foreach (AudioscapeElementInstance e in _audioscapeElements)
                {
                    e.volume = volume;
                }
            }
        }
    }
}
