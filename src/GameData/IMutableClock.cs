/*
 * A writable clock that passes time on a named layer, either at a speed, up to a time of day or a
 * game time, or for a period, and that can also pause or cancel a layer.
 */
using Time = Utils.Time;
using static Utils.Save;

namespace GameData {

	// This is a directly mutable clock
	// It implements ICustomSave to save its data
	public interface IMutableClock : IClock, ICustomSave {
		/// <summary>
		/// Re-declares currentTime with a setter, so it can be assigned through IMutableClock while
		/// callers holding an IClock see only the getter.
		/// </summary>
		Time currentTime {get; set;}
		void PauseTime (ClockLayer layer);

		void PassTimeAtSpeed (float realSecondsPerHour, ClockLayer layer);
		void PassTimeUntilTimeOfDay (Time targetTimeOfDay, float realSecondsPerHour, ClockLayer layer);

		void PassTimeUntilGameTime (Time targetTime, float realSecondsPerHour, ClockLayer layer);
		/// <summary>
		/// This overload sets bounds on real time passed and a maximum speed rather than one fixed
		/// speed.
		/// </summary>
		void PassTimeUntilGameTime (Time targetTime, float maximumClockSecondsPerHour, Time minimumRealTimeToPass, Time maximumRealTimeToPass, ClockLayer layer);
		
		void PassTimeForPeriod (Time period, float realSecondsPerHour, ClockLayer layer);

		bool CancelTimeCommandForLayer(ClockLayer layer);

		void Reset ();
	}

}
