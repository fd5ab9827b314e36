// The SplashScreen scene: the splash, whose animator fades in by itself and out when told.
using UnityEngine;

namespace Start {
	public static partial class Scenes {
		static void SplashScreen() {
			var root = Build.Obj( "SplashScreen" );
			var canvas = Build.Ui( "Canvas", root );
			canvas.AddComponent<Canvas>();
			var splash = Build.Ui( "SplashScreen", canvas );
			splash.AddComponent<UnityEngine.UI.Image>();
			var animator = splash.AddComponent<Animator>();
			// Show starts true, so the splash moves from Hidden to Shown on its own.
			animator.runtimeAnimatorController = new RuntimeAnimatorController()
				.AddState( "Hidden" )
				.AddState( "Shown" )
				.AddBool( "Show", true )
				.AddTransition( "Hidden", "Shown", "Show", true, 0.5f )
				.AddTransition( "Shown", "Hidden", "Show", false, 0.5f );
			root.AddComponent<global::SplashScreen>();
		}
	}
}
