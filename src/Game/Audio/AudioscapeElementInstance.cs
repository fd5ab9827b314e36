/*
 * Plays one element of an audioscape through the FadingAudioPlayer on the same object, timed by a
 * game clock rather than real time. The first Update configures the player. Every Update then
 * passes the game-time delta and time of day to UpdateForGameTime, which sets the target volume
 * from the owner's volume, the element's volume and a time-of-day window. It also decides when
 * playback starts: continuous elements play whenever audible, and the others play after a delay
 * that is optionally randomised or happen only once at start. Stopping is left to the fading
 * player, and isFinished reports when it has gone silent.
 */
using System;
using UnityEngine;

namespace Game.Audio
{
    using Time = Utils.Time;

    public class AudioscapeElementInstance : MonoBehaviour
    {
        private GameResources.IAudioscapeElement _audioscapeElement;
        private GameData.IClock _clock;
        private bool _isPlaying;
        private bool _isBrandNew;
        private float _volume = 1;

        AudioSource _audioSource;
        FadingAudioPlayer _fadingAudioPlayer;

        /// <summary>
        /// Element settings are applied in the first Update rather than in Awake, because Awake
        /// runs during Instantiate, before the owner assigns audioscapeElement.
        /// </summary>
        private bool _firstUpdate = true;
        /// <summary>
        /// Set once an on-start element without a random range has played, so that element plays
        /// only once.
        /// </summary>
        private bool _hasPlayedAtStart = false;

        /// <summary>
        /// Game time left before a non-continuous element may start again. It begins at zero, so
        /// the first audible frame plays.
        /// </summary>
        private Time _delayToNextPlay = Time.zero;
        private Time _lastUpdateTime = Time.zero;

        public GameResources.IAudioscapeElement audioscapeElement
        {
            get { return _audioscapeElement; }
            set { _audioscapeElement = value; }
        }

        public GameData.IClock clock
        {
            get { return _clock; }
            set
            {
                _clock = value;
                if (value != null)
                {
                    // Seeding the last update time makes the first frame's delta measure from this
                    // assignment rather than from zero.
                    _lastUpdateTime = _clock.currentTime;
                }
            }
        }

        public bool isPlaying
        {
            get { return _isPlaying; }
            set
            {
                // Only transitions act. Turning off stops the fading player; turning on only lets
                // UpdateForGameTime start playback on a later frame.
                if (_isPlaying != value)
                {
                    _isPlaying = value;
                    if (!isPlaying)
                    {
                        _fadingAudioPlayer.Stop();
                    }
                }
            }
        }

        public bool isFinished
        {
            // True only when the player is stopped and its volume has reached zero. The owning
            // AudioscapeInstance uses this to decide when to destroy itself.
            get { return !(_fadingAudioPlayer.isPlaying) && _fadingAudioPlayer.volume == 0; }
        }

        public bool isBrandNew
        {
            get { return _isBrandNew; }
            set { _isBrandNew = value; }
        }

        public float volume
        {
            get { return _volume; }
            set { _volume = value; }
        }

        void Awake()
        {
            _fadingAudioPlayer = GetComponent<FadingAudioPlayer>();
            _audioSource = GetComponent<AudioSource>();
            // Awake runs before the owner assigns volume, so this uses the field's default. Later
            // changes reach the player through targetVolume.
            _audioSource.volume = volume;
	    
        }

	    void Update () 
        {
            if (_firstUpdate)
	        {
                _fadingAudioPlayer.loop = audioscapeElement.continuous;
                _fadingAudioPlayer.targetVolume = volume * audioscapeElement.volume;
                // One clip is chosen at random per instance and reused for every later play.
                _fadingAudioPlayer.clip = audioscapeElement.clips.GetRandomItem();
                _fadingAudioPlayer.sleepWhenInactive = false;
                _fadingAudioPlayer.fadeAtStart = true;

                _firstUpdate = false;
	        }

            var currTime = _clock.currentTime;
            // Game time since the last frame. hoursPart is passed as the time-of-day argument.
            var deltaTime = _clock.currentTime - _lastUpdateTime;
            _lastUpdateTime = currTime;
            UpdateForGameTime(deltaTime, currTime.hoursPart);
	    }

        void UpdateForGameTime(Time gameDeltaTime, Time currentTimeOfDay)
        {
            if (isPlaying)
            {
                float activitySlider = ActivitySliderAtTime(currentTimeOfDay);
                // Zero when the element is fully outside its time window or any volume factor is
                // zero. No new playback is then started, but the target is still applied below.
                float target = volume * audioscapeElement.volume * activitySlider;

                if (target > 0)
                {
                    bool continuous = audioscapeElement.continuous;
                    bool onStart = audioscapeElement.onStart;
                    bool onStep = audioscapeElement.onStep;
                    bool hasRandom = audioscapeElement.hasRandomRange;

                    if (continuous)
                    {
                        PlayIfNecessary();
                    }
                    else
                    {
                        // The countdown uses game time and clamps at zero, so a clock that does
                        // not advance does not advance the delay either.
                        _delayToNextPlay = Time.Max(_delayToNextPlay - gameDeltaTime, Time.zero);
                        if (_delayToNextPlay <= Time.zero)
                        {
                            // On-start elements play only until _hasPlayedAtStart is set. On-step
                            // elements are never started from this method.
                            if (!onStart || !_hasPlayedAtStart)
                            {
                                if (!onStep)
                                {
                                    PlayIfNecessary();
                                    // With a random range this flag is never set, so on-start
                                    // elements keep replaying at random intervals.
                                    if (onStart && !hasRandom)
                                    {
                                        _hasPlayedAtStart = true;
                                    }
                                    // Without a random range the delay becomes zero. The next play
                                    // then comes as soon as the player stops, because
                                    // PlayIfNecessary does nothing while it is playing.
                                    RandomiseNextPlayTime();
                                }
                            }
                        }
                    }
                }
                _fadingAudioPlayer.targetVolume = target;
                // Once the fade has reached zero with a zero target, stopping the player lets
                // isFinished become true.
                if (_fadingAudioPlayer.isPlaying && _fadingAudioPlayer.volume == 0 && _fadingAudioPlayer.targetVolume == 0)
                {
                    _fadingAudioPlayer.Stop();
                }
            }
            else if (_fadingAudioPlayer.isPlaying)
            {
                _fadingAudioPlayer.Stop();
            }
        }

        /// <summary>
        /// Returns 1 inside the window from timeStart to timeEnd, which wraps past midnight when
        /// start is after end. Outside the window it falls linearly to 0 over fadeTime hours. For
        /// example, with a window of 8h–20h and a 1h fade, 7.5h gives 1 − 0.5 = 0.5 and 21h gives
        /// 0.
        /// </summary>
        float ActivitySliderAtTime(Time currTimeOfDay)
        {
            Time startTime = audioscapeElement.timeStart;
            Time endTime = audioscapeElement.timeEnd;

            // A window covering the whole day short-circuits to always active.
            if (startTime == Time.zero && endTime == Time.ForDays(1))
            {
                return 1;
            }

            if (startTime < endTime)
            {
                if (startTime <= currTimeOfDay && currTimeOfDay <= endTime)
                {
                    return 1;
                }
            }
            else if (startTime > endTime)
            {
                if (currTimeOfDay > startTime || currTimeOfDay < endTime)
                {
                    return 1;
                }
            }

            // Only the distance ahead to the start and the distance past the end are measured.
            // Whichever does not apply is maxValue, so the minimum picks the other.
            Time distanceToStart = startTime > currTimeOfDay ? startTime - currTimeOfDay : Time.maxValue;
            Time distanceToEnd = currTimeOfDay > endTime ? currTimeOfDay - endTime : Time.maxValue;

            float distToNearest = Mathf.Min((float)distanceToStart.hours, (float)distanceToEnd.hours);

            // The 0.03 hour floor keeps the divisor non-zero, so a zero fadeTime gives a
            // near-instant edge instead of a division by zero.
            float fadeTime = Mathf.Max((float)audioscapeElement.fadeTime.hours, 0.03f);

            return 1 - Mathf.Clamp (distToNearest / fadeTime, 0f, 1f);
        }

        void RandomiseNextPlayTime ()
	    {
            if (audioscapeElement.hasRandomRange)
            {
                _delayToNextPlay = Time.Random(audioscapeElement.randomRangeMin, audioscapeElement.randomRangeMax);
            }
            else
            {
                _delayToNextPlay = Time.zero;
            }
	    }

        void PlayIfNecessary()
        {
            if (!_fadingAudioPlayer.isPlaying)
            {
                _fadingAudioPlayer.Play();
            }
        }
    }
}
