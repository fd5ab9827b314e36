/*
 * Test component that, at Start, sets the shared clock passing time on the default layer at
 * timeSpeed. It does nothing when no clock exists.
 */
using GameData;
using UnityEngine;

namespace GameViews.Globe.Test
{
	public class GlobeTestStartClock: MonoBehaviour
	{
		[UnityEngine.Tooltip("The speed at which the clock should be set to progress time (measured in real seconds per game hour)")]
		public float timeSpeed = 5f;
		
		
		private void Start()
		{
			if (clock != null)
			{
				clock.PassTimeAtSpeed(timeSpeed, ClockLayer.Default);
			}
		}
		
		
		private static IMutableClock clock => GameData.Static.clock;
	}
}
