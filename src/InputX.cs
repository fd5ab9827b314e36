using UnityEngine;

public static class InputX {
	/// <summary>
	/// The number (1-9) of the number key that went down this frame, or -1 when none did.
	/// </summary>
	public static int GetNumberKey() {
		for( var number = 1; number <= 9; ++number ) {
			if( Input.GetKeyDown( KeyCode.Alpha0 + number ) ) {
				return number;
			}
		}
		return -1;
	}
}
