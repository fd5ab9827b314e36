/*
 * Works out city facts for the game: a bank opening time for each city, the list of cities shown
 * to the player, and an order for journeys by how far ahead their start cities lie. City data
 * comes from GameResources.Static.mapData.cities and randomness from GameData.Static.gameData.
 * Route times come from a route finder built anew on each call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using GameData;
using GameResources.MapData;
using RouteFinder = GameResources.MapData.RouteFinder;

public class Cities: MonoBehaviour, ICities{
	#region Public

	public Utils.Time BankOpeningTimeForCity(ICityInfo city){
		int bankTimeAdjustment;
		{
            // Mathf.Lerp clamps its factor to 0..1, so the result stays within -3..2, and the int
            // cast truncates toward zero: a factor of 0.1 gives -2.5, which becomes -2 hours.
            bankTimeAdjustment = (int)Mathf.Lerp(-3.0f, 2.0f, gameData.random.TweakValueForString(city.name));
		}

		return GameData.Constants.kBankOpeningTime + Utils.Time.ForHours(bankTimeAdjustment);
	}
		
	public ReadOnlyCollection<ICityInfo> visibleCities {
		get {
			var cities = GameResources.Static.mapData.cities;
			// A new list is built on each get, leaving out cities with no displayName and
			// waypoints.
			var visibleCities = new List<ICityInfo>();

			foreach (ICityInfo city in cities.Values) {
				if (city.displayName != null && !city.isWaypoint)
					visibleCities.Add(city);
			}

			return visibleCities.AsReadOnly();
		}
	}

	RouteFinder.RouteFinder GlobalRouteFinderFrom(ICityInfo city) {
		// Indexing with "London" throws KeyNotFoundException if the map has no city under that
		// key.
		return RouteFinder.RouteFinder.InitUsingTheoreticalInformationWithStartingCity(city, GameResources.Static.mapData.cities["London"]);
	}

	public List<IJourneyInfo> JourneyNamesFromListOrderedAndEastOf(IList<IJourneyInfo> journeyList, ICityInfo startCity){
		var routeFinder = GlobalRouteFinderFrom(startCity);
		var journeys = new List<IJourneyInfo> ();

		// Keep journeys whose start city is visible and lies ahead on the route...
		foreach (IJourneyInfo journey in journeyList) {
			// A start city with no route, or one that is 0 days away, is dropped.
			if(journey.startCity.displayName != null && routeFinder.RouteTo(journey.startCity) != null && routeFinder.RouteTo(journey.startCity).durationOfRouteInDays > 0)
				journeys.Add(journey);
		}

		// Sorts by route days and breaks ties by distance from startCity: of two journeys 3 days
		// out, the one whose start city is nearer comes first.
		journeys.Sort(delegate(IJourneyInfo journey1, IJourneyInfo journey2) {
			ICityInfo startCity1 = journey1.startCity;
			ICityInfo startCity2 = journey2.startCity;
			int timeDiff1 = routeFinder.RouteTo(startCity1).durationOfRouteInDays;
			int timeDiff2 = routeFinder.RouteTo(startCity2).durationOfRouteInDays;

			if (timeDiff1 == timeDiff2) {
				return startCity.DistanceFrom(startCity1).CompareTo(startCity.DistanceFrom(startCity2));
			}
			else {
				return timeDiff1.CompareTo(timeDiff2);
			}
		});

		return journeys;
	}
	#endregion

	#region Accessors

	GameData.IGameData gameData{
		get { return GameData.Static.gameData; }
	}

	#endregion
}
