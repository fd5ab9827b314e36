/*
 * Records a travelled route: history items, each holding a journey with timing, start and end
 * times, progress and distance, plus lookups by clock time, journey and city. Both the history and
 * its items expose a parseData object and a Validate method that returns a string.
 * IRouteHistoryMutable adds appending items and a settable endTime.
 */
using GameResources.MapData;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;
using Time = Utils.Time;

namespace GameData.Journeys {

	public interface IRouteHistory {

		ReadOnlyCollection<IRouteHistoryItem> historyItems {get;}
		ReadOnlyCollection<IJourneyInfo> routeJourneysWithoutTimings {get;}
		ReadOnlyCollection<IRouteHistoryItem> partialRoutes { get; }

		ReadOnlyCollection<ICityInfo> citiesOnRoute {get;}
		IList<IJourneyInfo> journeysOnRoute {get;}
		Time startTime {get;}
		Time endTime {get;}
		bool isEmpty {get;}
		float surfaceDistance {get;}
		bool crossesDateLine {get;}

		Vector2 CoordinatesAtClockTime (Time clockTime);  //frames the best estimate of where we are at this clock time
		IRouteHistoryItem lastHistoryItem { get; }

		/// <summary>
		/// This and HistoryItemAtTime share the same signature, taking a Time and returning an
		/// IRouteHistoryItem.
		/// </summary>
		IRouteHistoryItem HistoryItemAtClockTime (Time time);

		bool ContainsCity (ICityInfo city);

		IRouteHistoryItem HistoryItemForJourney (IJourneyInfo journey);

		IRouteHistoryItem HistoryItemAtTime (Time time);

		object parseData { get; }

		string Validate ();
	}

	public interface IRouteHistoryItem
	{
		JourneyWithTimeScale journeyWithTiming {get;}
		IJourneyInfo journey {get;}
		Time startTime {get;}
		Time endTime {get;}
		/// <summary>
		/// Progress values are doubles, while surfaceDistance and TimeProgressAtClockTime use
		/// float.
		/// </summary>
		double initialProgress {get;}
		double partialProgress {get;}
		float surfaceDistance { get; }
		string transportType { get; set; }
		bool crossesDateLine { get; }

		float TimeProgressAtClockTime (Time clockTime);

		object parseData { get; }
		string Validate ();
		ReadOnlyCollection<ICityInfo> citiesOnRoute { get; }
	}

	public interface IRouteHistoryMutable : IRouteHistory
	{
		/// <summary>
		/// new hides IRouteHistory.endTime so that it can be set through this view; an implementing
		/// class must still satisfy the getter seen through IRouteHistory.
		/// </summary>
		new Time endTime { get; set; }
		IRouteHistoryItem AddItemWithJourneyWithTimeScale (JourneyWithTimeScale journeyWithTiming);
		/// <summary>
		/// progressPortion is a double, matching the progress fields on IRouteHistoryItem.
		/// </summary>
		IRouteHistoryItem AddItemWithJourneyWithTimeScale(JourneyWithTimeScale journeyWithTiming, double progressPortion);
	}
}
