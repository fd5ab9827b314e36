/*
 * Holds one leg of a route history: a timed journey plus the fraction of it actually travelled,
 * running from an initial progress to an end progress. Start time, end time and distance are all
 * derived from those two progress values through the JourneyWithTimeScale. The item also converts
 * to and from a dictionary form for saving. Validate reports the first problem found, or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Maths = Utils.Maths;
using UnityEngine;

using GameResources.MapData;
using GameData.Journeys;
using Newtonsoft.Json;
using Time = Utils.Time;
using Convert = Utils.Convert;

namespace GameData.Journeys
{
	[JsonObject(MemberSerialization.OptIn)]
	public class RouteHistoryItem : IRouteHistoryItem
	{
		[JsonProperty]
		private JourneyWithTimeScale _journeyWithTiming;

		[JsonProperty]
		private string _transportType;
		
		[JsonProperty]
		private double _initialProgress;

		[JsonProperty]
		// From initial progress
		private double _partialProgress;
		
		public RouteHistoryItem()
		{
			
		}
		
		public RouteHistoryItem(IJourneyInfo journey, Time startTime, Time endTime, float partialProgress)
		{
			_journeyWithTiming = new JourneyWithTimeScale(journey, startTime, endTime);
			_partialProgress = partialProgress;
		}

		public RouteHistoryItem(IJourneyInfo journey, Time startTime, Time endTime, float initialProgress, float partialProgress)
		{
			_journeyWithTiming = new JourneyWithTimeScale(journey, startTime, endTime);
			_initialProgress = initialProgress;
			_partialProgress = partialProgress;
		}

		public RouteHistoryItem(JourneyWithTimeScale journeyWithTiming, double partialProgress)
		{
			_journeyWithTiming = new JourneyWithTimeScale(journeyWithTiming);
			_partialProgress = partialProgress;
		}

		public RouteHistoryItem(JourneyWithTimeScale journeyWithTiming, double initialProgress, double partialProgress)
		{
			_journeyWithTiming = new JourneyWithTimeScale(journeyWithTiming);
			_initialProgress = initialProgress;
			_partialProgress = partialProgress;
		}

		public JourneyWithTimeScale journeyWithTiming
		{
			get { return _journeyWithTiming; }
		}

		public IJourneyInfo journey
		{
			get { return journeyWithTiming.journey; }
		}
		
		/// <summary>
		/// Uses the journey's time at the item's starting progress, not the journey's own departure
		/// time.
		/// </summary>
		public Time startTime
		{
			get { return _journeyWithTiming.TimeAtProgress(initialProgress); }
		}

		public Time endTime
		{
			get { return _journeyWithTiming.TimeAtProgress(partialProgress); }
		}

		public double initialProgress
		{
			get { return _initialProgress; }
		}

		public double partialProgress
		{
			get { return _partialProgress; }
		}

		public float surfaceDistance
		{
			// Scales the journey's full distance by the travelled fraction, and clamps a negative
			// fraction to zero. For example, with a distance of 100, initial progress 0.25 and end
			// progress 0.75, the result is 50.
			get { return journey.surfaceDistance * (float)Math.Max(partialProgress - initialProgress, 0d); }
		}

		public string transportType
		{
			get { return _transportType; }
			set { _transportType = value; }
		}

		// Quick way to check if the time is changed midweek
		public bool crossesDateLine
		{
			get { return journey.crossesDateLine; }
		}

		public float TimeProgressAtClockTime(Time clockTime)
		{
			// Passes the seconds elapsed since this item's start, and the item's total seconds, to
			// Maths.NormClamp with the range 0 to timeForRoute.
			float timeIntoRoute = (clockTime - startTime).secondsFloat;
			float timeForRoute = (endTime - startTime).secondsFloat;
			return Maths.NormClamp(timeIntoRoute, 0f, timeForRoute);
		}

		public string Validate()
		{
			// Returns a message for the first failed check, or null when the item is usable.
			if (journeyWithTiming.journey == null)
				return "RouteHistoryItem's route is null, is this an old save?";

			if (journeyWithTiming.departureTime > journeyWithTiming.arrivalTime)
				return "RouteHistoryItem's arrival time is before its departure time?";
			
			return null;
		}

		public ReadOnlyCollection<ICityInfo> citiesOnRoute
		{
			get { return journey.citiesOnJourney; }
		}

		public object parseData
		{
			get
			{
				IDictionary<string, object> data = new Dictionary<string, object>();

				data["routeWithTiming"] = _journeyWithTiming.parseData;
				// Times are written both as whole minutes and as nanoseconds, so a reader can use
				// the precise value when present and fall back to minutes otherwise.
				data["_startTime"] = startTime.minutes;
				data["_endTime"] = endTime.minutes;
				data["_startTimeNanoseconds"] = startTime.nanoseconds;
				data["_endTimeNanoseconds"] = endTime.nanoseconds;
				data["_initialProgress"] = _initialProgress;
				data["_partialProgress"] = _partialProgress;
				data["transportType"] = transportType;
				
				return data;
			}
		}

		public static RouteHistoryItem CreateFromParseData(object parseData)
		{
			RouteHistoryItem retHistoryItem = new RouteHistoryItem();

			IDictionary<string, object> pd = (IDictionary<string, object>)parseData;
			
			Time startTime;
			// Nanosecond keys take priority. Data saved with only minute values still loads, but
			// at minute precision.
			if (pd.ContainsKey("_startTimeNanoseconds"))
				startTime = Time.ForNanoseconds(Convert.ChangeType<Int64>(pd["_startTimeNanoseconds"]));
			else
				startTime = Time.ForMinutes(Convert.ChangeType<int>(pd["_startTime"]));

			Time endTime;
			if (pd.ContainsKey("_endTimeNanoseconds"))
				endTime = Time.ForNanoseconds(Convert.ChangeType<Int64>(pd["_endTimeNanoseconds"]));
			else
				endTime = Time.ForMinutes(Convert.ChangeType<int>(pd["_endTime"]));

			JourneyWithTimeScale journeyWithTiming = JourneyWithTimeScale.CreateFromParseData(pd["routeWithTiming"], startTime, endTime);
			if (journeyWithTiming != null)
			{
				retHistoryItem._journeyWithTiming = journeyWithTiming;
				object oProgress;
				// Older data without _initialProgress leaves it at 0. The _partialProgress and
				// transportType keys are required.
				if (pd.TryGetValue("_initialProgress", out oProgress))
					retHistoryItem._initialProgress = Convert.ChangeType<double>(oProgress);

				retHistoryItem._partialProgress = Convert.ChangeType<double>(pd["_partialProgress"]);
				retHistoryItem._transportType = Convert.ChangeType<string>(pd["transportType"]);

				return retHistoryItem;
			}
			else
			{
				// Returns null when the timed journey can't be rebuilt.
				// RouteHistory.CreateFromParseData then drops the whole history.
				return null;
			}
		}
	}
}
