// The debug views (looked up in debug builds): a canvas whose children each show one text, by name — the list of
// views, the clock's layers, and the globe coordinates under the mouse. The console commands ShowDebugView and
// HideDebugView switch between them.
using UnityEngine;
using UnityEngine.UI;

namespace Start {
	public static partial class Views {
		public static GameObject DebugViews( GameObject parent ) {
			var root = Build.Ui( "DebugViews", parent );
			root.AddComponent<Canvas>();
			DebugViewsParts.TextView<DebugViewList>( "List", root );
			DebugViewsParts.TextView<ClockDebugView>( "Clock", root );
			DebugViewsParts.TextView<DebugViewGlobeMousePosition>( "GlobeMousePosition", root );
			root.AddComponent<global::DebugViews>();
			return root;
		}

		static class DebugViewsParts {
			/// A text over the screen, drawn only while its view is shown.
			public static T TextView<T>( string name, GameObject parent ) where T : DebugViewTextBase {
				var obj = Build.Ui( name, parent );
				ViewParts.Fill( obj );
				obj.AddComponent<Text>();
				return obj.AddComponent<T>();
			}
		}
	}
}
