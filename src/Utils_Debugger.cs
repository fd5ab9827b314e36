/*
 * Blocks the calling thread until a managed debugger attaches, polling once a second.
 */
using System.Diagnostics;
using System.Threading;

public static partial class Utils {
	public static partial class Debugger {
		public static void WaitForDebugger() {
			while( System.Diagnostics.Debugger.IsAttached == false ) {
				Thread.Sleep( 1000 );
			}
		}
	}
}
