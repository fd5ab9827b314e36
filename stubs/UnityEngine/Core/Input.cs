// Stand-in for the Unity engine's Input: no device is attached, so nothing is ever pressed.
namespace UnityEngine {
	public enum KeyCode {
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
		Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		A = 97,
		D = 100,
		L = 108,
		KeypadEnter = 271,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F5 = 286,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		LeftAlt = 308
	}

	/// <summary>
	/// Every query gives 0 or false whatever the name, while Unity throws for an axis or button
	/// name that is not set up.
	/// </summary>
	public static class Input {
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static float GetAxis( string axisName ) { return 0f; }

		public static bool GetButton( string buttonName ) { return false; }
		public static bool GetButtonDown( string buttonName ) { return false; }
		public static bool GetButtonUp( string buttonName ) { return false; }

		public static bool GetKey( KeyCode key ) { return false; }
		public static bool GetKeyDown( KeyCode key ) { return false; }
		public static bool GetKeyUp( KeyCode key ) { return false; }
		public static bool GetKeyUp( string name ) { return false; }

		public static bool GetMouseButton( int button ) { return false; }
		public static bool GetMouseButtonDown( int button ) { return false; }
		public static bool GetMouseButtonUp( int button ) { return false; }
	}
}
