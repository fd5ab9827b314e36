/*
 * Debug-only logging to the Unity console and, when enabled, to a log file under the persistent
 * data path. Both Log methods and LogImpl.Output are compiled away unless DEBUG is defined. Output
 * picks the console call by LogType and prefixes the file copy with "Warning: " or "Error: ". File
 * writes are queued as continuations of a task started on the main thread, and a lock serialises
 * the appends. The static constructor deletes any existing file, so each run starts a new log.
 */
using System;
using System.Diagnostics;
using System.IO;

using UnityEngine;

using U3D.Threading.Tasks;

using Task = U3D.Threading.Tasks.Task;

public static partial class Utils {
	public enum LogType {
		Log,
		Warning,
		Error
	};

	[Conditional( "DEBUG" )]
	public static void Log( string message ) {
		LogImpl.Output( message );
	}

	[Conditional( "DEBUG" )]
	public static void Log( LogType type, string message ) {
		LogImpl.Output( message, type );
	}

	private static class LogImpl {
		static LogImpl() {
			logFileName = Path.Combine( UnityEngine.Application.persistentDataPath, "80 Days.log" );
			
			_hasDetectedActivationKeyCombination = false;

			// The isDebugBuild read is posted as a main-thread task, and every later file write is
			// chained onto this task, so no write runs before it.
			_logTask = Task.RunInMainThread( () => {
				_isDebugBuild = UnityEngine.Debug.isDebugBuild;
			});

			logWriteLock = new object();
		
			// Remove existing log file at start
            _isDebugBuild = false;
			if( System.IO.File.Exists( logFileName ) ) {
				System.IO.File.Delete( logFileName );
			}
		}

		[Conditional( "DEBUG" )]
		public static void Output( string logMessage ) {
			Output( logMessage, Utils.LogType.Log );
		}

		[Conditional( "DEBUG" )]
		public static void Output( string logMessage, Utils.LogType logType ) {
			var completeLogMessage = logMessage;
			switch( logType ) {
				case Utils.LogType.Log: {
					UnityEngine.Debug.Log( logMessage );
				}
				break;
				
				case Utils.LogType.Warning: {
					completeLogMessage = "Warning: " + completeLogMessage;
					UnityEngine.Debug.LogWarning( logMessage );
				}
				break;
				
				case Utils.LogType.Error: {
					completeLogMessage = "Error: " + completeLogMessage;
					UnityEngine.Debug.LogError( logMessage );
				}
				break;
			}


			OutputToLogFile( completeLogMessage );
		}

		static bool logFileIsEnabled {
			get {
				// Any one of three switches turns file output on: a debug build, a log
				// command-line option, or the key combination.
				return isDebugBuild || isCommandLineOptionSpecified || hasDetectedActivationKeyCombination;
			}
		}

		static bool isCommandLineOptionSpecified {
			get {
				// The option lookup runs once, and the nullable field caches its answer for all
				// later calls.
				if( _isCommandLineOptionSpecified == null ) {
					_isCommandLineOptionSpecified = Utils.CommandLine.HasOption( "log" );
				}
				return _isCommandLineOptionSpecified.Value;
			}
		}

		static bool hasDetectedActivationKeyCombination {
			get {
				// Once the combination has been seen, the flag latches true and is never polled
				// again.
				if( _hasDetectedActivationKeyCombination == false ) {
					_hasDetectedActivationKeyCombination = UnityEngine.Input.GetKeyDown( KeyCode.LeftControl ) &&
														  UnityEngine.Input.GetKeyDown( KeyCode.LeftAlt ) &&
														  UnityEngine.Input.GetKeyDown( KeyCode.L );

				}
				return _hasDetectedActivationKeyCombination;
			}
		}

		static void OutputToLogFile( string completeLogMessage ) {
			if( logFileIsEnabled == false ) {
				return;
			}

			// Thread-safety considerations
			_logTask.ContinueWith(( _ ) => {
				// Continuations can run on other threads, so the lock keeps appends from
				// interleaving when several run at once.
				lock( logWriteLock ) {
					if( completeLogMessage.EndsWith( "\n" ) == false ) {
						completeLogMessage += "\n";
					}

					// Create folder for logfile if it doesn't already exist
					var directoryPath = Path.GetDirectoryName( logFileName );
					// The directory is created when missing, so the append does not fail because
					// the folder is absent.
					if( Directory.Exists( directoryPath ) == false ) {
						Directory.CreateDirectory( directoryPath );
					}

					// AppendText creates the file when it does not exist, which is why startup can
					// simply delete it.
					using( StreamWriter streamWriter = System.IO.File.AppendText( logFileName ) ) {
						streamWriter.WriteLine( completeLogMessage );
					}
				}
			});
		}

		static bool isDebugBuild {
			get {
				return _isDebugBuild;
			}
		}

		static string logFileName;
		
		static bool? _isCommandLineOptionSpecified = null;
		static bool _hasDetectedActivationKeyCombination = false;
		
		static Task _logTask;
		static object logWriteLock;
		static bool _isDebugBuild;
	}
}
