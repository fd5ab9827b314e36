// Stand-in for the Unity engine's Time: a simulated clock that moves a fixed step each frame.
using System;

namespace UnityEngine {
	public static class Time {
		internal static double s_Time;
		internal static double s_UnscaledTime;
		internal static double s_Realtime;
		static float s_DeltaTime;
		static float s_UnscaledDeltaTime;
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;
		static int s_FrameCount;

		/// Called by EngineLoop as a frame begins: every frame after the first moves the clock on by one step.
		internal static void BeginFrame( bool advance ) {
			float step = EngineLoop.frameStep;
			s_DeltaTime = step * s_TimeScale;
			s_UnscaledDeltaTime = step;
			if( advance ) {
				s_Time += s_DeltaTime;
				s_UnscaledTime += step;
				s_Realtime += step;
			}
			++s_FrameCount;
		}

		public static float time { get { return (float)s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float unscaledTime { get { return (float)s_UnscaledTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float realtimeSinceStartup { get { return (float)s_Realtime; } }
		public static int frameCount { get { return s_FrameCount; } }

		public static float timeScale {
			get { return s_TimeScale; }
			set { s_TimeScale = value; }
		}

		public static float fixedDeltaTime {
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value; }
		}

		/// The time of the last fixed step reached.
		public static float fixedTime { get { return (float)( Math.Floor( s_Time / s_FixedDeltaTime ) * s_FixedDeltaTime ); } }
	}
}
