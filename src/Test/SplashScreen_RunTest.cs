using System.Collections;

using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace Test
{
	public class SplashScreen_RunTest
    {
        //----------------------------------------------

        const string splashScreenSceneName = "SplashScreen";
        const string gameSceneName = "Game";
        const float maxWaitForGameLoadSeconds = ( 60.0f * 1 );
        const float thenWaitForSeconds = 5.0f;

        //----------------------------------------------

        [UnityTest]
        public IEnumerator RunTest() // Bad Unity name required for test framework.
        {
            try
            {
                // Setup:
                Utils.UserData.debugTestModeEnabled = true; // So that onStartLevel() gets called upon starting the Game scene.

                Debug.Log( "Loading SplashScreen Scene..." );
                SceneManager.LoadScene( splashScreenSceneName, LoadSceneMode.Additive );

                // Wait for Game scene to load...
                var waitUntilTime = Time.realtimeSinceStartup + maxWaitForGameLoadSeconds;
                // Polls once per frame; the assert fails the test if the Game scene isn't loaded
                // within 60 seconds of real time.
                while ( !SceneManager.GetSceneByName( gameSceneName ).isLoaded )
                {
                    // Don't wait longer than the max duration:
                    Assert.IsTrue( ( Time.realtimeSinceStartup <= waitUntilTime ) );
                    yield return null;
 
                }
                Debug.Log( "Game Scene Has Started..." );
                Assert.IsTrue( SceneManager.GetSceneByName( gameSceneName ).isLoaded );

                // Just wait for a little bit after loading the Game scene for the player to see that it's actually got the needed data to properly start the level:
				yield return new WaitForSecondsRealtime( thenWaitForSeconds );
            }
            finally
            {
                // Restored here because the splash screen sets timeScale to 0 during loading, and
                // a failed run could leave it frozen for later tests.
                Time.timeScale = 1;

                // Unloads only the scenes that actually loaded, so cleanup still works when the
                // test fails early.
                if ( SceneManager.GetSceneByName( gameSceneName ).isLoaded )
                {
                    Debug.Log( "Unloading Game Scene..." );
                    SceneManager.UnloadSceneAsync( gameSceneName );
                }

                if ( SceneManager.GetSceneByName( splashScreenSceneName ).isLoaded )
                {
                    Debug.Log( "Unloading SplashScreen Scene..." );
                    SceneManager.UnloadSceneAsync( splashScreenSceneName );
                }

                // Reset in finally so test mode doesn't leak into other tests.
                Utils.UserData.debugTestModeEnabled = false;
            }
		}
    }
}
