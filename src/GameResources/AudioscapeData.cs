/*
 * Loads the audioscapes JSON in Awake, builds one Audioscape per top-level key, resolves their
 * includes and serves them by name. A lookup of null, empty or "NONE" returns null.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using JSON = Utils.JSON;

namespace GameResources { 
	public class AudioscapeData : MonoBehaviour, IAudioscapeData {
		private const string audioscapeResourceLocation = "Imported/GameData/audioscapes";

		private IDictionary<string, IAudioscape> _audioscapes;

		#region IAudioscapeData interface

		public IAudioscape GetAudioscape(string name) {
			if ( string.IsNullOrEmpty(name) || name == "NONE" ) {
				return null;
			}

			var audioscape = _audioscapes.GetOrDefault(name);
			return audioscape;
		}

		#endregion

		#region Unity Events

		void Awake() {
			var fileData = Resources.Load<TextAsset>(audioscapeResourceLocation);
			var data = JSON.Deserialise(fileData.text);
			_audioscapes = ParseAudioscapeData(data);
		}

		#endregion

		private static IDictionary<string, IAudioscape> ParseAudioscapeData(JToken token) {
			IDictionary<string, Audioscape> audioscapes = new Dictionary<string, Audioscape>();

			var jObject = token as JObject;
			foreach ( var kvp in jObject ) {
				var key = kvp.Key;
				var value = kvp.Value;
				audioscapes[key] = new Audioscape(key, value);
			}

			// Includes are resolved only after every audioscape exists, since one may include a
			// key defined later in the file.
			foreach ( var audioscape in audioscapes.Values ) {
				audioscape.ParseIncludes(audioscapes.AsReadOnly());
			}

			// Copied into a new dictionary because generic dictionaries are invariant: an
			// IDictionary of Audioscape cannot be used as an IDictionary of IAudioscape.
			IDictionary<string, IAudioscape> returnAudioscapes = new Dictionary<string, IAudioscape>();
			foreach ( var kvp in audioscapes ) {
				returnAudioscapes[kvp.Key] = kvp.Value;
			}

			return returnAudioscapes.AsReadOnly();
		}
	}
}
