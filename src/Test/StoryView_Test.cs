/*
 * PlayMode test that additively loads the StoryView_Test scene, lets it run for five real seconds,
 * then restores the time scale and unloads the scene in a finally block.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace Test {
    public class StoryView_Test
    {
        [UnityTest]
        public IEnumerator RunTest()
        {
            try {
                Debug.Log("Loading StoryView_Test Scene...");
                SceneManager.LoadScene("StoryView_Test", LoadSceneMode.Additive);

                // WaitForSecondsRealtime ignores Time.timeScale, so the wait lasts 5 seconds even
                // if the scene changes the time scale.
                yield return new WaitForSecondsRealtime(5f);

            } finally {
                // Recover, even if we force quit
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("StoryView_Test");
            }
        }
    }
}
