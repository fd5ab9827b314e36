/// <summary>
/// Whether a Timer is counting.
/// </summary>
public enum TimerState {
	Stopped,
	Playing,
}
