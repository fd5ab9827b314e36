/*
 * Event names for camera zoom and for focusing on the player.
 */
namespace GameViews.CameraControls
{
    public static class Constants {
        public const string kEvent_Zoom = "Zoom";
        public const string kEvent_FocusOnPlayer = "FocusOnPlayer";
    }
}
