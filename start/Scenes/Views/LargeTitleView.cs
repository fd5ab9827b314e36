// The large title (a city's name across the screen). Each showing makes a new title element from the prefab under
// LargeTitleViewCanvas/LargeTitleView; the element fades itself in and out with its own animator.
using UnityEngine;
using UnityEngine.UI;
using GameViews.LargeTitle;

namespace Start {
	public static partial class Views {
		public static GameObject LargeTitleView( GameObject parent ) {
			var root = Build.Obj( "LargeTitleView", parent );
			var canvas = ViewParts.CanvasObj( "LargeTitleViewCanvas", root );
			ViewParts.Fill( Build.Ui( "LargeTitleView", canvas ) );

			var view = root.AddComponent<global::GameViews.LargeTitle.LargeTitleView>();
			view.titleElementPrefab = LargeTitleParts.ElementPrefab();
			return root;
		}

		static class LargeTitleParts {
			public static LargeTitleElement ElementPrefab() {
				var obj = Build.Prefab( "LargeTitleElement", true );
				ViewParts.Size( obj, 1200f, 200f );
				Build.ShowHideAnimator( obj );
				var text = ViewParts.Label( "Text", obj, "" );
				ViewParts.Fill( text.gameObject );
				text.fontSize = 96;
				text.alignment = TextAnchor.MiddleCenter;
				var element = obj.AddComponent<LargeTitleElement>();
				Build.Serialized( element, "_text", text );
				return element;
			}
		}
	}
}
