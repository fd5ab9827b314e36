/*
 * Test component that, on its first Update, marks every journey in the globe view's journey
 * manager as fully discovered. It then disables itself so it runs only once.
 */
using Game.Player;
using UnityEngine;

namespace GameViews.Globe.Test
{
	public class GlobeTestDiscoverJourneys : MonoBehaviour
	{
		private void Start()
		{
		}
		
		
		private void Update()
		{
			DiscoverAllJourneys();
			enabled = false; // Just once.
		}


		private void DiscoverAllJourneys()
		{
			foreach (var journey in globeView.journeyManager.mutableJourneys.Values)
			{
				journey.discoveredDistance = journey.journeyInfo.surfaceDistance;
			}
		}


		private static IGlobeView globeView => Static.globeView;
	}
}
