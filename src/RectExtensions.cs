using UnityEngine;

public static class RectExtensions {
	/// <summary>
	/// The point in the rect's normalized coordinates (0..1 on each axis, clamped), as the
	/// engine's static Rect.PointToNormalized.
	/// </summary>
	public static Vector2 PointToNormalized( this Rect rect, Vector2 point ) {
		return new Vector2( Mathf.InverseLerp( rect.x, rect.xMax, point.x ), Mathf.InverseLerp( rect.y, rect.yMax, point.y ) );
	}
}
