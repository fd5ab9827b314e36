/*
 * Play-mode test that loads the Clock_Test scene additively and finds the ClockView through the
 * ClockViewRef root object. It checks isShown and the three visibility flags while hidden,
 * showing, shown, hiding and hidden again. Waits of two real-time seconds let the animations
 * finish. The finally block restores timeScale and unloads the scene even when an assertion fails.
 */
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using UnityEngine.SceneManagement;
using GameData;
using Game;
using GameViews;
using Game.UI;

namespace Test {

	public class Clock_RunTest {
		[UnityTest]
		public IEnumerator RunTest() {
			try {
				Debug.Log("Loading Clock_Test Scene...");
				SceneManager.LoadScene( "Clock_Test", LoadSceneMode.Additive );
				// One frame passes so the loaded scene's objects exist before the lookup.
				yield return null;

				var clockViewRefObj = Utils.GameObject.FindRootObjectWithName("ClockViewRef");
				Assert.IsNotNull(clockViewRefObj);

				var clockViewRef = clockViewRefObj.GetComponent<ClockViewRef>();
				Assert.IsNotNull(clockViewRef);
				
				var clockView = clockViewRef.clockView;
				Assert.IsNotNull(clockView);
				
				Assert.IsFalse(clockView.isShown);
				Assert.IsTrue(clockView.isFullyHidden);
				Assert.IsFalse(clockView.isFullyVisible);
				Assert.IsFalse(clockView.isVisible);

				yield return new WaitForSecondsRealtime( 2 );
				Assert.IsFalse(clockView.isShown);
				Assert.IsTrue(clockView.isFullyHidden);
				Assert.IsFalse(clockView.isFullyVisible);
				Assert.IsFalse(clockView.isVisible);

				Debug.Log("Reveal clock...");
				// Setting isShown changes only that flag at once; the visibility flags lag until
				// the next frame, as the following asserts show.
				clockView.isShown = true;

				Assert.IsTrue(clockView.isShown);
				Assert.IsTrue(clockView.isFullyHidden);
				Assert.IsFalse(clockView.isFullyVisible);
				Assert.IsFalse(clockView.isVisible);

				yield return null;
				Assert.IsTrue(clockView.isShown);
				Assert.IsFalse(clockView.isFullyHidden);
				Assert.IsFalse(clockView.isFullyVisible);
				Assert.IsTrue(clockView.isVisible);

				// Two real seconds are expected to cover the whole show animation, independent of
				// timeScale.
				yield return new WaitForSecondsRealtime( 2 );
				Assert.IsTrue(clockView.isShown);
				Assert.IsFalse(clockView.isFullyHidden);
				Assert.IsTrue(clockView.isFullyVisible);
				Assert.IsTrue(clockView.isVisible);

				Debug.Log("Hide clock...");
				// Right after hiding, the view still reports fully visible until a frame has run.
				clockView.isShown = false;

				Assert.IsFalse(clockView.isShown);
				Assert.IsFalse(clockView.isFullyHidden);
				Assert.IsTrue(clockView.isFullyVisible);
				Assert.IsTrue(clockView.isVisible);

				yield return null;
				Assert.IsFalse(clockView.isShown);
				Assert.IsFalse(clockView.isFullyHidden);
				Assert.IsFalse(clockView.isFullyVisible);
				Assert.IsTrue(clockView.isVisible);

				yield return new WaitForSecondsRealtime( 2 );
				Assert.IsFalse(clockView.isShown);
				Assert.IsTrue(clockView.isFullyHidden);
				Assert.IsFalse(clockView.isFullyVisible);
				Assert.IsFalse(clockView.isVisible);

				Debug.Log("Done.");
			} finally {
				// Resets timeScale in case the scene changed it, so later tests run at normal
				// speed.
				UnityEngine.Time.timeScale = 1;
				SceneManager.UnloadSceneAsync( "Clock_Test" );
			}
		}
	}
}
