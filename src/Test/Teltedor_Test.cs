/*
 * Play-mode test that additively loads the Teltedor_Test scene, waits for the helper on the
 * "Teltedor Test" object to finish, and unloads the scene afterwards.
 */
using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;
using UnityEngine.SceneManagement;
using UnityEngine;
using Teltedor;

namespace Test
{
    public class Teltedor_Test
    {
        [UnityTest]
        public IEnumerator Test()
        {
            try {
                Debug.Log("Loading Teltedor_Test Scene...");
                AsyncOperation asyncSceneLoad = SceneManager.LoadSceneAsync("Teltedor_Test", LoadSceneMode.Additive);
                while(!asyncSceneLoad.isDone) 
                {
                    yield return null;
                }

                GameObject testObj = GameObject.Find("Teltedor Test");
                Teltedor.Test.TeltedorTestHelper testComp = testObj.GetComponent<Teltedor.Test.TeltedorTestHelper>();
                int remainingYields = 100; // number of frames to wait for the helper to finish
                // Polls once per frame; after 100 frames the assert below fails instead of waiting
                // forever.
                while (!testComp.isFinished && remainingYields > 0)
                {
                    remainingYields --;
                    yield return null;
                }
                Assert.IsTrue(testComp.isFinished, "Teltedor test helper did not finish within 100 frames.");
            }
            finally
            {
                // Runs even when the test fails, restoring the time scale and unloading the scene
                // so it does not carry over into later tests.
                Time.timeScale = 1f;
                SceneManager.UnloadSceneAsync("Teltedor_Test");
            }
        }
    }
}
