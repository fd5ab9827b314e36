// Drives the game as the program runs it, for the tests of its jobs: the Game scene loaded as the start
// loads it, frames stepped by the [UnityTest] runner, and the game's own objects looked up afterwards.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using GameViews.Story;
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

	/// Clicks the first choice or the continue button, once each as it appears, until the story view has no
	/// story (within ten minutes of simulated time).
	public static IEnumerator PlayStoryToItsEnd() {
		float end = Time.unscaledTime + 600f;
		var clicked = new HashSet<Button>();
		while( GameViews.Static.storyView.hasStory ) {
			Assert.Less( Time.unscaledTime, end, "the story did not end" );
			var button = UnityEngine.Object.FindObjectsOfType<StoryContinueElement>().Select( e => e.GetComponent<Button>() )
				.Concat( UnityEngine.Object.FindObjectsOfType<StoryChoiceElement>().Where( e => e.sentenceElement.alpha > 0.8f ).Select( e => e.GetComponent<Button>() ) )
				.FirstOrDefault( b => b != null && clicked.Add( b ) );
			if( button != null ) {
				button.onClick.Invoke();
			}
			yield return null;
		}
	}

	/// Unloads the Game scene at the end of a test.
	public static void End() {
		Time.timeScale = 1f;
		// The game's delayed actions run on an object kept across scene loads: they end with the test's game.
		UnityEngine.Object.Destroy( GameObject.Find( "Coroutine Helper" ) );
		if( SceneManager.GetSceneByName( "Game" ).isLoaded ) {
			SceneManager.UnloadSceneAsync( "Game" );
		}
	}
}
