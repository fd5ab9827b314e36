// The fade-out: a black screen over everything, faded in and out by its animator.
using UnityEngine;
using UnityEngine.UI;

namespace Start {
	public static partial class Views {
		public static GameObject FadeOutView( GameObject parent ) {
			var root = Build.Obj( "FadeOutView", parent );
			var canvas = ViewParts.CanvasObj( "Canvas", root );

			var fade = Build.Ui( "FadeOutView", canvas );
			ViewParts.Fill( fade );
			fade.AddComponent<Image>().color = Color.black;
			Build.ShowHideAnimator( fade );

			root.AddComponent<global::GameViews.FadeOutView.FadeOutView>();
			return root;
		}
	}
}
