// Stand-in for the Unity engine's Screen, Resolution, Cursor and QualitySettings: one fixed 1920x1080 display.
namespace UnityEngine {
	public struct Resolution {
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public static class Screen {
		static readonly Resolution s_Display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		static Resolution s_Window = s_Display;
		static bool s_FullScreen = true;

		public static int width { get { return s_Window.width; } }
		public static int height { get { return s_Window.height; } }
		public static float dpi { get { return 96f; } }

		public static bool fullScreen {
			get { return s_FullScreen; }
			set { s_FullScreen = value; }
		}

		/// The display's mode when full screen, else the desktop's.
		public static Resolution currentResolution { get { return s_FullScreen ? s_Window : s_Display; } }

		/// The modes the display offers.
		public static Resolution[] resolutions {
			get {
				return new[] {
					new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1600, height = 900, refreshRate = 60 },
					s_Display
				};
			}
		}

		public static void SetResolution( int width, int height, bool fullscreen, int preferredRefreshRate ) {
			s_Window = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate == 0 ? s_Display.refreshRate : preferredRefreshRate };
			s_FullScreen = fullscreen;
		}
	}

	public enum CursorMode {
		Auto = 0,
		ForceSoftware = 1
	}

	public static class Cursor {
		/// No pointer is drawn here, so the image is not kept.
		public static void SetCursor( Texture2D texture, Vector2 hotspot, CursorMode cursorMode ) {
		}
	}

	public static class QualitySettings {
		static int s_VSyncCount = 1;

		public static int vSyncCount {
			get { return s_VSyncCount; }
			set { s_VSyncCount = value; }
		}
	}
}
