/*
 * Looks up dash-prefixed options on a command line. Matching lowercases both the requested name
 * and each argument, then compares whole strings with the prefix attached. GetArgumentsFor returns
 * the run of values that follow the first match, stopping at the next argument that starts with
 * the prefix. It returns null when the option is absent.
 */
using System;
using System.Collections.Generic;

public static partial class Utils {
	public static partial class CommandLine{
		public static bool HasOption( string option ) {
			var optionWithPrefix = argPrefix + option.ToLower();

			var commandLineArgs = new[] { "Bob", "-log" };
			int numArgs = commandLineArgs.Length;
			for( int i = 0; i < numArgs; i++ ) {
				var currCommandLineArg = commandLineArgs[ i ].ToLower();
				if( currCommandLineArg == optionWithPrefix ) {
					return true;
				}
			}
			return false;
		}

		public static string[] GetArgumentsFor( string option ) {
			var optionWithPrefix = argPrefix + option.ToLower();

			var allArgs = Environment.GetCommandLineArgs();
			int numArgs = allArgs.Length;
			for( int i = 0; i < numArgs; i++ ) {
				var currCommandLineArg = allArgs[ i ].ToLower();
				// The first matching occurrence wins; later repeats of the same option are
				// ignored.
				if( currCommandLineArg == optionWithPrefix ) {
					return CollectArgsFor( allArgs, i );
				}
			}

			return null;
		}

		/// <summary>
		/// Collection starts one past the option itself. For the arguments "-store steam extra
		/// -log" and the option "store", the result is { "steam", "extra" }. An option that is the
		/// last argument yields an empty array rather than null.
		/// </summary>
		private static string[] CollectArgsFor( string[] commandLineArgs, int startCommandLineArgIndex ) {
			var firstArgIndex      = startCommandLineArgIndex + 1;
			var argsCount          = commandLineArgs.Length;
			var collectedArguments = new List< string >();
			for( int i = firstArgIndex; i < argsCount; i++ ) {
				var currCommandLineArg = commandLineArgs[ i ];
				if( currCommandLineArg.StartsWith( argPrefix ) ) {
					break;
				}
				collectedArguments.Add( currCommandLineArg );
			}

			return collectedArguments.ToArray();
		}

		public const string argPrefix = "-";
	}
}
