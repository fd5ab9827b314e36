using UnityEngine;
using GameResources.MapData;

namespace Game {

	/// <summary>
	/// Read-only view of the journey the player is on: where it goes, when it leaves and
	/// arrives, and how far along it the player is.
	/// </summary>
	public interface IActiveJourney {
		ICityInfo destinationCity {get;}
		IJourneyInfo journey {get;}
		Utils.Time startTime {get;}
		int arrivalDayNumber {get;}
		Utils.Time arrivalTime {get;}
		string transportTitle {get;}
		Vector2 coordinates {get;}
		float distanceCovered {get;}
		float distance {get;}
		float headingDirection {get;}
		double overallProgress {get;}
	}
}
