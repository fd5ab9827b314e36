using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one-shot and looping sounds, each on its own AudioSource added to this object. A
/// source that has finished playing is removed on the next Update.
/// </summary>
public class AudioController : MonoBehaviour
{
	List<AudioSource> _sources = new List<AudioSource>();

	public AudioSource PlaySound(AudioClip clip, bool loop, float volume, float pitch = 1f)
	{
		AudioSource source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.loop = loop;
		source.volume = volume;
		source.pitch = pitch;
		source.Play();
		_sources.Add(source);
		return source;
	}

	/// <summary>
	/// Plays one of the clips, picked at random.
	/// </summary>
	protected void PlayRandomSound(AudioClip[] clips, bool loop, float volume)
	{
		PlaySound(clips[Random.Range(0, clips.Length)], loop, volume);
	}

	protected virtual void Update()
	{
		for (int i = _sources.Count - 1; i >= 0; --i)
		{
			if (!_sources[i].isPlaying)
			{
				Destroy(_sources[i]);
				_sources.RemoveAt(i);
			}
		}
	}
}
