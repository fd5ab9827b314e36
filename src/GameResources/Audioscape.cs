/*
 * Holds one named audioscape built from a JSON object whose keys are element names, plus an
 * "include" key naming other audioscapes to merge in. Elements flagged removeFromInclude are not
 * kept; their names are collected to strip matching elements brought in through includes.
 * ParseIncludes must run after every audioscape is constructed, because it looks included ones up
 * by name and resolves them recursively before merging.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameResources { 
	class Audioscape : IAudioscape {
		private string _name;
		/// <summary>
		/// A hash set, so an element instance reached through several includes is stored once.
		/// </summary>
		private ICollection<IAudioscapeElement> _elements = new HashSet<IAudioscapeElement>();
		/// <summary>
		/// Null when there were no includes or once they are resolved, so ParseIncludes does its
		/// work only once.
		/// </summary>
		private IList<string> _includeNames;
		private ICollection<string> _removeFromIncludeNames = new HashSet<string>();
		private bool _parsingIncludes;

		public Audioscape(string name, JToken data) {
			_name = name;

			var jObject = data as JObject;
			foreach ( var kvp in jObject ) {
				var key = kvp.Key;
				var value = kvp.Value;
				if ( key == "include" ) { // < "include" is a meta characteristic for combining audioscapes
					// A single name is wrapped into a one-item list; otherwise the value is read
					// as a list of names.
					var include = value.TryToObject<string>();
					if ( include != null ) {
						_includeNames = new List<string>{include};
					} else {
						_includeNames = value.ToObject<IList<string>>();
					}
					
				} else {
					var removePlayFromInclude = value.ChildAsObject<bool>("removeFromInclude");
					if ( removePlayFromInclude ) { // < This is for removing repeating sounds from individual audioscapes
						AddRemoveFromIncludeElementName(key);

					} else {
						_elements.Add(new AudioscapeElement(key, value));
					}
				}
			}
		}

		#region IAudioscape interface

		public string name => _name;

		public ICollection<IAudioscapeElement> elements => _elements.AsReadOnly();

		public ICollection<string> removeFromIncludeNames => _removeFromIncludeNames.AsReadOnly();

		#endregion

		public void ParseIncludes(IDictionary<string, Audioscape> audioscapes) {
			var parsingIncludes = _parsingIncludes;
			parsingIncludes.Unused();

			var includeNames = _includeNames;
			if ( includeNames == null ) { 
				return;
			}

			_parsingIncludes = true;

			var includeAudioscapes = new List<Audioscape>();
			foreach ( var includeName in includeNames ) {
				// An unknown include name throws from the dictionary lookup.
				var audioscape = audioscapes[includeName];
				includeAudioscapes.Add(audioscape);
			}

			foreach ( var audioscape in includeAudioscapes ) {
				// The included audioscape is resolved first, so its own includes are already part
				// of what is copied.
				audioscape.ParseIncludes(audioscapes);

				foreach ( var element in audioscape.elements ) {
					_elements.Add(element);
				}

				foreach ( var removeElementName in audioscape.removeFromIncludeNames ) {
					if ( !_removeFromIncludeNames.Contains(removeElementName) ) {
						_removeFromIncludeNames.Add(removeElementName);
					}
				}

				IList<IAudioscapeElement> removedAudioscapeElements = new List<IAudioscapeElement>();
				// Runs after each merge over every collected name, so a name removed by this
				// audioscape or by any included one strips elements of that name from any include.
				foreach ( var removeElementName in _removeFromIncludeNames ) {
					foreach ( var element in _elements ) {
						if ( element.name == removeElementName ) {
							removedAudioscapeElements.Add(element);
						}
					}
				}

				foreach ( var removedElement in removedAudioscapeElements ) {
					_elements.Remove(removedElement);
				}
			}

			_includeNames = null;
			_parsingIncludes = false;
		}

		private void AddRemoveFromIncludeElementName(string elementName) {
			if ( !_removeFromIncludeNames.Contains(elementName) ) {
				_removeFromIncludeNames.Add(elementName);
			}
		}
	}
}
