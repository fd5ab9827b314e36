/*
 * Play-mode smoke test that loads the GlobeView scene additively and waits three real-time
 * seconds. Its finally block then resets the time scale to 1 and starts unloading the scene.
 */
using System.Collections;
using GameData.Multiplayer;
using GameViews.Globe;
using GameViews.Globe.Test;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace Test
{
	public class GlobeView_RunTest
	{
		[UnityTest]
		public IEnumerator RunTest()
		{
			try
			{
				Debug.Log("Loading GlobeView Scene...");
				SceneManager.LoadScene("GlobeView", LoadSceneMode.Additive);
				// A real-time wait, so the pause is not stretched or shortened by Time.timeScale.
				yield return new WaitForSecondsRealtime(3);
			}
			finally
			{
				Time.timeScale = 1;
				SceneManager.UnloadSceneAsync("GlobeView");
			}
		} 
	}

}
