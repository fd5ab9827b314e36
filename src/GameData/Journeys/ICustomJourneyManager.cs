/*
 * Pairs each custom journey info with its IJourney. The mutable view exposes the same keys with
 * IJourneyMutable values, and AddCustomJourney returns an IJourney for the added info.
 */
using System.Collections.Generic;
using GameResources.MapData;
using GameViews.Globe;

namespace GameData.Journeys {

	public interface ICustomJourneyManager {
		IDictionary<IJourneyInfo, IJourney> customJourneys { get; }
		IJourney GetJourneyWithName (string name);
	}

	public interface ICustomJourneyManagerMutable : ICustomJourneyManager {
		IDictionary<IJourneyInfo, IJourneyMutable> customJourneysMutable { get; }
		IJourney AddCustomJourney(IJourneyInfo journey);
		void Reset();
	}
}
