// Stand-in for the Unity engine's audio (AudioClip, AudioSource, AudioListener): nothing is heard; a source keeps its settings and plays on the simulated clock.
using System;

namespace UnityEngine {
	public class AudioClip : Object {
		AudioClip() {}

		public static AudioClip Create( string name, int lengthSamples, int channels, int frequency, bool stream ) {
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}

		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
	}

	// Playback runs on unscaled time, as the engine's audio ignores the time scale. A clip that
	// doesn't loop stops playing once its length has passed.
	public class AudioSource : Behaviour {
		// Playing state: not serialized, so a copy made by Instantiate starts silent.
		[NonSerialized] bool _playing, _paused;
		[NonSerialized] float _startedAt, _offset, _oneShotsEndAt;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		static float now { get { return Time.unscaledTime; } }

		// Seconds into the clip, counting on from _offset since _startedAt unless paused.
		float elapsed { get { return _paused ? _offset : _offset + ( now - _startedAt ) * Math.Abs( pitch ); } }

		public bool isPlaying {
			get {
				bool main = _playing && !_paused && clip != null && ( loop || elapsed < clip.length );
				return main || now < _oneShotsEndAt;
			}
		}

		// The position in the clip; set before Play, it is where playback starts.
		public float time {
			get {
				if( !_playing ) {
					return _offset;
				}
				if( clip == null || clip.length <= 0f ) {
					return 0f;
				}
				return loop ? elapsed % clip.length : ( elapsed < clip.length ? elapsed : 0f );
			}
			set {
				_offset = value;
				_startedAt = now;
			}
		}

		// Starts from the set time, or over from the start if it was already playing.
		public void Play() {
			if( _playing ) {
				_offset = 0f;
			}
			_playing = clip != null;
			_paused = false;
			_startedAt = now;
		}

		public void Pause() {
			if( _playing && !_paused ) {
				_offset = elapsed;
				_paused = true;
			}
		}

		public void UnPause() {
			if( _paused ) {
				_paused = false;
				_startedAt = now;
			}
		}

		public void Stop() {
			_playing = _paused = false;
			_offset = 0f;
			_oneShotsEndAt = 0f;
		}

		public void PlayOneShot( AudioClip clip ) { PlayOneShot( clip, 1f ); }

		public void PlayOneShot( AudioClip clip, float volumeScale ) {
			if( clip != null ) {
				_oneShotsEndAt = Math.Max( _oneShotsEndAt, now + clip.length / Math.Abs( pitch ) );
			}
		}

		void OnEnable() {
			if( playOnAwake ) {
				Play();
			}
		}

		void OnDisable() {
			Stop();
		}
	}

	public class AudioListener : Behaviour {
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
