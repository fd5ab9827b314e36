/*
 * Read and write views of custom journeys keyed by a name string; the mutable view adds adding and
 * resetting, and ICustomJourneyInfo adds a settable nameIndex to IJourneyInfo.
 */
using System.Collections.Generic;
using GameResources.MapData;

namespace GameData.Journeys {

	public interface ICustomJourneyInfo : IJourneyInfo {
		uint nameIndex { get; set; }
	}

	public interface ICustomJourneyInfos {
		IDictionary<string, IJourneyInfo> customJourneys { get; }
		IJourneyInfo GetJourneyWithName (string name);
	}

	public interface ICustomJourneyInfosMutable : ICustomJourneyInfos {
		void AddCustomJourney (IJourneyInfo journey);
		void Reset();
	}
}
