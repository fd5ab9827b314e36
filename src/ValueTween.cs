using UnityEngine;

/// <summary>
/// Moves a value from a start to a target over a number of seconds, advanced by calling Loop once
/// a frame. An optional curve shapes the motion: it is read across its own keys, from time 0 to
/// its last key, as the tween runs, and its value is the fraction of the way from start to
/// target (so a curve may overshoot, or end back at the start).
/// </summary>
public abstract class ValueTween<T> {
	public T currentValue { get; set; }
	public T startValue { get { return _startValue; } }
	public T targetValue { get { return _targetValue; } }
	public bool tweening { get { return _tweening; } }

	protected ValueTween() {
	}

	protected ValueTween( T initialValue ) {
		currentValue = initialValue;
		_startValue = initialValue;
		_targetValue = initialValue;
	}

	/// <summary>
	/// Tweens from the current value.
	/// </summary>
	public void Tween( T target, float duration ) {
		Tween( currentValue, target, duration );
	}

	public void Tween( T from, T to, float duration, AnimationCurve curve = null ) {
		_startValue = from;
		_targetValue = to;
		_duration = duration;
		_curve = curve;
		_elapsed = 0f;
		_tweening = true;
		currentValue = from;
		if( duration <= 0f ) {
			Loop( 0f );
		}
	}

	public T Loop() {
		return Loop( Time.deltaTime );
	}

	/// <summary>
	/// Advances the tween by deltaTime seconds and returns the current value.
	/// </summary>
	public T Loop( float deltaTime ) {
		if( !_tweening ) {
			return currentValue;
		}

		_elapsed += deltaTime;
		float progress = _duration > 0f ? Mathf.Min( _elapsed / _duration, 1f ) : 1f;
		float fraction = progress;
		if( _curve != null ) {
			Keyframe[] keys = _curve.keys;
			fraction = _curve.Evaluate( progress * keys[keys.Length - 1].time );
		}

		currentValue = Lerp( _startValue, _targetValue, fraction );
		if( progress >= 1f ) {
			_tweening = false;
		}
		return currentValue;
	}

	/// <summary>
	/// Stops where it is; currentValue keeps its last value.
	/// </summary>
	public void Stop() {
		_tweening = false;
	}

	/// <summary>
	/// The value a fraction t of the way from one value to the other; t may lie outside [0, 1].
	/// </summary>
	protected abstract T Lerp( T from, T to, float t );

	T _startValue;
	T _targetValue;
	float _duration;
	float _elapsed;
	AnimationCurve _curve;
	bool _tweening;
}
