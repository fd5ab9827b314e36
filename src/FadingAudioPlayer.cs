using UnityEngine;

/// <summary>
/// Plays the AudioSource on its object with its volume eased toward a target, so sounds fade in
/// and out instead of starting and stopping abruptly. Stop fades to silence first and only then
/// stops the source. Fades run on unscaled time, so they go on while the game is paused.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class FadingAudioPlayer : MonoBehaviour
{
	/// <summary>
	/// Seconds for a fade across the whole volume range, from 0 to 1 or back.
	/// </summary>
	public float fadeDuration = 1f;

	[SerializeField] float _targetVolume = 1f;
	[SerializeField] bool _fadeAtStart = true;
	[SerializeField] bool _sleepWhenInactive = true;

	AudioSource _audioSource;
	float _volume;
	bool _playing;
	bool _sleeping;

	public AudioClip clip { get { return _audioSource.clip; } set { _audioSource.clip = value; } }
	public bool loop { set { _audioSource.loop = value; } }
	public float time { set { _audioSource.time = value; } }

	/// <summary>
	/// When set, playing starts silent and fades up to the target volume; otherwise it starts at
	/// the target volume.
	/// </summary>
	public bool fadeAtStart { set { _fadeAtStart = value; } }

	/// <summary>
	/// When set, the source is paused while the player is silent and its target is 0, and resumes
	/// when the target rises again.
	/// </summary>
	public bool sleepWhenInactive { set { _sleepWhenInactive = value; } }

	public float targetVolume
	{
		get { return _targetVolume; }
		set { _targetVolume = value; }
	}

	/// <summary>
	/// The volume the source plays at now, on its way to the target.
	/// </summary>
	public float volume { get { return _volume; } }

	/// <summary>
	/// True from Play until Stop, or until a clip that does not loop has played to its end.
	/// </summary>
	public bool isPlaying { get { return _playing; } }

	public void Play()
	{
		_playing = true;
		if (!_audioSource.isPlaying && !_sleeping)
		{
			_volume = _fadeAtStart ? 0f : _targetVolume;
			_audioSource.volume = _volume;
			_audioSource.Play();
		}
	}

	public void Stop()
	{
		_playing = false;
	}

	void Awake()
	{
		_audioSource = GetComponent<AudioSource>();
	}

	void Update()
	{
		if (_playing && !_sleeping && !_audioSource.isPlaying)
		{
			// A clip that does not loop has played to its end.
			_playing = false;
		}

		float target = _playing ? _targetVolume : 0f;
		_volume = Mathf.MoveTowards(_volume, target, Time.unscaledDeltaTime / fadeDuration);
		_audioSource.volume = _volume;

		if (!_playing)
		{
			if (_volume == 0f && (_audioSource.isPlaying || _sleeping))
			{
				_audioSource.Stop();
				_sleeping = false;
			}
		}
		else if (_sleepWhenInactive && _volume == 0f && target == 0f)
		{
			if (!_sleeping)
			{
				_audioSource.Pause();
				_sleeping = true;
			}
		}
		else if (_sleeping)
		{
			_audioSource.UnPause();
			_sleeping = false;
		}
	}
}
