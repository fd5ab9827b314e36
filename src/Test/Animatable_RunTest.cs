/*
 * PlayMode test that additively loads the Animatable_Test scene, lets it run for three real
 * seconds, then restores the time scale and unloads the scene in a finally block.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace Test {
    public class Animatable_RunTest
    {
        [UnityTest]
        public IEnumerator RunTest()
        {
            try {
                Debug.Log("Loading Animatable_Test Scene...");
                SceneManager.LoadScene("Animatable_Test", LoadSceneMode.Additive);

                // WaitForSecondsRealtime ignores Time.timeScale, so the wait lasts 3 seconds even
                // if the scene changes the time scale.
                yield return new WaitForSecondsRealtime(3f);

            } finally {
                // Recover, even if we force quit
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("Animatable_Test");
            }
        }
    }
}
