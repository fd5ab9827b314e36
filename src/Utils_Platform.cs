/*
 * Platform checks that count both the editor and the standalone player for Windows and for macOS,
 * with macOS also including the dashboard player.
 */
using UnityEngine;

public static partial class Utils {
	public static partial class Platform {
		public static bool isWindows {
			get {
				return Application.platform == RuntimePlatform.WindowsEditor ||
					   Application.platform == RuntimePlatform.WindowsPlayer;
			}
		}

		public static bool isOSX {
			get {
				return Application.platform == RuntimePlatform.OSXEditor ||
					   Application.platform == RuntimePlatform.OSXPlayer ||
					   Application.platform == RuntimePlatform.OSXDashboardPlayer;
			}
		}
	}
}
