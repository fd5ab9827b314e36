using System;

/// <summary>
/// Counts down a number of seconds, advanced by calling Loop once a frame, and raises
/// OnComplete each time the time runs out. It runs the given number of times, then stops;
/// a repeat count of 0 runs it again and again until stopped.
/// </summary>
public class Timer {
	public event Action OnComplete;

	public TimerState timerState { get { return _timerState; } }

	public Timer() {
	}

	/// <summary>
	/// A timer of the given length that repeats until stopped.
	/// </summary>
	public Timer( float seconds ) {
		Set( seconds, 0 );
	}

	public void Set( float seconds, int repeats ) {
		_seconds = seconds;
		_repeats = repeats;
	}

	/// <summary>
	/// Starts counting from zero.
	/// </summary>
	public void Start() {
		_elapsed = 0f;
		_runsCompleted = 0;
		_timerState = TimerState.Playing;
	}

	public void Stop() {
		_timerState = TimerState.Stopped;
	}

	public void Loop() {
		Loop( UnityEngine.Time.deltaTime );
	}

	/// <summary>
	/// Advances the timer by deltaTime seconds; at most one run completes per call.
	/// </summary>
	public void Loop( float deltaTime ) {
		if( _timerState != TimerState.Playing ) {
			return;
		}

		_elapsed += deltaTime;
		if( _elapsed < _seconds ) {
			return;
		}

		_elapsed -= _seconds;
		_runsCompleted++;
		if( _repeats > 0 && _runsCompleted >= _repeats ) {
			_timerState = TimerState.Stopped;
		}

		if( OnComplete != null ) {
			OnComplete();
		}
	}

	TimerState _timerState = TimerState.Stopped;
	float _seconds;
	int _repeats;
	float _elapsed;
	int _runsCompleted;
}
