/*
 * An audioscape is a named set of elements, each with a volume, a time window, a fade time, start,
 * continuous and step flags, an optional random range and its clips. IAudioscapeData fetches an
 * audioscape by name.
 */
using System.Collections.Generic;
using UnityEngine;
using Time = Utils.Time;

namespace GameResources
{
   	public interface IAudioscape {
		string name {get;}
		ICollection<IAudioscapeElement> elements {get;}
	}

	public interface IAudioscapeData {
		IAudioscape GetAudioscape (string name);
	}

	public interface IAudioscapeElement {
		string name {get;}
		float volume { get; }
		Time timeStart { get; }
		Time timeEnd { get; }
		Time fadeTime { get; }
		bool onStart { get; }
		bool continuous { get; }
		bool onStep { get; }
		bool hasRandomRange { get; }
		Time randomRangeMin {get;}
		Time randomRangeMax {get;}
		IList<AudioClip> clips { get; }
	}
}
