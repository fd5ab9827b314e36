using UnityEngine;

/// <summary>
/// Tweens a 2D position.
/// </summary>
public class Vector2Tween : ValueTween<Vector2> {
	protected override Vector2 Lerp( Vector2 from, Vector2 to, float t ) {
		return from * ( 1f - t ) + to * t;
	}
}
