/*
 * Names the mouse events that UserInput raises through DynamicEvent.Raise. Events for clicking,
 * holding and scrolling come in families: for clicks, one per button plus Any, and for holds and
 * scrolling, Begin, ongoing and End.
 */
namespace Game.UserInput {
    public static class Constants {
        /// <summary>
        /// These are plain static fields, not const or readonly, so they can be reassigned at run
        /// time. Any change alters the key that is raised, and listeners would have to match it.
        /// </summary>
        public static string kEvent_UserClickedMouse = "UserClickedMouse";
        public static string kEvent_UserAltClickedMouse = "UserAltClickedMouse";
        public static string kEvent_UserScrollClickedMouse = "UserScrollClickedMouse";
        public static string kEvent_UserAnyClickedMouse = "UserAnyClickedMouse";
        public static string kEvent_UserDoubleClickedMouse = "UserDoubleClickedMouse";

        /// <summary>
        /// Begin fires on the first held frame, the plain name fires on every held frame, and End
        /// fires on the first frame after release.
        /// </summary>
        public static string kEvent_UserHeldMouse_Begin = "UserHeldMouse_Begin";
        public static string kEvent_UserAltHeldMouse_Begin = "UserAltHeldMouse_Begin";
        public static string kEvent_UserScrollHeldMouse_Begin = "UserScrollHeldMouse_Begin";
        public static string kEvent_UserAnyHeldMouse_Begin = "UserAnyHeldMouse_Begin";

        public static string kEvent_UserHeldMouse = "UserHeldMouse";
        public static string kEvent_UserAltHeldMouse = "UserAltHeldMouse";
        public static string kEvent_UserScrollHeldMouse = "UserScrollHeldMouse";
        public static string kEvent_UserAnyHeldMouse = "UserAnyHeldMouse";

        public static string kEvent_UserHeldMouse_End = "UserHeldMouse_End";
        public static string kEvent_UserAltHeldMouse_End = "UserAltHeldMouse_End";
        public static string kEvent_UserScrollHeldMouse_End = "UserScrollHeldMouse_End";
        public static string kEvent_UserAnyHeldMouse_End = "UserAnyHeldMouse_End";

        public static string kEvent_UserMovedMouse = "UserMovedMouse";

        public static string kEvent_UserScrolledMouse_Begin = "UserScrolledMouse_Begin";
        public static string kEvent_UserScrolledMouse = "UserScrolledMouse";
        public static string kEvent_UserScrolledMouse_End = "UserScrolledMouse_End";
    }
}
