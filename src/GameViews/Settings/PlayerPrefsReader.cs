using UnityEngine;

namespace GameViews.Settings
{
	/// <summary>
	/// Player settings kept in PlayerPrefs.
	/// </summary>
	public static class PlayerPrefsReader {
		public const string kScrollSensitivityPlayerPrefName = "Scroll Sensitivity";

		/// <summary>
		/// The player's scroll sensitivity (1 until set); saved on each change.
		/// </summary>
		public static float scrollSensitivity {
			get { return PlayerPrefs.GetFloat( kScrollSensitivityPlayerPrefName, 1f ); }
			set {
				PlayerPrefs.SetFloat( kScrollSensitivityPlayerPrefName, value );
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Scales scroll views' sensitivity for the platform; no platform needs scaling here.
		/// </summary>
		public static float platformScrollSensitivityMultiplier { get { return 1f; } }
	}
}
