// Stand-in for the Unity engine's Debug (logging to the console and Application.logMessageReceived).
using System;
using System.Diagnostics;

namespace UnityEngine {
	public class UnityException : Exception {
		public UnityException( string message ) : base( message ) {
		}
	}

	public static class Debug {
		static readonly object s_ConsoleLock = new object();

		/// As in a development build.
		public static bool isDebugBuild { get { return true; } }

		public static void Log( object message ) {
			Write( LogType.Log, Text( message ), CallerStack() );
		}

		public static void LogWarning( object message ) {
			Write( LogType.Warning, Text( message ), CallerStack() );
		}

		public static void LogError( object message ) {
			Write( LogType.Error, Text( message ), CallerStack() );
		}

		public static void LogException( Exception exception ) {
			LogException( exception, null );
		}

		public static void LogException( Exception exception, Object context ) {
			Write( LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "" );
		}

		/// Nothing is drawn here.
		public static void DrawLine( Vector3 start, Vector3 end, Color color ) {
		}

		/// There is no editor to pause.
		public static void Break() {
		}

		static string Text( object message ) {
			return message == null ? "Null" : message.ToString();
		}

		static string CallerStack() {
			return new StackTrace( 2, false ).ToString();
		}

		static void Write( LogType type, string condition, string stackTrace ) {
			lock( s_ConsoleLock ) {
				if( type == LogType.Log ) {
					Console.Out.WriteLine( condition );
				} else {
					Console.Error.WriteLine( type + ": " + condition );
					if( type == LogType.Exception ) {
						Console.Error.WriteLine( stackTrace );
					}
				}
			}
			// The event is raised on whatever thread did the logging, after the console lock is
			// released. Unity raises logMessageReceived only on the main thread.
			Application.RaiseLogMessage( condition, stackTrace, type );
		}
	}
}
