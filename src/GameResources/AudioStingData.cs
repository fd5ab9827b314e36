/*
 * Loads six sting clips, "Audio/Stings/sting1" to "sting6", once in Awake, and returns a read-only
 * view of that same list for any city.
 */
using System.Collections.Generic;
using GameResources.MapData;
using UnityEngine;

namespace GameResources {
	public class AudioStingData : MonoBehaviour, IAudioStingData {
		IList<AudioClip> _availableStings = new List<AudioClip>();

		public AudioStingData() {
		}

		#region IAudioStingData interface

		public IList<AudioClip> AudioStingsForCity(ICityInfo city) {
			return _availableStings.AsReadOnly();
		}

		#endregion

		void Awake() {
			for (int i = 1; i <= 6; i++) {
				var audioClipPath = string.Format("Audio/Stings/sting{0}", i);
				// A clip missing from Resources is added as null, so the list always holds six
				// entries.
				var sting = Resources.Load<AudioClip>(audioClipPath);
				_availableStings.Add(sting);
			}
		}

		void Update() {
		}
	}
}
