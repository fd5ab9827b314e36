using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Maths = Utils.Maths;
using Save = Utils.Save;
using Time = Utils.Time;

namespace GameData
{
	/// <summary>
	/// Clock handles the quality of being able to pass a precise duration of in game time
	/// over a given real time, as well as pausing/resuming/stopping time. It is basically a state
	/// machine about the in-game clock's current rate of passage, what it's current time is and
	/// things like that. But it doesn't track what in game time even is, it just adds time to the
	/// current game time at a speed.
	/// 
	/// It is a component as well because it may feed animation speed implicitly.
	/// </summary>
	public class Clock : MonoBehaviour, IMutableClock, Save.ICustomSave
	{
		/// <summary>
		/// Sentinel for "no target time": commands with this completion time never finish on their
		/// own and are skipped by the completion checks.
		/// </summary>
		private static readonly Time kCompletionNever = Time.maxValue;
		public float defaultProgressionRate;

		// Current Time in game
		[SerializeField] public Time m_currentTime = Time.zero;

		/// <summary>
		/// One command per layer. A speed of zero or less means paused, and completeAtTime is the
		/// game time at which the command ends.
		/// </summary>
		private struct TimeStackElement {
			public ClockLayer layer;
			public Time completeAtTime;
			public float realSecondsPerHour;
		}

		/// <summary>
		/// Sorted by layer, so the first entry is the dominant command. Adding to a layer that
		/// already has a command replaces it.
		/// </summary>
		private SortedDictionary<ClockLayer, TimeStackElement> timeStack =
			new SortedDictionary<ClockLayer, TimeStackElement>();

		public Time currentTime
		{
			get { return m_currentTime; }
			// Events are raised after the new value is stored, so handlers reading currentTime see
			// the new time. Day, then hour, then minute order is kept.
			set
			{
				var prevTime = m_currentTime;
				m_currentTime = value;

				if (prevTime.days != value.days)
				{
					DynamicEvent.Raise("ClockDayChanged", new Dictionary<string, object>
					{
						{"time", currentTime},
						{"layer", currentDominantLayer}
					});
				}

				if (prevTime.hours != value.hours)
				{
					DynamicEvent.Raise("ClockHourChanged", new Dictionary<string, object>
					{
						{"time", currentTime},
						{"layer", currentDominantLayer}
					});

					// Compares whole minutes counted from day zero: 12:59 to 13:00 gives 780 - 779, so
					// this fires when the clock ticks into the next hour, not on a skip or jump.
					if (value.minutes - prevTime.minutes == 1)
					{
						DynamicEvent.Raise("ClockHourPassed", new Dictionary<string, object>
						{
							{"time", currentTime},
							{"layer", currentDominantLayer}
						});
					}
				}

				if (prevTime.minutes != value.minutes)
				{
					DynamicEvent.Raise("ClockMinuteChanged", new Dictionary<string, object>
					{
						{"time", currentTime},
						{"layer", currentDominantLayer}
					});
				}
			}
		}

		public Time currentTimeOfDay
		{
			// Strip away days and just get time of day
			get { return currentTime.hoursPart; }
		}

		public ClockLayer currentDominantLayer
		{
			get { return currentStackElement.layer; }
		}

		public float realSecondsPerHour
		{
			get { return currentStackElement.realSecondsPerHour; }
		}

		public bool isPaused
		{
			get { return realSecondsPerHour <= 0; }
		}

		public bool IsLayerActive(ClockLayer layer)
		{
			return timeStack.ContainsKey(layer);
		}

		public float SpeedOnLayer(ClockLayer layer)
		{
			if (IsLayerActive(layer)) {
				return timeStack[layer].realSecondsPerHour;
			}
			else
			{
				return 0f;
			}
		}

		public Time LayerCompletionTime(ClockLayer layer)
		{
			if (IsLayerActive(layer)) {
				return timeStack[layer].completeAtTime;
			}
			else
			{
				// Negative time marks an inactive layer, since real completion times are never
				// below zero.
				return Time.ForMinutes(-1);
			}
		}

		public void PauseTime(ClockLayer layer)
		{
			PassTimeAtSpeed(0, layer);
		}

		public void PassTimeAtSpeed(float realSecondsPerHour, ClockLayer layer)
		{
			var el = new TimeStackElement();
			el.layer = layer;
			el.realSecondsPerHour = realSecondsPerHour;
			el.completeAtTime = kCompletionNever;
			AddTimeStackElement(el);
		}

		public void PassTimeUntilTimeOfDay(Time targetTimeOfDay, float realSecondsPerHour, ClockLayer layer)
		{
			var current = currentTime;
			// Target on the current day; if already past, the same time tomorrow. Example: at day
			// 2 20:00 with target 06:00, the result is day 3 06:00.
			var targetTime = Time.ForDays(current.days) + targetTimeOfDay;
			if (targetTime < current) targetTime += Time.ForDays(1);

			PassTimeUntilGameTime(targetTime, realSecondsPerHour, layer);
		}

		public void PassTimeUntilGameTime(Time targetTime, float realSecondsPerHour, ClockLayer layer)
		{
			var el = new TimeStackElement();
			el.layer = layer;
			el.realSecondsPerHour = realSecondsPerHour;
			el.completeAtTime = targetTime;
			AddTimeStackElement(el);
		}

		public void PassTimeUntilGameTime(Time targetTime, float maximumClockSecondsPerHour, Time minimumRealTimeToPass, Time maximumRealTimeToPass, ClockLayer layer)
		{
			var timeDelta = targetTime - currentTime;
			// Speed that takes exactly minimumRealTimeToPass to cover the gap. Example: a 4 hour
			// gap and 8 real seconds gives 2 s per game hour. A zero gap divides by zero.
			var minimumSecondsPerHour = minimumRealTimeToPass.secondsFloat/timeDelta.hoursFloat;
			// Below one game hour the maximum bound is skipped and only the minimum-time speed is
			// used.
			if (timeDelta >= Time.ForHours(1)) {
				var maximumSecondsPerHour = maximumRealTimeToPass.secondsFloat/timeDelta.hoursFloat;
				var clampedSpeed = Mathf.Clamp(maximumClockSecondsPerHour, minimumSecondsPerHour, maximumSecondsPerHour);
				PassTimeUntilGameTime(targetTime, clampedSpeed, layer);
			}
			else {
				PassTimeUntilGameTime(targetTime, minimumSecondsPerHour, layer);
			}
		}

		public void PassTimeForPeriod(Time period, float realSecondsPerHour, ClockLayer layer)
		{
			var el = new TimeStackElement();
			el.layer = layer;
			el.realSecondsPerHour = realSecondsPerHour;
			el.completeAtTime = currentTime + period;
			AddTimeStackElement(el);
		}

		public bool CancelTimeCommandForLayer(ClockLayer layer)
		{
			var wasNotEmpty = timeStack.Remove(layer);

			// Unity's timeScale is frozen while either pause layer is present and is restored only
			// when both are gone.
			var anyPauseLayerActive =
				timeStack.ContainsKey(ClockLayer.ExternalPause)
				|| timeStack.ContainsKey(ClockLayer.FullScreenQuestionPause);
			if (!anyPauseLayerActive) {
				UnityEngine.Time.timeScale = 1f;
			}

			return wasNotEmpty;
		}

		public void Reset()
		{
			// Time
			m_currentTime = Time.zero;
			timeStack.Clear();
		}

		public void OnSaveOrLoad(ref JToken saveData, Save.Operation operation)
		{
			// Time
			Save.DoSaveOrLoadFor(ref m_currentTime, saveData, "currentTime", operation);
			// Loaded entries can hold a layer field that differs from their dictionary key. The
			// key is taken as correct, and the fixed copies are written back after the loop
			// because the dictionary can't be changed while it is being enumerated.
			Save.DoSaveOrLoadFor(ref timeStack, saveData, "timeStack", operation);

			// Hack to fix issue with loading dictionaries when key in inner obj
			// differs from dictionary key
			IList<TimeStackElement> elementsToMove = new List<TimeStackElement>();
			foreach(var kv in timeStack) {
				var element = kv.Value;
				var layer   = kv.Key;
				if (element.layer != layer) {
					element.layer = layer;
					elementsToMove.Add(element);
				}
			}
			foreach (var element in elementsToMove) {
				timeStack[element.layer] = element;
			}
		}

		private void Update()
		{
			// One frame's real time can span several commands. Each step returns the real time
			// left after a command finished, and the loop repeats on the next dominant command
			// until nothing is left or time is paused.
			for (var deltaTime = Time.deltaTime;
				deltaTime > Time.zero;
				deltaTime = UpdateForTime(deltaTime))
			{
				// If we passed a completion time, update for the remainder of the frame.
				// If we didn't, breaks from loop by definition
			}
		}

		private Time UpdateForTime(Time deltaTime)
		{
			var element = currentStackElement;
			if (element.realSecondsPerHour > 0)
			{
				var secondsPerGameHour = element.realSecondsPerHour != 0 ? 1/element.realSecondsPerHour : 0;
				var fromTime = currentTime;
				var toTime = fromTime;
				toTime = toTime + Time.ForHours(secondsPerGameHour).secondsFloat * Time.deltaTime;

				float unitsProgressed = 1;
				if (element.completeAtTime != kCompletionNever) {
					var belowThresholdTime = toTime;
					// Clamp so a command never overshoots its target. The remaining frame time is
					// then handed back.
					if (element.realSecondsPerHour > 0 && element.completeAtTime < belowThresholdTime) {
						toTime = element.completeAtTime;
					}
					else if (element.realSecondsPerHour < 0 && element.completeAtTime > belowThresholdTime) {
						toTime = element.completeAtTime;
					}

					// Update completion progress
					if (fromTime.secondsFloat > belowThresholdTime.secondsFloat) {
						// Fraction of the frame's step actually used when clamped. Example: from
						// 10:00 toward 10:20 but clamped at 10:05, 0.25 is used and 0.75 of the
						// frame carries over.
						unitsProgressed = Maths.ConvertBetweenRanges(toTime.secondsFloat, fromTime.secondsFloat, belowThresholdTime.secondsFloat, 0, 1);
						unitsProgressed = Mathf.Clamp(unitsProgressed, 0, 1);
					}
					else {
						unitsProgressed = 1;
					}
				}

				currentTime = toTime;
				// Runs after currentTime is set, so finished commands are dropped before the next
				// loop step reads the dominant element.
				UpdateTimeStack();
				return deltaTime * (1 - unitsProgressed);
			}
			else {
				return Time.zero;
			}
		}

		private void UpdateTimeStack()
		{
			// Remove all completed commands and take note to update passed time.
			// We do this first so that callbacks that result in time update are effected immediately
			IList<ClockLayer> finishedLayers = new List<ClockLayer>();
			// Finished layers are collected first because the dictionary can't be changed while it
			// is being enumerated.
			foreach (var kv in timeStack) {
				var element = kv.Value;
				var layer = kv.Key;
				if (IsFinishedWithTimeStackElement(element)) {
					finishedLayers.Add(layer);
				}
			}

			// Remove all completed layers from our time stack
			foreach (var layer in finishedLayers) {
				var _ = CancelTimeCommandForLayer(layer);
			}

			// Leave all completed pass time commands
			foreach (var layer in finishedLayers) {
				// Events fire only after all removals, so handlers that add new commands see the
				// updated stack.
				FinishedPassedTimeOnLayer(layer);
			}
		}

		private bool IsFinishedWithTimeStackElement(TimeStackElement element)
		{
			if (element.completeAtTime != kCompletionNever) {
				// Paused commands with a target still finish once time reaches that target.
				if (element.realSecondsPerHour >= 0 && currentTime >= element.completeAtTime) {
					return true;
				}
			}
			return false;
		}

		private void FinishedPassedTimeOnLayer(ClockLayer layer)
		{
			DynamicEvent.Raise("ClockFinishedTimeCommandOnLayer", new Dictionary<string, object>
			{
				{"layer", layer}
			});
		}

		private TimeStackElement currentStackElement
		{
			get {
				if (timeStack.Count > 0) {
					return timeStack.First().Value;
				}
				else {
					// With no commands, the clock is paused on the default layer.
					return new TimeStackElement {
						layer = ClockLayer.Default,
						completeAtTime = kCompletionNever,
						realSecondsPerHour = 0
					};
				}
			}
		}

		private void AddTimeStackElement(TimeStackElement element)
		{
			// A command whose target has already been reached finishes at once, and any existing
			// command on that layer is dropped.
			if (IsFinishedWithTimeStackElement(element)) {
				timeStack.Remove(element.layer);
				FinishedPassedTimeOnLayer(element.layer);
			}
			else {
				timeStack[element.layer] = element;
				if (element.layer == ClockLayer.ExternalPause ||
					element.layer == ClockLayer.FullScreenQuestionPause)
					UnityEngine.Time.timeScale = 0f;
			}
		}
	}
}
