/*
 * Watches the configured keys each frame and asks the shared screenshot view to capture and
 * display a screenshot when one of them is pressed.
 */
using UnityEngine;

namespace GameViews.Screenshot
{
    public class ScreenshotShortcutListener : MonoBehaviour
    {
        [SerializeField]
        public KeyCode[] keycodes = new[]
        {
            KeyCode.F5
        };

        private static IScreenshotView screenshotView => Static.screenshotView;

        private void Update()
        {
            if (keycodes.IsNullOrEmpty())
            {
                return;
            }

            foreach (var keyCode in keycodes)
            {
                if (Input.GetKeyDown(keyCode))
                {
                    screenshotView.TakeScreenshotAndDisplay();
                    // Stop here so that several listed keys pressed in the same frame produce only
                    // one screenshot.
                    break;
                }
            }
        }
    }
}
