// The full-screen question: a title, a text and a button for each possible response (made from the response prefab
// into the contents). The game's time is paused while it is shown, so its animator runs on unscaled time.
using UnityEngine;
using UnityEngine.UI;
using GameViews.FullScreenQuestion;

namespace Start {
	public static partial class Views {
		public static GameObject FullScreenQuestionView( GameObject parent ) {
			var root = Build.Obj( "FullScreenQuestionView", parent );
			var canvas = ViewParts.CanvasObj( "Canvas", root );

			var animated = Build.Ui( "FullScreenQuestionView", canvas );
			ViewParts.Fill( animated );
			animated.AddComponent<Image>();
			Build.ShowHideAnimator( animated ).updateMode = AnimatorUpdateMode.UnscaledTime;

			// The responses are added below the texts.
			var contents = Build.Ui( "Contents", animated );
			ViewParts.Size( contents, 600f, 400f );
			var layout = contents.AddComponent<VerticalLayoutGroup>();
			layout.childForceExpandHeight = false;
			layout.spacing = 10f;
			ViewParts.Label( "TitleText", contents, "", 600f, 40f );
			ViewParts.Label( "ContentsText", contents, "", 600f, 200f );

			var view = root.AddComponent<global::GameViews.FullScreenQuestion.FullScreenQuestionView>();
			view.possibleResponsePrefab = FullScreenQuestionParts.ResponsePrefab();
			return root;
		}

		static class FullScreenQuestionParts {
			/// A button whose caption is its child "Text"; clicking it answers with the response.
			public static PossibleResponse ResponsePrefab() {
				var obj = Build.Prefab( "PossibleResponse", true );
				ViewParts.Size( obj, 300f, 40f );
				var button = ViewParts.ButtonOn( obj, "" );
				var response = obj.AddComponent<PossibleResponse>();
				button.onClick.AddListener( response.OnClicked );
				return response;
			}
		}
	}
}
