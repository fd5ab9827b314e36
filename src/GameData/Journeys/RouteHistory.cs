/*
 * Records the ordered sequence of journeys a player has taken, one RouteHistoryItem per journey,
 * and answers queries over it: which item or position applies at a clock time, the cities and
 * journeys covered, total distance and overall start and end times. New items go through
 * AddItemWithJourneyWithTimeScale, which lines each item's start up with the point where the
 * previous item stopped. The class persists in two ways. JSON goes through the opted-in
 * properties, where any custom journeys are written ahead of the items. A dictionary form goes
 * through parseData and CreateFromParseData. Validate checks each item and then checks that
 * consecutive items do not overlap in time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GameResources.MapData;
using UnityEngine;
using Game.Player;
using GameViews;
using GameViews.Globe;
using GameData;
using Newtonsoft.Json;
using Time = Utils.Time;
using Convert = Utils.Convert;

namespace GameData.Journeys
{
	/// <summary>
	/// Only members marked JsonProperty are serialized.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class RouteHistory : IRouteHistoryMutable, IRouteHistory
	{
		private static IJourneyData journeyData
		{
			get { return Static.journeyData; }
		}

		private static ICustomJourneyInfosMutable customJourneyInfos
		{
			get { return journeyData != null ? journeyData.customJourneysMutable : null; }
		}

		private static IJourneyManager journeyManager
		{
			get { return GameViews.Static.globeView != null ? GameViews.Static.globeView.journeyManager : null; }
		}

		private static ICustomJourneyManagerMutable customJourneyManager
		{
			get { return journeyManager != null ? journeyManager.customJourneyManagerMutable : null; }
		}

		/// <summary>
		/// Order 1 puts this ahead of _historyItems in the JSON, so on reading it back the setter
		/// registers missing custom journeys before the items that refer to them are read. The
		/// getter returns null when there are no custom journeys on the route.
		/// </summary>
		[JsonProperty(Order = 1)]
		private IList<IJourneyInfo> customJourneys
		{
			get
			{
				IList<IJourneyInfo> r = new List<IJourneyInfo>();
				foreach (var j in journeysOnRoute)
				{
					if (j.isCustom)
					{
						// bad old route history where one of the journeys is missing!
						if (customJourneyManager.GetJourneyWithName(j.name) == null)
							return null;
						r.Add(j);
					}
				}
				return r.Count > 0 ? r : null;
			}

			set
			{
				// Each custom journey not yet known by name is added to both the journey data and
				// the journey manager, so that both stay in step. Journeys whose names are already
				// known are left as they are.
				if (value != null)
				{
					foreach (var j in value)
					{
						string jname = j.name;
						if (customJourneyManager.GetJourneyWithName(jname) == null)
						{
							customJourneyInfos.AddCustomJourney(j);
							customJourneyManager.AddCustomJourney(j);
						}
					}
				}
			}
		}

		[JsonProperty(Order = 2)]
		private List<RouteHistoryItem> _historyItems = new List<RouteHistoryItem>();

		[JsonProperty]
		private Time _endTime = Time.zero;

		public ReadOnlyCollection<IRouteHistoryItem> historyItems
		{
			get { return _historyItems.Cast<IRouteHistoryItem>().ToList().AsReadOnly(); }
		}

		public ReadOnlyCollection<IJourneyInfo> routeJourneysWithoutTimings
		{
			get { return _historyItems.Select(x => x.journey).ToList().AsReadOnly(); }
		}

		public ReadOnlyCollection<IRouteHistoryItem> partialRoutes
		{
			// Items whose end progress is below 1.0 stopped part-way through their journey.
			get { return _historyItems.Where(x => x.partialProgress < 1.0).Select(x => (IRouteHistoryItem)x).ToList().AsReadOnly(); }
		}

		public ReadOnlyCollection<ICityInfo> citiesOnRoute
		{
			get
			{
				List<ICityInfo> c = new List<ICityInfo>();

				var itemsCopy = _historyItems;

				// Successive journeys share a city: the last city of one is the first of the next.
				// For every item except the last, the final city just added is dropped. For
				// example, [A, B] followed by [B, C] gives A, B, C. An empty history gives an
				// empty list.
				for (int i = itemsCopy.Count - 1, n = 0; n <= i; n++)
				{
					IRouteHistoryItem rhi = itemsCopy[n];

					var newCities = rhi.citiesOnRoute;
					c.AddRange(newCities);

					// Remove the overlapping ICityInfo at the end and beginning of successive journeys.
					if (n < i)
						c.RemoveAt(c.Count - 1);
				}

				return c.AsReadOnly();
			}
		}

		public IList<IJourneyInfo> journeysOnRoute
		{
			get
			{
				List<GameResources.MapData.IJourneyInfo> c = new List<GameResources.MapData.IJourneyInfo>();

				var itemsCopy = _historyItems;

				// Returns a new list holding one journey per item, in history order. Callers may
				// change the list without touching the history.
				for (int i = itemsCopy.Count - 1, n = 0; n <= i; n++)
				{
					IRouteHistoryItem rhi = itemsCopy[n];

					var newJourney = rhi.journey;
					c.Add(newJourney);
				}

				return c;
			}
		}

		public Time startTime
		{
			get
			{
				// HACK!!! Start time of the first history item, if timings are rubbish.
				return _historyItems[0].startTime;
			}
		}

		// The end time may be set externally if there's a black list of cities, for example.
		// Badly designed atm, due to the hokey way the history is linked to the clock.
		public Time endTime
		{
			// The stored value only ever rises. Each read raises _endTime to the latest item end
			// time and keeps it. So a value set above every item's end survives, while a lower one
			// is replaced on the next read. For example, set 09:00 with items ending at 10:00, and
			// the getter returns 10:00.
			get
			{
				// HACK!!! Find the max end time over all histories items, if timings are rubbish.
				foreach (var historyItem in _historyItems)
				{
					_endTime = Time.Max(_endTime, historyItem.endTime);
				}

				return _endTime;
			}

			set
			{
			    _endTime = value;
			}
		}

		public bool isEmpty
		{
			get { return _historyItems.Count == 0; }
		}

		public float surfaceDistance
		{
			get
			{
				// Each item's distance is already scaled by the fraction of its journey actually
				// travelled.
				float totalDistance = 0;

				foreach (var item in _historyItems)
				{
					totalDistance += item.surfaceDistance;
				}

				return totalDistance;
			}
		}

		// Quick way to check if the time is changed midweek
		public bool crossesDateLine
		{
			get
			{
				foreach (var item in _historyItems)
				{
					if (item.crossesDateLine)
						return true;
				}
				return false;
			}
		}

		// I was contemplating making this an event/ signal based system, but didn't need to in the end.
		// But may need to for other classes? Not sure...
		public IRouteHistoryItem AddItemWithJourneyWithTimeScale(JourneyWithTimeScale journeyWithTiming)
		{
			return AddItemWithJourneyWithTimeScale(journeyWithTiming, 1);
		}

		/// <summary>
		/// progressPortion becomes the new item's end progress; the one-argument overload passes 1,
		/// a full journey. If the last item stopped part-way, the new item starts at the new
		/// journey's progress at the moment the last one stopped. For example, if the last item
		/// stopped at 10:00 and the new journey is a quarter done at 10:00, the new item starts at
		/// 0.25. Otherwise it starts at progress 0.
		/// </summary>
		public IRouteHistoryItem AddItemWithJourneyWithTimeScale(JourneyWithTimeScale journeyWithTiming, double progressPortion)
		{
			RouteHistoryItem newItem;

			/** Don't start/end before the last journey ended! **/

			var lastItem = this.lastHistoryItem;
			double lastProgress = lastItem != null ? lastItem.partialProgress : 1.0;
			Time endOfLastJourney = lastItem != null ? lastItem.journeyWithTiming.TimeAtProgress(lastProgress) : Time.minValue;

			if (lastItem != null && lastProgress < 1.0)
			{
				double progress = journeyWithTiming.ProgressAtTime(endOfLastJourney);
				newItem = new RouteHistoryItem(journeyWithTiming, progress, progressPortion);
			}
			else
			{
				newItem = new RouteHistoryItem(journeyWithTiming, progressPortion);
			}

			_historyItems.Add(newItem);

			return newItem;
		}

		public IRouteHistoryItem lastHistoryItem
		{
			get
			{
				// Returns null when the history is empty.
				return _historyItems.Count > 0 ? _historyItems[_historyItems.Count - 1] : null;
			}
		}

		public Vector2 CoordinatesAtClockTime(Time clockTime)
		{
			var historyCopy = _historyItems; // _historyItems could be changed through yields (buyTea etc...)
			
			// Items are scanned in order. A time before an item's start gives that journey's
			// starting point, so waiting between journeys shows the next departure. A time within
			// the item's span is interpolated along it. Past every item, the end of the last
			// journey is used. An empty history gives Vector2.zero.
			foreach (var historyItem in historyCopy)
			{
				Time startTime = historyItem.startTime;
				Time endTime = historyItem.endTime;
				
				if (clockTime <= startTime)
					return historyItem.journeyWithTiming.CoordinatesAtProgress(0d);
				if (clockTime <= endTime)
					return historyItem.journeyWithTiming.CoordinatesAtTime(clockTime);
			}
			if (lastHistoryItem != null)
				return lastHistoryItem.journeyWithTiming.CoordinatesAtProgress(1d);
			return Vector2.zero;
		}

		public IRouteHistoryItem HistoryItemAtClockTime(Time time)
		{
			// Ranges are inclusive at both ends, so at a time shared by one item's end and the
			// next item's start, the earlier item wins. Times falling in gaps between items give
			// null.
			foreach (var historyItem in _historyItems)
			{
				if (historyItem.startTime <= time && time <= historyItem.endTime)
				{
					return historyItem;
				}
			}

			return null;
		}

		public bool ContainsCity(ICityInfo city)
		{
			return citiesOnRoute.Contains(city);
		}

		public IRouteHistoryItem HistoryItemForJourney(IJourneyInfo journey)
		{
			for (int i = 0, historyItemCount = _historyItems.Count; i < historyItemCount; i++)
			{
				IRouteHistoryItem historyItem = _historyItems[i];
				// Interface operands make this a reference comparison, and the first matching item
				// is returned.
				if (historyItem.journey == journey)
					return historyItem;
			}

			return null;
		}

		public IRouteHistoryItem HistoryItemAtTime(Time time)
		{
			// Takes the index found for the predicate "time < startTime". If that index is 0, the
			// time precedes the first item and null is returned. Otherwise the item before the
			// index is returned, with no check of its end time. When the index reaches Count, the
			// last item is returned only if the time lies inside its inclusive span.
			var historyItemAtTime = _historyItems.BinaryFindFirst(item => time < item.startTime);
			
			if (historyItemAtTime < _historyItems.Count)
			{
				if (historyItemAtTime == 0)
					return null;

				return _historyItems[historyItemAtTime - 1];
			}

			var lastHistoryItem = _historyItems.LastOrDefault();
			
			if (lastHistoryItem != null && lastHistoryItem.startTime <= time && time <= lastHistoryItem.endTime)
				return lastHistoryItem;

			return null;
		}

		public object parseData
		{
			get
			{
				IDictionary<string, object> data = new Dictionary<string, object>();

				var h = new List<object>();
				foreach (RouteHistoryItem historyItem in _historyItems)
				{
					h.Add(historyItem.parseData);
				}

				data["_historyItems"] = h;
				// Reads through the endTime getter, which first raises _endTime to the latest item
				// end. The value is stored as whole minutes.
				data["_endTime"] = endTime.minutes;

				return data;
			}
		}

		public static RouteHistory CreateFromParseData(IDictionary<string, object> parseData)
		{
			var routeHistory = new RouteHistory();

			var parsedHistoryItems = (IList<object>)parseData["_historyItems"];
			// A single item that fails to parse makes the whole history null, not a partial one.
			foreach (object historyItem in parsedHistoryItems)
			{
				RouteHistoryItem item = RouteHistoryItem.CreateFromParseData(historyItem);
				if (item != null)
				{
					routeHistory._historyItems.Add(item);
				}
				else
				{
					return null;
				}
			}

			// Set after the items are loaded. Any later read of endTime will still raise it to the
			// latest item end.
			routeHistory.endTime = Time.ForMinutes(Convert.ChangeType<int>(parseData["_endTime"]));
			return routeHistory;
		}

		public string Validate()
		{
			// Ensure no junk data
			foreach (var historyItem in _historyItems)
			{
				string err = historyItem.Validate();
				
				if (err != null)
				{
					// Zero order priority on RouteHistory error
					return "RouteHistory: Error with item " + _historyItems.IndexOf(historyItem) + ": " + err;
				}
			}

			// Pairwise data integrity checks
			if (_historyItems.Count >= 2)
			{
				IRouteHistoryItem historyItem = this._historyItems[0];
				// Compares each item's end with the next item's start, with a 10 ms tolerance. For
				// example, if one item ends at 10:00:00.000 and the next starts at 09:59:59.995,
				// the check passes. A start at 09:59:59.990 or earlier fails. Returns null when
				// all checks pass.
				for (int historyItemIndex = 1; historyItemIndex < _historyItems.Count; historyItemIndex++)
				{
					IRouteHistoryItem nextHistoryItem = _historyItems[historyItemIndex];

					Time journeyStart = nextHistoryItem.journeyWithTiming.TimeAtProgress(nextHistoryItem.initialProgress);
					Time journeyEnd = historyItem.journeyWithTiming.TimeAtProgress(historyItem.partialProgress);

					if (journeyStart <= journeyEnd - Time.ForMilliseconds(10))
					{
						return "RouteHistory: Item " + (historyItemIndex - 1) + " ends after item " + historyItemIndex + " begins.";
					}

					historyItem = nextHistoryItem;
				}
			}

			return null;
		}
	}
}
