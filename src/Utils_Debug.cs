/*
 * Declares interfaces for named debug views and for a controller that shows one view at a time by
 * name. It also provides GetUniqueId, which gives each object a stable long id from one shared
 * ObjectIDGenerator. Ids are only handed out in debug builds, null maps to 0, and other builds
 * throw DebugMethodUsedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

public static partial class Utils {
	public static partial class Debug {
		public static partial class Views {
			public interface IDebugView {
				string viewName { get; }
				bool isShown { get; set; }
			}

			public interface IDebugViewController {
				bool isShown { get; }
				string currentShownViewName { get; }
				ICollection<string> availableViewNames { get; }

				void ShowDebugView( string viewName );
				void HideDebugView();
			}
		}

		public static long GetUniqueId( object obj ) {
			// The build check runs before the null check, so outside debug builds even a null
			// argument throws.
			if( UnityEngine.Debug.isDebugBuild == false ) {
				throw new DebugMethodUsedException();
			}
			if( obj == null ) {
				return 0;
			}
			bool first_time;
			// The generator keeps a reference to every object it has numbered, so the same object
			// gets the same id on later calls.
			return _idGenerator.GetId( obj, out first_time );
		}

		static ObjectIDGenerator _idGenerator = new ObjectIDGenerator();

		public class DebugMethodUsedException : Exception {
			public DebugMethodUsedException() {}
		}
	}
}
