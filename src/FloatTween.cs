/// <summary>
/// Tweens a float.
/// </summary>
public class FloatTween : ValueTween<float> {
	public FloatTween() {
	}

	public FloatTween( float initialValue ) : base( initialValue ) {
	}

	protected override float Lerp( float from, float to, float t ) {
		// Blends linearly: from 10 to 20 at t = 0.25 gives 7.5 + 5 = 12.5.
		return from * ( 1f - t ) + to * t;
	}
}
