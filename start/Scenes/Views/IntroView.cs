// The intro: a sequence of title cards over the prologue's descent to London, each fading in, resting and fading
// out in turn. Five cards with the default timings make a 20 second sequence, the length the prologue's timers
// are laid out for (GameController.PrologueCameraZoomSequence).
using UnityEngine;
using UnityEngine.UI;
using GameViews.Intro;

namespace Start {
	public static partial class Views {
		public static GameObject IntroView( GameObject parent ) {
			var root = Build.Obj( "IntroView", parent );
			var canvas = ViewParts.CanvasObj( "IntroViewCanvas", root );
			Build.ShowHideAnimator( canvas );

			var elements = new global::GameViews.Intro.IntroView.ElementData[ 5 ];
			for( int i = 0; i < elements.Length; i++ ) {
				// Each card is a picture standing for the scene's art, hidden until its turn.
				var card = Build.Ui( "IntroElement" + ( i + 1 ), canvas );
				ViewParts.Size( card, 800f, 200f );
				card.AddComponent<Image>();
				var group = card.AddComponent<CanvasGroup>();
				group.alpha = 0f;
				elements[ i ] = new global::GameViews.Intro.IntroView.ElementData { elementGroup = group };
			}

			root.AddComponent<global::GameViews.Intro.IntroView>().introElements = elements;
			return root;
		}
	}
}
