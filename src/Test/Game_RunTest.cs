/*
 * Runs the Game scene as a Unity play-mode test with debug test mode on. It waits one frame and
 * then 5 seconds of real time. The finally block resets the time scale, unloads the scene and
 * turns the flag off, whether the test passes or fails.
 */
namespace Test
{
    using System;
    using System.Collections;
    using UnityEngine;
    using UnityEngine.TestTools;
    using NUnit.Framework;

    public class Game_RunTest
    {
        [UnityTest]
        public IEnumerator RunTest() {
            try {
                Utils.UserData.debugTestModeEnabled = true;

                Debug.Log("Loading Game Scene...");
                UnityEngine.SceneManagement.SceneManager.LoadScene("Game", UnityEngine.SceneManagement.LoadSceneMode.Single);

                yield return null;

                Debug.Log("Initial setup complete. Wait for 5 more seconds...");

                // Realtime waiting is unaffected by changes to Time.timeScale.
                yield return new WaitForSecondsRealtime(5.0f);
            } finally {
                Time.timeScale = 1.0f;
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("Game");

                Utils.UserData.debugTestModeEnabled = false;
            }
        }
    }
}
