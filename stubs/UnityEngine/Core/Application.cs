// Stand-in for the Unity engine's Application (platform, data path, quitting, the log event).
using System;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform {
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXDashboardPlayer = 4,
		WindowsEditor = 7,
		LinuxPlayer = 13
	}

	public enum LogType {
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application {
		public delegate void LogCallback( string condition, string stackTrace, LogType type );

		/// Raised for every Debug.Log* message, and for exceptions the engine catches from scripts.
		public static event LogCallback logMessageReceived;

		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		/// The PERSISTENT_DATA_PATH environment variable if set, else a folder in the user's local application data.
		public static string persistentDataPath {
			get {
				var path = Environment.GetEnvironmentVariable( "PERSISTENT_DATA_PATH" );
				if( string.IsNullOrEmpty( path ) ) {
					path = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create ), "Game" );
				}
				Directory.CreateDirectory( path );
				return path;
			}
		}

		/// The player's preferences are written, and the host is told to stop (EngineLoop.quitRequested).
		public static void Quit() {
			PlayerPrefs.Save();
			EngineLoop.quitRequested = true;
		}

		/// No browser here: the address is logged.
		public static void OpenURL( string url ) {
			Debug.Log( "OpenURL: " + url );
		}

		internal static void RaiseLogMessage( string condition, string stackTrace, LogType type ) {
			var handlers = logMessageReceived;
			if( handlers != null ) {
				handlers( condition, stackTrace, type );
			}
		}
	}
}
