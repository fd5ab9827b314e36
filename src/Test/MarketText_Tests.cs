/*
 * This Unity play-mode test turns on user-data debug test mode. If the GameData scene is not
 * loaded, it additively loads it with synchronous data loading. It then reads the item table. The
 * finally block turns test mode off even if loading throws. There are no assertions, so only an
 * exception fails it.
 */
using Game;
using GameResources;
using NUnit.Framework;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

namespace Test
{
    public class MarketText_Tests
    {
        const string gameDataSceneName = "GameData";

        [UnityTest]
        public IEnumerator Test()
        {
            try
            {
                Utils.UserData.debugTestModeEnabled = true;

                if (SceneManager.GetSceneByName(gameDataSceneName).isLoaded == false)
                {
                    Debug.Log("Loading GameData Scene...");

                    GameData.Static.EnableSynchronousDataLoading();
                    SceneManager.LoadScene(gameDataSceneName, LoadSceneMode.Additive);
                    // Yielding one frame lets the additive scene load take effect before the item
                    // data is read.
                    yield return null;
                }

                Utils.ReadOnlyDictionary<string, GameResources.Items.IItem> allItems = GameResources.Static.itemData.items;
            }
            finally
            {
                Utils.UserData.debugTestModeEnabled = false;
            }

            yield return null;
        }
    }
}
