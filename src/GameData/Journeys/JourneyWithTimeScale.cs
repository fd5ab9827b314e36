using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using GameResources.MapData;
using Newtonsoft.Json;
using UnityEngine;
using Maths = Utils.Maths;
using Convert = Utils.Convert;
using Time = Utils.Time;

namespace GameData.Journeys
{
	
	[JsonObject(MemberSerialization.OptIn)] // this makes it so that serialization is behaviour is opt in opt out.
	public class JourneyWithTimeScale
	{
		private IJourneyInfo _journey;

		//###################
		//# Constructors
		//###################

		public JourneyWithTimeScale () {}
		
		// A journey where we guess that the speed over the entire journey is the same, as we don't know any better.
		// In the case of a journey with multiple surface routes, then we assume that speed is independent of the surface route.
		public JourneyWithTimeScale (IJourneyInfo journey, Time departureTime, Time arrivalTime)
		{
			_journey = journey;
			
			// Record 0 must be the departure and the last record the arrival; departureTime and
			// arrivalTime read the first and last list entries.
			_progressRecords.Add(new ProgressRecord(0, departureTime));

			// If the journey has multiple surface routes, assume constant speed anyway
			if (journey.interCityRoutes.Count > 1)
			{
				ReadOnlyCollection<IViaCityInfo> viaCities = journey.viaCities;
				int departureDay = (int)departureTime.days;
				// NOTE First assumption!
				float progress = 0;
				float totalSurfaceDistance = journey.surfaceDistance;
				// Stops one short of the last inter-city route; the final leg ends at the arrival
				// record added after the loop.
				for (int i = 0; i < journey.interCityRoutes.Count - 1; i++)
				{
					InterCityRoute interCityRoute = journey.interCityRoutes[i];
					IViaCityInfo viaCity = viaCities[i];
					progress += interCityRoute.surfaceDistance;
					float surfaceProgress = progress / totalSurfaceDistance;
					
					// Just because it's a via city doesn't mean we know when we'll arrive!
					// we might know what day, but not at what time.
					if (viaCity.onDay > 0 && viaCity.hourOfDay >= 0)
					{
						int numDaysSinceDeparture = viaCity.onDay - 1;
						Time viaHourOfDayTime = Time.ForHours(viaCity.hourOfDay);
						// Example: departing on day 10, a via city on day 2 at hour 6 is timed at
						// day 11 plus 6 hours.
						Time viaTime = Time.ForDays(departureDay + numDaysSinceDeparture) + viaHourOfDayTime;
						
						_progressRecords.Add(new ProgressRecord(surfaceProgress, viaTime));
					}
				}
			}
			
			// NOTE First assumption is that the user travels at a constant speed between progress records.
			_progressRecords.Add(new ProgressRecord(1, arrivalTime));	
		}

		// This actually creates a new IJourneyInfo using teh old journey and the divert city
		// and whatever else is needed to create a diverted journeyInfo off an original one.
		// Then we copy over as many progress records as we can up until we get to the
		// distanceSoFar - then use that and the remaining distance to the diverted city to
		// guess as to how things might look from that point.
		public JourneyWithTimeScale(JourneyWithTimeScale originalJourney, ICityInfo newDestinationCity, float distanceSoFar, IJourneyInfo divertRoute)
		{
			// A zero original surface distance makes alreadyTraveledProgress infinite or NaN.
			float originalSurfaceDistance = originalJourney.journey.surfaceDistance;
			float alreadyTraveledProgress = distanceSoFar / originalSurfaceDistance;
			
			_journey = CustomJourneyInfo.CreateDivertedJourney(originalJourney.journey, newDestinationCity, distanceSoFar, divertRoute);
			
			float diversionSurfaceDistance = _journey.surfaceDistance;
			
			// Rescales old progress into the diverted journey's progress. Example: original 100
			// long, diverted 125 long, so a record at 0.8 (80 units travelled) becomes 0.64 of the
			// new route.
			float distanceRemainingRatio = originalSurfaceDistance / diversionSurfaceDistance;
			
			// Copy all the already travelled progress records over...
			_progressRecords = new List<ProgressRecord>(originalJourney._progressRecords);
			
			// Then remove all the timings after the distance travelled point...
			int lastIndex = _progressRecords.Count;
			// Walks backwards so RemoveAt does not shift the indices still to be visited; any
			// record past the diversion point is dropped, and a record exactly at it is kept.
			for (int i = lastIndex - 1; i >= 0; i--)
			{
				if (_progressRecords[i].progress > alreadyTraveledProgress)
				{
					_progressRecords.RemoveAt(i);
				}
			}
			
			// then insert a progress record at distance travelled point...
			Time timeAtDistanceTravelled = originalJourney.TimeAtProgress(alreadyTraveledProgress);
			// AddTiming removes a surviving record at the same progress or time before inserting,
			// so the diversion point is not duplicated.
			AddTiming(alreadyTraveledProgress, timeAtDistanceTravelled);
			
			// we have to convert the 'normalised' distance progress of this new route into the remainder part of the original route.
			// ie. if the original divert city was reached at progress 0.9, and the new destination is progress 1.1 (from the diverted journeys's perspective)
			// then we need to turn it into 0.9-> 1.0 (from the original journeys perspective.)
			for (int i = 0; i < _progressRecords.Count; i++)
			{
				ProgressRecord progressRecord = _progressRecords[i];
				progressRecord.progress = progressRecord.progress  * distanceRemainingRatio;
				// Clamp01 keeps rescaled progress within 0..1 when the diverted route is shorter
				// than the original, where the ratio is above 1.
				progressRecord.progress = progressRecord.progress.Clamp01();
				_progressRecords[i] = progressRecord;
			}
			
			// We now have a completed Journey with timeline for the original Journey up until the 'diversion' city, and 
			// then a rough guess at how long the diverted route will take to the new destination city.
			// It is based firstly on the assumption that virtually no extra time will be taken (obviously, may have extra time)
			// and the severity of this assumption will obviously be based on how far along the original route the player diverted.
			
			// Lastly, we need to determine how long the diversion might take - but we can assume a constant speed from the
			// point of deviation off the main route to where the player should arrive...
			float associatedSpeedOnOriginalRoute = originalJourney.ProgressSpeedAtProgress(alreadyTraveledProgress);
			
			// Add time for travelling from diversion point to destination city. Since travel speed isn't taken from journey once route is divertedFrom,
			// just add 1000 days extra to the time of the diversion event... because it's nearly never going to matter...
			ProgressRecord presentProgressRecord = _progressRecords[_progressRecords.Count-1];
			// If the diversion point already maps to progress 1, no end record is added and
			// arrival stays at the diversion time.
			double remainingDistanceProgress = 1.0 - presentProgressRecord.progress;
			if (remainingDistanceProgress > 0)
			{
				Time timeToTravelRemainder = Time.ForDays(1000);
				
				// The speed from ProgressSpeedAtProgress is distance per second, so the remaining
				// progress is turned into distance first; the 1000 day cap bounds
				// the result when that speed is near zero.
				if (associatedSpeedOnOriginalRoute > 0.0000000001f)
				{
					double timeToTraverseRemainingSegmentSeconds = remainingDistanceProgress * diversionSurfaceDistance / associatedSpeedOnOriginalRoute;
					// time to traverse remainingroute could outweigh the 1000 days, so use whichever is smallest...
					timeToTravelRemainder = Time.Min(timeToTravelRemainder, Time.ForSeconds(timeToTraverseRemainingSegmentSeconds));
				}

				// AddTiming replaces any record already at progress 1.0, so the timeline keeps a
				// single end record.
				AddTiming(1.0, presentProgressRecord.time + timeToTravelRemainder);
			}
		}
		
		//NOTE: This is a copy constructor, not a deep copy constructor -> IJourneyInfos are NOT deep copied.
		//due to the internal representation of IJourneyInfos we actually do have no choice anyway and
		//their types could well vary depending on how they were constructed...
		public JourneyWithTimeScale(JourneyWithTimeScale copyJourneyWithTiming)
		{
			_journey = copyJourneyWithTiming.journey;
			_progressRecords = copyJourneyWithTiming._progressRecords.CopyShallow();
		}
		

		//Creates Journey from timings of various RouteSections.
		private JourneyWithTimeScale(IJourneyInfo journey, Time departureTime, Time arrivalTime,
			IEnumerable<float> timeProgressPerDistanceScalars)
		{
			_journey = journey;

			// This is the first time so don't need to do a 'first' bool.
			_progressRecords.Add(new ProgressRecord(0, departureTime));
			
			float totalSurfaceDistance = journey.surfaceDistance;
			float inverseTotalSurfaceDistance = 1f / totalSurfaceDistance;

			IEnumerator<float>  remainingTimeProgressPerDistanceScalarsEnumerator = timeProgressPerDistanceScalars.GetEnumerator();
			

			float surfaceDistanceProgress = 0;
			float timeProgress = 0;
			foreach (RouteSectionData routeSection in journey.routeSectionDatas)
			{
				// MoveNext's result is not checked; if there are fewer scalars than route
				// sections, Current is read past the end of the sequence.
				remainingTimeProgressPerDistanceScalarsEnumerator.MoveNext();
				float remainingTimeProgressPerDistanceScalar = remainingTimeProgressPerDistanceScalarsEnumerator.Current;
				// Scalars are stored normalised by total distance (see
				// GenerateTimedRouteSectionData), so multiplying by the inverse turns them back
				// into time progress per unit of distance.
				float timeProgressRatePerSurfaceDistance = remainingTimeProgressPerDistanceScalar * inverseTotalSurfaceDistance;

				float sectionSurfaceDistace = routeSection.surfaceDistance;
				float nextSurfaceDistanceProgress = Mathf.Clamp(surfaceDistanceProgress + sectionSurfaceDistace, 0, totalSurfaceDistance);
				float progress = Mathf.Clamp01(nextSurfaceDistanceProgress / totalSurfaceDistance);

				float sectionTimeProgressDelta = timeProgressRatePerSurfaceDistance * sectionSurfaceDistace;

				float nextTimeProgress = timeProgress + sectionTimeProgressDelta;

				// Time progress runs 0..1 between departure and arrival. Example: scalar 1 on a
				// section that is 30% of the distance gives a record at 30% of the trip time.
				Time sectionEndTime = Time.Lerp(departureTime, arrivalTime, nextTimeProgress);
				
				_progressRecords.Add(new ProgressRecord(progress, sectionEndTime));
				

				// Now for our loop! Story begins here...
				surfaceDistanceProgress = nextSurfaceDistanceProgress;
				timeProgress = nextTimeProgress;
			}

			// NOTE First assumption is that the user travels at a constant speed between progress records.
			_progressRecords.Add(new ProgressRecord(1, arrivalTime));
		}
		
		// Lower Level Constructor - builds the journey from already loaded progress records.
		private JourneyWithTimeScale(IJourneyInfo journeyInfo, IList<ProgressRecord> progressRecords)
		{
			_journey = journeyInfo;

			// This is how we store the last lot of data, have to skip any progress records which could come before these.
			double lastProgressLoaded = 0;

			Time lastTimeLoaded = Time.minValue;

			// Add to the current progress records all the progress records we can take!
			foreach (ProgressRecord progressRecord in progressRecords)
			{
				// Loaded records must keep progress and time non-decreasing and progress no more
				// than 1; out-of-order ones are skipped.
				if (progressRecord.progress >= lastProgressLoaded && progressRecord.progress <= 1.0
				                                                  && progressRecord.time >= lastTimeLoaded)
				{
					_progressRecords.Add(progressRecord);
					// lastTimeLoaded is never advanced here, so only the progress order is
					// enforced across records.
					lastProgressLoaded = progressRecord.progress;
				}
			}

		}
		
		//###################
		//# Simple
		//###################

		private struct ProgressRecord
		{
			public double progress; // our progress along the route, ie. 0(start) -> 1.0(end)
			public Time time; // reached destination at this time

			public ProgressRecord(double progress, Time time)
			{
				this.progress = progress;
				this.time = time;
			}
		}
		
		//serializable, the name as a string.
		[JsonProperty]
		private string _journeyName
		{
			get { return _journey.name; }
			set
			{
				// Load from journeysData which contains journeys from save file XML.
				_journey = mapData.journeys.GetOrDefault(value);
				if (_journey == null && customJourneyInfos != null)
				{
					// customJourneyInfos is null when journeyData is unavailable, and then the
					// journey stays null.
					_journey = customJourneyInfos.GetJourneyWithName(value);
				}
			}
		}
		[JsonProperty]
		private List<ProgressRecord> _progressRecords = new List<ProgressRecord>();
		
		//###################
		//# GetSet
		//###################
		
		public IJourneyInfo journey
		{
			get
			{
				return _journey;
			}
		}
		
		private static IMapData mapData
		{
			get
			{
				return GameResources.Static.mapData;
			}
		}

		// Journey Data, includes custom Journeys.
		private static IJourneyData journeyData
		{
			get { return Static.journeyData; }
		}
		
		private static ICustomJourneyInfos customJourneyInfos
		{
			get { return journeyData != null ? journeyData.customJourneys : null; }
		}

		public bool routeIsCustomised
		{
			get { return journey.isCustom; }
		}

		public float averageSpeed
		{
			// Distance per second over the whole trip; this is zero or infinite when departure
			// equals arrival.
			get { return journey.surfaceDistance / (arrivalTime - departureTime).secondsFloat; }
		}
		
		public float ProgressSpeedAtProgress(float progress)
		{
			// NOTE Second assumption is in the derivative function here! ...
			
			ProgressRecord lowerProgressRecord;
			ProgressRecord higherProgressRecord;
			FindProgressRecordsForProgress((double) progress, out lowerProgressRecord, out higherProgressRecord);

			// Records that share a time give a zero divisor, so the result is infinite or NaN.
			var distance = journey.surfaceDistance * (float) (higherProgressRecord.progress - lowerProgressRecord.progress);
			Time time = (higherProgressRecord.time - lowerProgressRecord.time);
			return distance / (float) time.secondsFloat;
		}
		
		//The derivative
		public float ProgressSpeedAtTime(Time time)
		{
			// journey progress v. time (it's a line graph after all!)
			ProgressRecord lowerProgressRecord;
			ProgressRecord higherProgressRecord;
			FindProgressRecordsForTime(time, out lowerProgressRecord, out higherProgressRecord);

			float distance = journey.surfaceDistance * (float) (higherProgressRecord.progress - lowerProgressRecord.progress);
			
			Time timeBetween = (higherProgressRecord.time - lowerProgressRecord.time);
			return distance / (float) timeBetween.secondsFloat;
		}
		
		public Time departureTime
		{
			get 
			{ 
				return _progressRecords[0].time; 
			}
		}
		
		public Time arrivalTime
		{
			get 
			{ return _progressRecords[_progressRecords.Count - 1].time; }
		}


		//###################
		//# Methods
		//###################
		
		public JourneyWithTimeScale CreateDivertedJourneyTo(ICityInfo newDestinationCity, float distanceSoFar, IJourneyInfo divertRoute)
		{
			return new JourneyWithTimeScale(this, newDestinationCity, distanceSoFar, divertRoute);
		}

		/* Add a progress record in its properly sorted location.
		 This can be determined by checking against the arrival time or distance from the start of the journey.
		 */
		/// <summary>
		/// Adds a progress record to our timeline.  Will remove other progress records with the same date or distance as this record (whichever is greatest)
		/// as they would no longer be consistant with the timeline.  The progress must always be between 0 and 1.
		/// </summary>
		/// <param name="progress">Progress.</param>
		/// <param name="time">Time.</param>
		public void AddTiming(double progress, Time time)
		{
			int index = 0;
			// make sure no duplication...
			for (index = 0; index < _progressRecords.Count; index++)
			{
				ProgressRecord pr = _progressRecords[index];
				// Figure out if there is already an exsisting record,
				if (time == pr.time || progress == pr.progress)
				{
					// we remove the old record as one of the following is now untrue:
					// a) it will be before it in time or distance
					// b) it will be after it in time or distance
					// c) it will be at the same time as well as the same distance
					// .. anyway, we just remove it. Wahaha City!
					_progressRecords.RemoveAt(index);
					break;
				}
				
				// if the earlier records do not overlap with the new time or distance, break.
				if (pr.time > time || pr.progress > progress)
				{
					break;
				}
			}
			// If no record is later, index equals Count and the record is appended at the end.
			_progressRecords.Insert(index, new ProgressRecord(progress, time));
		}

		//### TIME / PROGRESS
		public Vector2 CoordinatesAtProgress(double progress)
		{
			float distance = (float)progress * journey.surfaceDistance;
			return journey.GetCoordinatesAtDistance(distance);
		}
		
		public double ProgressAtTime(Time time)
		{
			// Clamp date to be within range of the departure and arrival dates.
			time = Time.Clamp(time, this.departureTime, this.arrivalTime);
			
			ProgressRecord lowerProgressRecord;
			ProgressRecord higherProgressRecord;
			FindProgressRecordsForTime(time, out lowerProgressRecord, out higherProgressRecord);

			double timeSpan = (higherProgressRecord.time - lowerProgressRecord.time).secondsDouble;
			double timeProgress = (time - lowerProgressRecord.time).secondsDouble;

			// Maps elapsed time within the bracketing segment linearly onto its progress range.
			// Example: segment 0.2..0.6 over 10 hours, 5 hours in, gives 0.4.
			return Maths.ConvertBetweenRanges(timeProgress, 0, timeSpan, lowerProgressRecord.progress,
				higherProgressRecord.progress);
		}
		
		public Vector2 CoordinatesAtTime(Time time)
		{
			
			double progress = ProgressAtTime(time);
			
			// Get coords at that progress of the journey
			return CoordinatesAtProgress(progress);
		}

		public Time TimeAtProgress(double progress)
		{
			
			ProgressRecord lowerProgressRecord;
			ProgressRecord higherProgressRecord;
			FindProgressRecordsForProgress(progress, out lowerProgressRecord, out higherProgressRecord);
			
			// Due to finding progress records, we know this is going to be between 0 and 1...
			double progressWithinProgressRecords = Maths.ConvertBetweenRanges(progress, lowerProgressRecord.progress, higherProgressRecord.progress, 0, 1);
			return Time.Lerp(lowerProgressRecord.time, higherProgressRecord.time, progressWithinProgressRecords);
		}

		//### DISTANCE / PROGRESS
		public float ProgressAtDistance(float distance)
		{
			float totalDistance = journey.surfaceDistance;
			// A zero-length journey counts as finished, progress 1.
			return totalDistance > 0 ? distance / totalDistance : 1;
		}
		
		public float DistanceAtProgress(double progress)
		{
			float totalDistance = journey.surfaceDistance;
			return totalDistance * (float) progress;
		}

		//### DISTANCE / TIME PROGRESS
		public float TimeProgressAtDistance(float distance)
		{
			float distanceProgress = ProgressAtDistance(distance);
			Time time = TimeAtProgress(distanceProgress);
			
			Time departureTime = this.departureTime;
			
			// Return time progress ratio between the start and end points.
			Time departureToDistanceTime = time - departureTime;
			Time fullTime = arrivalTime - departureTime;
			
			// Clamp01 hides out-of-range results; a zero-length trip gives NaN, which Clamp01 does
			// not correct.
			return Mathf.Clamp01(departureToDistanceTime.secondsFloat / fullTime.secondsFloat);
		}
		
		public float DistanceAtTimeProgress(float timeProgress)
		{
			// Taking a guess here and converting progress first back into distance.
			Time departureTime = this.departureTime;
			Time fullTime = arrivalTime - departureTime;
			Time partialTime = fullTime * timeProgress;
			Time time = departureTime + partialTime;
			
			// Convert to Progress
			double progress = ProgressAtTime(time);
			
			// Convert to Distance
			return DistanceAtProgress(progress);
		}

		public float ProgressRequiredToHit(ICityInfo city)
		{
			float dist = journey.DistanceRequiredToHit(city);

			// float.MaxValue marks a city the journey does not reach and is passed through
			// unchanged.
			return (dist != float.MaxValue) ? (journey.DistanceRequiredToHit(city) / journey.surfaceDistance) : float.MaxValue;
		}

		//### HEADING DIRECTION
		
		public float HeadingDirectionAtProgress(double progress)
		{
			float distance = (float) progress * journey.surfaceDistance;
			
			return journey.HeadingDirectionAtDistance(distance);
		}

		//#######################################
		//# ParseData - Saving and Loading
		//#######################################
		
		public object parseData
		{
			// the object Data is just a Dictionary...
			get
			{
				IDictionary<string, object> dictionary = new Dictionary<string, object>();

				dictionary["journeyName"] = journey.name;
				// Stored as 1/0 because the loader reads an int and compares it with 1.
				dictionary["routeIsCustomised"] = (routeIsCustomised ? 1 : 0);
				dictionary["progressRecords"] = GenerateProgressRecordData();
				dictionary["timedRouteSections"] = GenerateTimedRouteSectionData();
				
				return dictionary;
			}			
		}
		
		public static JourneyWithTimeScale CreateFromParseData(object parseData, Time startTime, Time endTime)
		{
			IDictionary<string, object> journeyParseData = (IDictionary<string, object>) parseData;
				
			if (mapData == null)
			{
				return null;
			}

			//returns true / false.
			bool routeIsCustomised = (Convert.ChangeType<int>(journeyParseData["routeIsCustomised"]) == 1);
			
			if (routeIsCustomised)
			{
				IList<object> customTimedRouteSectionList = (IList<object>) journeyParseData["timedRouteSections"];
				// Custom routes are saved as exactly one timed section holding every point, so
				// only element 0 is read.
				IDictionary<string, object> timedRouteSectionData = (IDictionary<string, object>)customTimedRouteSectionList[0];
				IDictionary<string, object> routeSectionSaveData = (IDictionary<string, object>)timedRouteSectionData["routeSectionForSave"];
				
				string viaCityName = routeSectionSaveData.GetOrDefault("endWaypointName") as string;

				string pointArrayString = (string)routeSectionSaveData["pointArrayString"];
				
				// Save string is saved in format "{x,y}#{x2,y2}#{x3 .... 
				// declare char delimitors
				string[] pointArrayStrings = pointArrayString.Split('#');
				
				// grab coordinates from them, and convert into a list.
				IList<Vector2> points = pointArrayStrings.Select(_ => _.Vector2FromiOSString()).ToList();

				// now need to try and convert cities from points...
				// assume first are cities and only first and last are so...
				ICityInfo departureCity = mapData.FindCityAtLocation(points.First());
				ICityInfo destinationCity = null;
				// just in case starts/ends are cities rather than airship stops
				if (viaCityName != null)
				{
					destinationCity = mapData.cities[viaCityName]; //could also be airshipStop
				}
				else
				{
					destinationCity = mapData.FindCityAtLocation(points.Last()); //could also be airshipStop		
				}

				IJourneyInfo fullyCustomJourneyInfo =
					FullyCustomJourneyInfo.CreateFullyCustomJourney(departureCity, destinationCity, points);

				// Custom routes reload with constant speed from startTime to endTime; saved
				// progress records are ignored for them.
				return new JourneyWithTimeScale(fullyCustomJourneyInfo, startTime, endTime);
			}
			

			
			IJourneyInfo journeyInfo = null;
			string journeyName = journeyParseData.GetOrDefault("journeyName") as string;
			if (journeyName != null)
			{ // try find that journey in cachedJourneyInfo's
				// we assume it is cached...
				journeyInfo = mapData.journeys.GetOrDefault(journeyName);
			}

			// We are trying to find a journey that will be using either:
			// A) no surface routes
			// B) user changed surface routes.
			
			// Did more data files with filled out routes save this way, make sure we find the route
			IList<Utils.Pair<string, float>> sectionProgressPerDistanceScalarList = new List<Utils.Pair<string, float>>();
			//Load Timing Data
			IList<object> timedRouteSectionList = (IList<object>) journeyParseData["timedRouteSections"];
			foreach (object timedRouteSection in timedRouteSectionList)
			{
				IDictionary<string, object> timedRouteSectionDictionary = (IDictionary<string,object>) timedRouteSection;
				
				float progressPerDistanceScalar = Convert.ChangeType<float>(timedRouteSectionDictionary["progressPerDistanceScalar"]);
				
				IDictionary<string, object> routeSectionForSaveDictionary = (IDictionary<string,object>) timedRouteSectionDictionary["routeSectionForSave"];
				string routeName = (string) routeSectionForSaveDictionary["name"];
				
				sectionProgressPerDistanceScalarList.Add(new Utils.Pair<string, float>(routeName, progressPerDistanceScalar));
			}
			
			//Load the time progress data for the whole route
			if (journeyInfo == null)
			{ // we couldn't find a journerInfo, we have to create one by matching routeSection's together per our progressPersDistanceScalars.
				// Get order of routeSections...
				IEnumerable<string> routeNames = sectionProgressPerDistanceScalarList.Select(info => info.first);
				journeyInfo = mapData.FindJourneyWhichFollowsRouteSections(routeNames);
			}
			
			// If no journey could be found by name or by matching the route sections together, the journey cannot be loaded.
			if (journeyInfo != null)
			{
				object rawProgressRecordData = journeyParseData.GetOrDefault("progressRecords");
				// Older saves lack progressRecords and fall back to rebuilding timings from the
				// per-section scalars.
				List<object> progressRecordData = rawProgressRecordData as List<object>;
				if (progressRecordData != null)
				{
					// Platform independant loading - Recreate these from the new 'progressRecord' data.
					List<ProgressRecord> platformLoadedProgressRecords = RecreateProgressRecordsFromParseData(progressRecordData);
					return new JourneyWithTimeScale(journeyInfo, platformLoadedProgressRecords);
				}

				IEnumerable<float> progressPerDistanceScalarList = sectionProgressPerDistanceScalarList.Select(info => info.second);
				
				return new JourneyWithTimeScale(journeyInfo, startTime, endTime, progressPerDistanceScalarList);
			}

			return null;
		}
		 
		private object GenerateProgressRecordData()
		{
			List<Dictionary<string, object>> dataList = new List<Dictionary<string, object>>();
			
			 foreach (ProgressRecord progressRecord in _progressRecords)
			 {
			 	Dictionary<string, object> progressRecordDict = new Dictionary<string, object>();
			 	progressRecordDict["progress"] = progressRecord.progress;
			 	// Time is saved as a nanosecond count so it round-trips through
			 	// Time.ForNanoseconds on load.
			 	progressRecordDict["time"] = progressRecord.time.nanoseconds;
			 	
			 	dataList.Add(progressRecordDict);
			 }
			
			 return dataList;
		}

		private static List<ProgressRecord> RecreateProgressRecordsFromParseData(List<object> parseData)
		{
			List <ProgressRecord> progressRecords = new List<ProgressRecord>();
			foreach (object entry in parseData)
			{
				Dictionary<string, object> progressRecordDict = entry as Dictionary<string, object>;
				
				// Progress is read back as a float, so a saved double loses precision on reload.
				float progress = Convert.ChangeType<float>(progressRecordDict["progress"]);
				long timeNanoseconds = Convert.ChangeType<long>(progressRecordDict["time"]);
				Time time = Time.ForNanoseconds(timeNanoseconds);
				
				ProgressRecord progressRecord = new ProgressRecord(progress, time);
				progressRecords.Add (progressRecord);
			}
			return progressRecords;

		}
		
		/* Generate array of route sections with FRACTIONAL timings...
		 * A custom route is saved as its list of points, otherwise each route section is saved
		 * by name together with its time progress per distance scalar.
		 */
		private object GenerateTimedRouteSectionData()
		{
			var timedRouteSectionData = new List<Dictionary<string, object>>();

			// if the routeIsCustomised is 1
			if (routeIsCustomised)
			{
					Dictionary<string, object> timedRouteSection = new Dictionary<string, object>();				

					IList<Vector2> pointslist = journey.journeyPoints;
					IEnumerable<string> pointStr = pointslist.Select(
						(point) => {
							// Uses the invariant culture, so the number format does not depend on
							// the device locale.
							return "{" + point.x.ToString(CultureInfo.InvariantCulture) + "," + point.y.ToString(CultureInfo.InvariantCulture) + "}";
						}
					);

					// hack to create iOS friendly string from a c# Linq object... we know this data is only made in Unity.
					string str = string.Join("#", pointStr.ToArray());
					
					Dictionary<string, object> dic = timedRouteSection;
					dic["routeSectionForSave"] = new Dictionary<string, string>
					{
						{"endWaypointName", journey.destinationCity.name},
						{"pointArrayString", str} 
					};
					timedRouteSectionData.Add(timedRouteSection);
			}
			//  DODGY ASSUMPTION A!!! We assume that if we haven't divertedFrom to anywhere, we are going along our default path, which means that the
			// the default surface and skyhigh path produce the exact same journey as before
			// we are travelling on!!! This is required to maintain backwards compatibility with older data files...
			else
			{
				// The surface distance of the journey, so we can normalise distances into [0,1] progress
				float totalDistance = journey.surfaceDistance;
				
				// To convert the times we use the overall inverse distance between to scale
				float inverseTotalDistance = 1f / totalDistance;
				
				// We need to track the previous distance and time progress, so we know where we were on the previous route...
				float previousDistance = 0;
				float previousTimeProgress = 0;
				
				foreach (InterCityRoute interCityRoute in journey.interCityRoutes)
				{
					// NOTE: Not all Routes have route sections
					if (interCityRoute.routeSectionDatas.Count > 0)
					{
						
						foreach(RouteSectionData routeSection in interCityRoute.routeSectionDatas)
						{
							Dictionary<string, object> timedRouteSection = new Dictionary<string, object>();
		
							// The scalar is derived from the timings already stored for this journey.
							float routeSectionSurfaceDistance = routeSection.surfaceDistance;
							float nextDistance = Mathf.Min(previousDistance + routeSectionSurfaceDistance, totalDistance);
							float nextTimeProgress = TimeProgressAtDistance(nextDistance);
							// Progress values are derived from this journey's own timeline, so
							// reloading reproduces the same section timings only if the default
							// routes still give the same sections.
							float timeProgressDistanceDelta = (nextTimeProgress - previousTimeProgress);

							// first we mutate our data
							float distanceRatio = timeProgressDistanceDelta / routeSectionSurfaceDistance;
							// Dividing by the inverse multiplies by total distance. Example: a
							// section of 20 out of 100 taking 0.3 of the trip time gives
							// (0.3/20)*100 = 1.5.
							float normalisedDistanceRatio = distanceRatio / inverseTotalDistance;

							timedRouteSection["progressPerDistanceScalar"] = normalisedDistanceRatio;
							
							
							timedRouteSection["routeSectionForSave"] = new Dictionary<string, string>
								{{"name", routeSection.routeSectionName}};
							
							timedRouteSectionData.Add(timedRouteSection);
							
							// Now for our loop! Story begins here...
							previousDistance = nextDistance;
							previousTimeProgress = nextTimeProgress;
						}
					}
					else
					{
						// Routes with no sections still advance distance and time so later
						// sections begin at the right point.
						previousDistance += interCityRoute.surfaceDistance;
						previousTimeProgress = TimeProgressAtDistance(previousDistance);
					}
				}
			}

			return timedRouteSectionData;
		}
		
		
		/* returns the last record and the current record.
		 */
		private void FindProgressRecordsForProgress(double progress, out ProgressRecord lowerRecord, out ProgressRecord higherRecord)
		{
			higherRecord = new ProgressRecord();
			lowerRecord = new ProgressRecord();
			// Iterate through Progress Records
			for (int i = 1; i < _progressRecords.Count; i++) // Note that we start at the second item
			{
				// If progress is less than progress record specified, we need to do interpolations between this record and the last record.
				higherRecord = _progressRecords[i];
				// Picks the first record at or past the target; a target beyond the end uses the
				// last segment. With fewer than two records both outputs stay default.
				if (higherRecord.progress >= progress || i == _progressRecords.Count - 1)
				{
					lowerRecord = _progressRecords[i - 1];
					break;
				}
			}
		}
		
		private void FindProgressRecordsForTime(Time time, out ProgressRecord lowerRecord, out ProgressRecord higherRecord)
		{
			higherRecord = new ProgressRecord();
			lowerRecord = new ProgressRecord();
			// Iterate through Progress Records - start at second item.
			for (int i = 1; i < _progressRecords.Count; i++)
			{
				// If time is less than progress record specified, we need to do interpolations between this record and the last record.
				higherRecord = _progressRecords[i];
				// Same search as FindProgressRecordsForProgress, by time; ProgressAtTime clamps
				// first so the target falls inside the records.
				if (higherRecord.time >= time || i == _progressRecords.Count - 1)
				{
					lowerRecord = _progressRecords[i - 1];
					break;
				}
			}
		}
	}
}
