/*
 * Defines the read side of the game clock: current time and time of day, pause state, the dominant
 * layer and the speed and completion time of each layer, plus the delegate signatures for
 * time-change and layer-completion handlers. ClockLayer names the layers that pause, skip or tick
 * the clock, and IMutableClock builds on IClock to drive them.
 */
using UnityEngine;
using GameResources;
using GameData.Journeys;
using Time = Utils.Time;

namespace GameData {

	public delegate void ClockFinishedTimeCommandOnLayerHandler(IClock clock, ClockLayer layer);
	public delegate void ClockTimeChangedHandler(IClock clock);

	public enum ClockLayer {
		DebugPause,
		ApplicationFocusPause,
		ExternalPause,
		FullScreenQuestionPause,
		EpiloguePause,
		SkipEntireDays,
		TutorialPause,
		Skip,
		GlobeRoutePause,
		JourneyPause,
		MarketPause,
		ClockTapSkip,
		Night,
		PreStorySkip,
		StoryPause,
		ConversationTick,
		MarketTick,
		Journey,
		TutorialTick,
		SlowTick,
		Default,
	}

	public interface IClock {
		Time currentTime {get;}
		Time currentTimeOfDay {get;}
		float realSecondsPerHour {get;}
		bool isPaused {get;}
		ClockLayer currentDominantLayer {get;}
		bool IsLayerActive (ClockLayer layer);

		float SpeedOnLayer (ClockLayer layer);
		Time LayerCompletionTime (ClockLayer layer);
	}

}
