using UnityEngine;

/// <summary>
/// Ready-made curves over 0..1. Each read returns a new curve, so callers may change theirs.
/// </summary>
public static class AnimationCurveX {
	/// <summary>
	/// Starts fast and slows to a stop: 1 - (1 - t)^2.
	/// </summary>
	public static AnimationCurve easeOut {
		get { return new AnimationCurve( new Keyframe( 0f, 0f, 2f, 2f ), new Keyframe( 1f, 1f, 0f, 0f ) ); }
	}

	/// <summary>
	/// Rises smoothly from 0 to 1 at t = 0.5 and falls back to 0 at t = 1.
	/// </summary>
	public static AnimationCurve bellCurve {
		get { return new AnimationCurve( new Keyframe( 0f, 0f, 0f, 0f ), new Keyframe( 0.5f, 1f, 0f, 0f ), new Keyframe( 1f, 0f, 0f, 0f ) ); }
	}
}
