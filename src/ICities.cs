using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;

/// <summary>
/// City-wide facts derived from the map: the cities on show, bank hours and journeys in
/// eastward order.
/// </summary>
public interface ICities {
	Utils.Time BankOpeningTimeForCity(ICityInfo city);
	ReadOnlyCollection<ICityInfo> visibleCities {get;}
	List<IJourneyInfo> JourneyNamesFromListOrderedAndEastOf(IList<IJourneyInfo> journeyList, ICityInfo startCity);
}
