// The background behind the story during the prologue. Its canvas carries the animator and the canvas group whose
// alpha the view reports as how far it is shown. The animator moves between Hidden and Shown on "Show"; the trigger
// "JumpToState" sends it, through "Jump", straight to the state "Show" asks for. Where the scene's clips would fade
// the canvas group, UIBackgroundFade does.
using UnityEngine;
using UnityEngine.UI;

namespace Start {
	public static partial class Views {
		public static GameObject UIBackgroundView( GameObject parent ) {
			var root = Build.Obj( "UIBackgroundView", parent );
			var canvas = ViewParts.CanvasObj( "UIBackgroundViewCanvas", root );
			canvas.AddComponent<CanvasGroup>().alpha = 0f;
			canvas.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
				.AddState( "Hidden" )
				.AddState( "Shown" )
				.AddState( "Jump" )
				.AddBool( "Show", false )
				.AddTrigger( "JumpToState" )
				.AddTransition( null, "Jump", "JumpToState", true, 0f )
				.AddTransition( "Jump", "Shown", "Show", true, 0f )
				.AddTransition( "Jump", "Hidden", "Show", false, 0f )
				.AddTransition( "Hidden", "Shown", "Show", true, UIBackgroundFade.kTransitionDuration )
				.AddTransition( "Shown", "Hidden", "Show", false, UIBackgroundFade.kTransitionDuration );
			canvas.AddComponent<UIBackgroundFade>();
			ViewParts.Fill( Build.Ui<Image>( "Background", canvas ).gameObject );

			root.AddComponent<global::GameViews.UIBackground.UIBackgroundView>();
			return root;
		}

		/// Stands for the background's animation clips: after the animator has run, the canvas group's alpha is 1 in
		/// Shown, 0 in Hidden, at once what "Show" asks for in Jump, and moves toward it during a transition.
		public class UIBackgroundFade : MonoBehaviour {
			public const float kTransitionDuration = 0.5f;

			Animator _animator;
			CanvasGroup _canvasGroup;

			void Awake() {
				_animator = GetComponent<Animator>();
				_canvasGroup = GetComponent<CanvasGroup>();
			}

			void LateUpdate() {
				float target = _animator.GetBool( "Show" ) ? 1f : 0f;
				var state = _animator.GetCurrentAnimatorStateInfo( 0 );
				if( _animator.IsInTransition( 0 ) ) {
					_canvasGroup.alpha = Mathf.MoveTowards( _canvasGroup.alpha, target, Time.deltaTime / kTransitionDuration );
				} else if( state.IsName( "Shown" ) ) {
					_canvasGroup.alpha = 1f;
				} else if( state.IsName( "Hidden" ) ) {
					_canvasGroup.alpha = 0f;
				} else {
					_canvasGroup.alpha = target;
				}
			}
		}
	}
}
