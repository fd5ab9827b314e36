using UnityEngine;

public static class Vector3Extensions {
	public static Vector3 WithY( this Vector3 vector, float y ) {
		vector.y = y;
		return vector;
	}

	/// <summary>
	/// The mean of the three components.
	/// </summary>
	public static float Average( this Vector3 vector ) {
		return ( vector.x + vector.y + vector.z ) / 3f;
	}
}
