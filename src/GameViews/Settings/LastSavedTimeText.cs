/*
 * Refresh sets this object's Text to "Last saved: " followed by the game's settings-menu save
 * description. Without a game, the text is left as it was.
 */
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Settings
{
    public class LastSavedTimeText : MonoBehaviour
    {
        private Text text;

        private static IGame game => Game.Static.game;

        private void Awake()
        {
            text = GetComponent<Text>();
        }

        public void Refresh()
        {
            if (game != null)
            {
                text.text = "Last saved: " + game.GetSettingsMenuSaveDescription();
            }
        }
    }
}
