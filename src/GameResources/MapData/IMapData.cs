/*
 * Root of the loaded map: hasFinishedLoading and asyncLoadTask report asynchronous loading, after
 * which cities, journeys, journey types and journeys per journey set are read by string key. Three
 * string-keyed tables of string collections cover transport categories, mediums and sizes, and
 * matching methods classify a single transport type. It also finds the journey that follows a
 * sequence of route section names, and the city at a map location.
 */
namespace GameResources.MapData
{
    using System.Collections.ObjectModel;
    using U3D.Threading.Tasks;
    using UnityEngine;

    public interface IMapData {
		bool hasFinishedLoading { get; }
		Task asyncLoadTask { get; }
		ITags tags { get; }

		Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportCategories { get; }
		Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportMediums { get; }
		Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportSizes { get; } 

		Utils.ReadOnlyDictionary<string, IJourneyTypeInfo> journeyTypes { get; }
		Utils.ReadOnlyDictionary<string, ICityInfo> cities { get; }
        Utils.ReadOnlyDictionary<string, IJourneyInfo> journeys { get; }
		ReadOnlyCollection<IJourneyInfo> allJourneys { get; }

		Utils.ReadOnlyDictionary<string, ReadOnlyCollection<IJourneyInfo>> journeysForJourneySets { get; } 

		IJourneyTypeInfo JourneyTypeForCondition(string condition);
		string TransportCategoryFromTransportType(string transportType);
		string TransportMediumFromTransportType(string transportType);
		TransportSize TransportSizeFromTransportType(string transportType);

		IJourneyInfo FindJourneyWhichFollowsRouteSections(System.Collections.Generic.IEnumerable<string> routeSectionNames);
		ICityInfo FindCityAtLocation(Vector2 location);
	}

}
