/*
 * Extension helpers on numbers: squaring a float, rounding a float to an int, and clamping a
 * double to [0, 1].
 */
using UnityEngine;

public static class NumberExtensions {
	public static float Square( this float value ) {
		return value * value;
	}

	/// <summary>
	/// Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2 and 3.5 gives 4.
	/// </summary>
	public static int RoundToInt( this float value ) {
		return Mathf.RoundToInt( value );
	}

	public static double Clamp01( this double value ) {
		return Utils.Maths.Clamp01( value );
	}
}
