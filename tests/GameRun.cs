// Drives the game as the program runs it, for the tests of its jobs: the Game scene loaded as the start
// loads it, frames stepped by the [UnityTest] runner, and the game's own objects looked up afterwards.
using System;
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameRun {
	public static Game.IGame game { get { return Game.Static.game; } }
	public static Game.Player.IPlayer player { get { return Game.Static.player; } }
	public static Game.GameController gameController { get { return Game.Static.gameController; } }

	/// Loads the Game scene with no save and waits for its setup; with skipPrologue the game restarts
	/// past the prologue, as its debug command RestartGameSkipIntro does.
	public static IEnumerator NewTrip( bool skipPrologue = true ) {
		Utils.UserData.Reset();
		SceneManager.LoadScene( "Game" );
		yield return UntilSetUp();
		if( skipPrologue ) {
			gameController.RestartGame( Game.ReloadFlags.SkipPrologue );
			yield return null;
			yield return UntilSetUp();
		}
	}

	public static IEnumerator UntilSetUp() {
		yield return Until( () => game != null && game.isGameSetupComplete, 10f );
	}

	/// Frames until the condition holds; the test fails if it doesn't within that much simulated time.
	public static IEnumerator Until( Func<bool> condition, float seconds, string what = null ) {
		float end = Time.unscaledTime + seconds;
		while( !condition() ) {
			if( Time.unscaledTime > end ) {
				Assert.Fail( "Waited " + seconds + " s for " + ( what ?? "a condition" ) );
			}
			yield return null;
		}
	}

	/// Unloads the Game scene at the end of a test.
	public static void End() {
		Time.timeScale = 1f;
		if( SceneManager.GetSceneByName( "Game" ).isLoaded ) {
			SceneManager.UnloadSceneAsync( "Game" );
		}
	}
}
