using UnityEngine;

/// <summary>
/// Tweens a colour, each channel (alpha too) on its own.
/// </summary>
public class ColorTween : ValueTween<Color> {
	protected override Color Lerp( Color from, Color to, float t ) {
		return from * ( 1f - t ) + to * t;
	}
}
