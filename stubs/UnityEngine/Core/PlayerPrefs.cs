// Stand-in for the Unity engine's PlayerPrefs: the player's settings, kept in a small JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		// A value is an int, a float or a string; the file keeps each kind in its own table.
		static Dictionary<string, object> s_Values;

		static string file { get { return Path.Combine( Application.persistentDataPath, "PlayerPrefs.json" ); } }

		sealed class Stored {
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Dictionary<string, object> values {
			get {
				if( s_Values == null ) {
					s_Values = new Dictionary<string, object>();
					if( File.Exists( file ) ) {
						// The file is read once, on first use; a file that is not valid JSON
						// throws here, while Unity's getters do not throw.
						var stored = JsonSerializer.Deserialize<Stored>( File.ReadAllText( file ) );
						foreach( var pair in stored.ints ) { s_Values[ pair.Key ] = pair.Value; }
						foreach( var pair in stored.floats ) { s_Values[ pair.Key ] = pair.Value; }
						foreach( var pair in stored.strings ) { s_Values[ pair.Key ] = pair.Value; }
					}
				}
				return s_Values;
			}
		}

		public static void SetInt( string key, int value ) { values[ key ] = value; }
		public static void SetFloat( string key, float value ) { values[ key ] = value; }

		public static float GetFloat( string key ) { return GetFloat( key, 0f ); }

		public static float GetFloat( string key, float defaultValue ) {
			object value;
			return values.TryGetValue( key, out value ) && value is float ? (float)value : defaultValue;
		}

		public static bool HasKey( string key ) { return values.ContainsKey( key ); }

		public static void DeleteAll() { values.Clear(); }

		public static void Save() {
			var stored = new Stored();
			foreach( var pair in values ) {
				if( pair.Value is int ) {
					stored.ints[ pair.Key ] = (int)pair.Value;
				} else if( pair.Value is float ) {
					stored.floats[ pair.Key ] = (float)pair.Value;
				} else {
					stored.strings[ pair.Key ] = (string)pair.Value;
				}
			}
			File.WriteAllText( file, JsonSerializer.Serialize( stored ) );
		}
	}
}
