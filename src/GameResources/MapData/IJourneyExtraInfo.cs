/*
 * Timetable and transport details of a journey: the transport types used, distance, number of
 * days, cost, weekly departures, times, tags and luggage. transportCategory, transportMedium and
 * transportSize classify the transport, and IMapData offers lookups from a transport type to each
 * of these.
 */
namespace GameResources.MapData
{
    using System.Collections.ObjectModel;
    using GameData;
    using Time = Utils.Time;

    public interface IJourneyExtraInfo {
		string journeySet { get; }
		string name { get; }
		string transportType { get; }
		string initialTransportType { get; }
		string finalTransportType { get; }
		int distance { get; }
		int numberOfDays { get; }
		MoneyValue cost { get; }
		int departuresPerWeek { get; }
		Time arrivalTime { get; }
		Time departureTime { get; }
		bool isFlexiblyTimed { get; }
        Time duration { get; }
        int bannedDepartureDay { get; }
        ReadOnlyCollection<string> tags { get; }
		IJourneyLuggageInfo luggage { get; }
		string routeNameForUseInClues { get; }

		string transportCategory { get; }
		string transportMedium { get; }
		TransportSize transportSize { get; } // 0 - Small, 1 - Normal, 2 - Huge
	}

}
