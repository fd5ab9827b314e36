/*
 * Orders cities by how many days the route from a start city takes, using a global route finder. A
 * city is kept only if it has a display name and a route that lasts more than zero days. Equal
 * durations are ordered by straight distance from the start city.
 */
using System;
using System.Collections.Generic;
using GameResources.MapData.RouteFinder;


namespace GameResources.MapData {
	public static class MapUtils {
		public static List<ICityInfo> OrderedCitiesFromListEastOfStartCity(ICollection<ICityInfo> cities, ICityInfo startCity) {
			RouteFinder.RouteFinder routeFinder = RouteFinder.RouteFinder.CreateGlobalRouteFinderFromCity(startCity);
			List<ICityInfo> reachableCities = new List<ICityInfo>();
			foreach (ICityInfo tryCity in cities) {
				bool cityHasName = !string.IsNullOrEmpty(tryCity.displayName);
				ComputedRoute route = routeFinder.RouteTo(tryCity);
				if (route != null && cityHasName && route.durationOfRouteInDays > 0) {
					reachableCities.Add(tryCity);
				}
			}

			// Each comparison asks the route finder for both routes again. For example, a 2-day
			// city sorts before a 3-day city, and of two 3-day cities the nearer one sorts first.
			reachableCities.Sort((city1, city2) => {
				int durationCity1 = routeFinder.RouteTo(city1).durationOfRouteInDays;
				int durationCity2 = routeFinder.RouteTo(city2).durationOfRouteInDays;

				if (durationCity1 == durationCity2) {
					return startCity.DistanceFrom(city1).CompareTo(startCity.DistanceFrom(city2));
				}
				return durationCity1.CompareTo(durationCity2);
			});

			return reachableCities;
		}
	}
}
