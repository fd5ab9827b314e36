using System.Diagnostics;
using System.Threading;

using Debug = UnityEngine.Debug;

using U3D.Threading.Tasks;

// The execution time of an individual piece of code can be recorded as follows:
//
// var timer = new Timer();
// ... do something ...
// var timeTaken = timer.runningTime;

public static partial class Utils {
	public static partial class Profiling {
		public class Timer {
			public Timer() {
				Reset();
			}

			public void Reset() {
				// Built on float realtimeSinceStartup, so resolution gets coarser the longer the
				// app runs.
				_creationTime = Utils.Time.realTimeSinceStartup;
			}

			public Utils.Time runningTime {
				get {
					return Utils.Time.realTimeSinceStartup - _creationTime;
				}
			}

			private Utils.Time _creationTime;
		}
	}
}
