using System.Runtime.CompilerServices;

public static partial class Utils {
	public static partial class Debug {
		/// <summary>
		/// Logs a warning followed by the calling method, file and line.
		/// </summary>
		public static void LogWarningWithCallerDetails( string message, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0 ) {
			UnityEngine.Debug.LogWarning( string.Format( "{0} (in {1}, {2}:{3})", message, memberName, System.IO.Path.GetFileName( filePath ), lineNumber ) );
		}
	}
}
