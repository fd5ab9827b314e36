using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GameResources.Conversation;
using GameResources.MapData;
using GameViews;
using GameViews.Globe;
using Newtonsoft.Json;
using UnityEngine;

using Constants = GameData.Constants;
using JourneyWithTimeScale = GameData.Journeys.JourneyWithTimeScale;
using ICustomJourneyInfosMutable = GameData.Journeys.ICustomJourneyInfosMutable;
using ICustomJourneyManagerMutable = GameData.Journeys.ICustomJourneyManagerMutable;
using IJourneyData = GameData.Journeys.IJourneyData;

namespace Game
{
	/// <summary>
	/// An instance of a journey that has been requested by the player. This journey contains other contextual game information such as whether or
	/// not the story of the journey has started or completed, what the player's mood was when starting the journey, etc.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class ActiveJourney : IActiveJourneyMutable
	{	
		/// <summary>
		/// One story section is due per travel day. The constructor seeds this from
		/// journey.info.numberOfDays, and the journey-change methods rewrite it as sections told
		/// plus the days still to go.
		/// </summary>
		[JsonProperty]
		public int numberOfStorySections { get; set; }

		[JsonProperty]
		private bool _performedPassDayActivity;

		#region Property Serialization
		/// <summary>
		/// Order = 1 writes this ahead of _journeyWithTiming, so on load the custom journey is
		/// registered before the timing data is read. The setter only registers a journey whose
		/// name the manager does not already know, so loading twice does not add it twice.
		/// </summary>
		[JsonProperty(Order = 1)]
		private IJourneyInfo customJourney
		{
			get { return (journey != null && journey.isCustom) ? journey : null; }
			
			set {
				if (value != null) {
					var journeyName = value.name;
					if (customJourneyManager.GetJourneyWithName (journeyName) == null) {
						customJourneyInfos.AddCustomJourney (value);
						customJourneyManager.AddCustomJourney (value);
					}
				}
			}
		}
		[JsonProperty(Order = 2)]
		private JourneyWithTimeScale _journeyWithTiming; //Use JourneyTimingCurve of this

		[JsonProperty]
		private string _transportTitle;

		[JsonProperty]
		private bool _seenDepartureContent;
		
		[JsonProperty]
		private bool _haveTalkedToFogg;

		/// <summary>
		/// This has no setter, so the saved value is never read back and always comes from
		/// journeyWithTiming.
		/// </summary>
		[JsonProperty]
		private bool routeIsCustomised
		{
			get { return journeyWithTiming.routeIsCustomised; }
		}
		#endregion

		[JsonProperty]
		private int _journeyStorySectionsTold;

		[JsonProperty]
		private double _overallProgress;

		/// <summary>
		/// This is not saved. It is rebuilt from the journey in the constructor and again in
		/// OnDeserializedMethod.
		/// </summary>
		private IDictionary<string, ICastMember> _charactersOnJourney;
		
		public ActiveJourney() {
			
		}
		
		public ActiveJourney(IJourneyInfo journey, Utils.Time startTime, Utils.Time endTime)
		{
			_performedPassDayActivity = false;
			_journeyWithTiming = new JourneyWithTimeScale(journey, startTime, endTime);
			_transportTitle = journey.displayName;
			// This must follow the assignment of _journeyWithTiming, because
			// CalculateCharactersOnJourney reads journey from it.
			_charactersOnJourney = CalculateCharactersOnJourney();
			numberOfStorySections = journey.info.numberOfDays;
		}

		public ICityInfo destinationCity { get { return journey.destinationCity; } }

		public IJourneyInfo journey { get { return _journeyWithTiming != null ? _journeyWithTiming.journey : null; } }

		public int startDayNumber { get { return (int)startTime.days; } }

		public Utils.Time startTime
		{
			get { return _journeyWithTiming.departureTime; }
		}
		public Utils.Time startTimeOfDay
		{
			get { return startTime.hoursPart; }
		}

		public int arrivalDayNumber
		{
			get
			{
				return (int)arrivalTime.days;
			}
		}
			
		public Utils.Time arrivalTime
		{
			get { return _journeyWithTiming.arrivalTime; }
			// Setting this adds a timing point at full progress (1.0), which is what defines the
			// arrival time.
			set { _journeyWithTiming.AddTiming(1.0, value); }
		}

		public Utils.Time arrivalTimeOfDay
		{
			get { return arrivalTime.hoursPart; }
		}

		public string transportTitle
		{
			get
			{
				// This falls back to the journey's display name when no title was stored or it was
				// set to null.
				if (_transportTitle != null)
				{
					return _transportTitle;
				}
				return journey.displayName;
			}
			set { _transportTitle = value; }
		}
		
		public bool seenDepartureContent
		{
			get { return _seenDepartureContent; }
			set { _seenDepartureContent = value; }
		}

		public int journeyStorySectionsTold
		{
			get { return _journeyStorySectionsTold; }
			set { _journeyStorySectionsTold = value; }
		}

		/// <summary>
		/// For example, with start day 10 and 3 sections told, this gives day 12. With none told it
		/// gives the day before departure.
		/// </summary>
		public int dayOfContentLastSeen { get { return journeyStorySectionsTold + startDayNumber - 1; } }
		public double overallProgress
		{
			get { return _overallProgress; }
			set { _overallProgress = value; }
		}
		public bool departureContentPending
		{
			get { return journey.departKnot != null && !seenDepartureContent; }
		}
		public bool firstContentShown
		{
			get { return seenDepartureContent || journeyStorySectionsTold > 0; }
		}
		public bool lastContentShown
		{
			// This is also true when numberOfStorySections is zero or negative.
			get { return numberOfStorySections <= journeyStorySectionsTold ; }
		}

		public Vector2 coordinates
		{
			get {
				Vector2 coordinates = Vector2.zero;
				coordinates = journeyWithTiming.CoordinatesAtProgress(overallProgress);
				return coordinates;
			}
		}

		public float distanceCovered
		{
			get { return journeyWithTiming.DistanceAtProgress(overallProgress); }
		}

		public float distance
		{
			get { return journey.surfaceDistance; }
		}

		public float headingDirection
		{
			get { return journeyWithTiming.HeadingDirectionAtProgress(overallProgress); }
		}
		
		/// <summary>
		/// The departure content comes one hour after leaving. Otherwise the next section is
		/// section (told + 1), due on start day + told. It returns Time.maxValue once every section
		/// is told.
		/// </summary>
		public Utils.Time timeOfNextStoryChunk
		{
			get
			{
				var startPointForNextStoryChunk = Utils.Time.zero;
				var journeyStartTime = startTime;
				var journeyArrivalTime = arrivalTime;
				var firstPossibleStoryChunk = journeyStartTime + Utils.Time.ForHours(1);
				if (departureContentPending)
				{
					startPointForNextStoryChunk = firstPossibleStoryChunk;
				}
				else
				{
					var dayOfNextStoryChunk = startDayNumber + journeyStorySectionsTold;
					var nextStorySection = journeyStorySectionsTold + 1;
					// Customised routes ignore the per-day content times and all use the default
					// story time.
					var journeyNextStoryTime = routeIsCustomised ? GameData.Constants.kJourneyDefaultStoryTime : journey.TimeOfContentOnDay(nextStorySection);
					var cityStoryTime = Utils.Time.zero;
					if (journeyNextStoryTime < Utils.Time.zero)
					{
						//if our nextContentTime is negative, find the city and use its time, else use 0
						var cityToHit = journey.CityToHitOnDay(nextStorySection);
						if (cityToHit != null)
						{
							var progressRequiredToHit = journeyWithTiming.ProgressRequiredToHit(cityToHit);
							// float.MaxValue means the route never reaches that city. In that case
							// cityStoryTime stays at Time.zero.
							if (progressRequiredToHit < float.MaxValue)
							{
								cityStoryTime = TimeToHitProgress(progressRequiredToHit);
							}
						}
					}
					else
					{
						cityStoryTime = Utils.Time.ForDays(dayOfNextStoryChunk) + journeyNextStoryTime;
					}
					
					if (numberOfStorySections <= journeyStorySectionsTold)
					{
						return Utils.Time.maxValue;
					} 
					// The last section falls at 04:00 on the arrival day or at the city time,
					// whichever is later. The result is then kept between 2 hours after departure
					// and 1 hour before arrival.
					if (journeyStorySectionsTold == numberOfStorySections - 1)
					{
						//Define bounds
						var lowerBoundTime = journeyStartTime + Utils.Time.ForHours(2);
						var upperBoundTime = journeyArrivalTime - Utils.Time.ForHours(1);
						var finalStorySectionTime = Utils.Time.ForDays(arrivalDayNumber) + Utils.Time.ForHours(4);
						var maxTime = Utils.Time.Max(cityStoryTime, finalStorySectionTime);
						startPointForNextStoryChunk = Utils.Time.Clamp(maxTime, lowerBoundTime, upperBoundTime);
					} 
					else if (journeyStorySectionsTold == 0)
					{
						// For example, after departing at 08:00, the first section comes no
						// earlier than 11:00, which is 3 hours after departure.
						startPointForNextStoryChunk = Utils.Time.Max(cityStoryTime, firstPossibleStoryChunk + Utils.Time.ForHours(2));
					}
					else
					{
						startPointForNextStoryChunk = cityStoryTime;
					}				
				}
				return startPointForNextStoryChunk;
			}
		}

		public bool performedPassDayActivity { get { return _performedPassDayActivity; } }

		public bool haveTalkedToFogg
		{
			get { return _haveTalkedToFogg; }
			set { _haveTalkedToFogg = value; }
		}

		public JourneyWithTimeScale journeyWithTiming
		{
			get { return _journeyWithTiming; }
		}

		/// <summary>
		/// Entries are keyed by name, so a later cast member with the same name replaces an earlier
		/// one.
		/// </summary>
		private IDictionary<string, ICastMember> CalculateCharactersOnJourney()
		{
			var allParticipants = GameResources.Static.conversationData.castMembers;
			var journeyToCheck = journey;
			var charactersOnJourney = new Dictionary<string, ICastMember>();
			foreach (var participant in allParticipants.Values) {
				// Check to see if the participant is on this journey
				if (participant.IsOnJourney(journeyToCheck)) {
					charactersOnJourney[participant.name] = participant;
				}
			}
			return charactersOnJourney;
		}

		public void ChangeArrivalTimeBy(Utils.Time timeDelta, Utils.Time currentTime)
		{
			long numDays = arrivalTime.days;
			//Makes sure that the final arrivalTime remains on the current day, so that the player cannot see this days Journey Travel Menu again
			var newArrivalTime = Utils.Time.Clamp(arrivalTimeOfDay + timeDelta,  Utils.Time.ForHours(1), Utils.Time.ForHours(23));
			var dayTime = Utils.Time.ForDays(numDays) + newArrivalTime;
			//The minimum arrival time can only be as early as the current time
			dayTime = Utils.Time.Max(dayTime, currentTime);
			// Pinning the current progress at currentTime before moving the arrival keeps the
			// curve passing through where the player is now. Nothing changes if the clamped time
			// equals the old arrival.
			if (arrivalTime != dayTime) {
				_journeyWithTiming.AddTiming (overallProgress, currentTime);
				arrivalTime = dayTime;
			}
		}

		public void ChangeJourneyTo(ICityInfo newDestinationCity, int daysOfStory, Utils.Time currentTime, IJourneyInfo journeyToCopy)
		{
			//Find out current distance so that we can progress from there 
			var surfaceDistance = Mathf.Min ((float)overallProgress * distance, journey.surfaceDistance);
			var coordinates = _journeyWithTiming.CoordinatesAtProgress(overallProgress);
			Utils.Unused(coordinates);

			//Start a custom journey based on the new journey data
			_journeyWithTiming = _journeyWithTiming.CreateDivertedJourneyTo(newDestinationCity, surfaceDistance, journeyToCopy);

			//Update arrival time
			if (_journeyWithTiming.arrivalTime < currentTime) {
				_journeyWithTiming.AddTiming(1.0, currentTime);
			}

			//Set the progress along the journey relative to the new journeyWithTiming			
			surfaceDistance = Mathf.Min (surfaceDistance, _journeyWithTiming.journey.surfaceDistance);
			customJourneyManager.AddCustomJourney(_journeyWithTiming.journey);
			// Progress is recomputed on the new route from the capped distance, so it stays within
			// that route.
			overallProgress = _journeyWithTiming.ProgressAtDistance(surfaceDistance);

			//Update number of story sections remaining to reflect new destination and current sectionAtArrival
			numberOfStorySections = journeyStorySectionsTold + daysOfStory;

			//Get our final day is today + number of story chunks
			var finalDay = (int)currentTime.days + daysOfStory;

			//Distance progressed gives us a bias towards moving forwards/backwards in travel times
			if (surfaceDistance > 0.0f) {
				//Divert Journeys
				//Get max arrival time = daysOfStory + 2, so that theres at least 1 day to read the story each on arrival
				var numDaysInBuffer = 2;
				// For example, on day 10 with 3 days of story, finalDay is 13 and the latest
				// arrival day is 15. A route arriving on day 18 is moved back 3 whole days,
				// keeping its time of day.
				var maxArrivalDay = finalDay + numDaysInBuffer;

				var newArrivalTime = _journeyWithTiming.arrivalTime;

				//Determine where we arrive in the next destination
				if (_journeyWithTiming.arrivalTime.days < finalDay) {
					// arrive later than chunks
					newArrivalTime = currentTime + Utils.Time.ForDays(daysOfStory);
				} else if (_journeyWithTiming.arrivalTime.days > maxArrivalDay) {
					// arrive before end of chunks
					newArrivalTime = _journeyWithTiming.arrivalTime - Utils.Time.ForDays(_journeyWithTiming.arrivalTime.days - maxArrivalDay);
				}
				_journeyWithTiming.AddTiming(overallProgress, currentTime);
				_journeyWithTiming.AddTiming(1.0, newArrivalTime);
			} else {
				var newArrivalTime = _journeyWithTiming.arrivalTime;

				//Adds in number of story Chunks if needed to the arrivalTime
				if (_journeyWithTiming.arrivalTime.days < finalDay) {
					newArrivalTime = _journeyWithTiming.arrivalTime + Utils.Time.ForDays((long)daysOfStory);
				}
				// This gives the same value as the check above, so meeting both still adds
				// daysOfStory only once.
				if (_journeyWithTiming.arrivalTime < currentTime) {
					newArrivalTime = _journeyWithTiming.arrivalTime + Utils.Time.ForDays(daysOfStory);
				}
				_journeyWithTiming.AddTiming(1.0, newArrivalTime);
			}
		}
		
		/// <summary>
		/// A negative daysToTravel shortens the journey. In both cases the current progress is
		/// pinned first, so only the arrival moves.
		/// </summary>
		public void ChangeJourneyLengthBy(int daysToTravel)
		{
			if (daysToTravel == 0) {
				//No need to fiddle, already have the correct number of days to travel
			} else {
				var timeAtCurrentProgress = journeyWithTiming.TimeAtProgress(overallProgress);
				var numStorySections = numberOfStorySections;
				// Check the current progress of the journey has not been passed				
				numberOfStorySections = numStorySections + daysToTravel;
				// If the player is already past arrival with one section left, arrival is reset to
				// 2 hours from now. When that would reach 23:00 or later, the section count is
				// restored and nothing else changes.
				if (numberOfStorySections == 1 && timeAtCurrentProgress > arrivalTime)
				{				
					if (timeAtCurrentProgress.hoursPart.hours + 2 < 23)
					{
						//Set arrival day at some safe day from here
						journeyWithTiming.AddTiming(overallProgress, timeAtCurrentProgress);
						arrivalTime = timeAtCurrentProgress + Utils.Time.ForHours(2);
					}
					else
					{
						numberOfStorySections = numStorySections;
						return;
					}
				}
				else
				{
					journeyWithTiming.AddTiming(overallProgress, timeAtCurrentProgress);
					arrivalTime = arrivalTime + Utils.Time.ForDays(daysToTravel);
				}
			}		
		}

		/**
		Use this when you want to set the length of the remaining journey to a certain amount of days
		*/
		public void ChangeJourneyLengthRemainingTo(int daysToTravel)
		{
			// For example, if arrival is 2 whole days away and daysToTravel is 4, arrival moves 2
			// days later. With daysToTravel 1 it moves 1 day earlier.
			numberOfStorySections = journeyStorySectionsTold + daysToTravel;
			var remainingTravelTimeDateTime = journeyWithTiming.TimeAtProgress(overallProgress);
			journeyWithTiming.AddTiming(overallProgress, remainingTravelTimeDateTime);
			var daysUntilArrival = (arrivalTime - remainingTravelTimeDateTime).days;
			var daysChange = daysToTravel - daysUntilArrival;
			journeyWithTiming.AddTiming(1.0, journeyWithTiming.arrivalTime + Utils.Time.ForDays(daysChange));
		}

		/// <summary>
		/// These return null when the data or the globe view has not been set up.
		/// </summary>
		private static GameData.Journeys.IJourneyData journeyData
		{
			get { return GameData.Static.journeyData; }
		}

		private static GameData.Journeys.ICustomJourneyInfosMutable customJourneyInfos
		{
			get { return (journeyData != null) ? journeyData.customJourneysMutable : null; }
		}

		private static GameViews.Globe.IJourneyManager journeyManager
		{
			get { return (GameViews.Static.globeView == null) ? null : GameViews.Static.globeView.journeyManager; }
		}

		private static GameData.Journeys.ICustomJourneyManagerMutable customJourneyManager
		{
			get { return (journeyManager == null) ? null : journeyManager.customJourneyManagerMutable; }
		}
		
		/// <summary>
		/// A cast member is offered only if its lock flag is set and it has not passed its
		/// untilDay. It must also have reached its fromDay and, if it has a departure city, the
		/// route must reach that city. For example, fromDay 2 and untilDay 4 allow 2 or 3 sections
		/// told. When no one qualifies this returns null, not an empty dictionary.
		/// </summary>
		public IDictionary<string, ICastMember> ConverseCharacterDataOnDay(int dayNumber)
		{
			var charactersAvailable = new Dictionary<string, ICastMember>();
			
			//Check 'InkLockVariable' if exists is true
			foreach (var cast in _charactersOnJourney.Values)
			{
				var proceed = true;

				if (cast.lockVariable != null && !Static.player.ValueOfInkFlag(cast.lockVariable))
				{
					proceed = false;
				}
				
				//Check if the story has moved on
				var untilDay = cast.untilDay;
				if (proceed && (untilDay > 0) && journeyStorySectionsTold >= untilDay)
				{
					proceed = false;
				}
				//Check if the player has moved onto the next story
				var fromDay = cast.fromDay;
				if (proceed && (fromDay > 0) && journeyStorySectionsTold < fromDay)
				{
					proceed = false;
				}
				
				//Check if we are going the right direction
				var departPointIsDefault = (cast.departsAtCity == null);
				if (proceed && !departPointIsDefault)
				{
					var departsAtCity = cast.departsAtCity;
					var distanceToHit = journeyWithTiming.ProgressRequiredToHit(departsAtCity);
					if (float.MaxValue <= distanceToHit)
					{
						proceed = false;
					}
				}

				if (proceed)
				{
					charactersAvailable[cast.name] = cast;
				} 
			}
			
			if (charactersAvailable.Count == 0)
			{
				return null;
			}

			return charactersAvailable;
		}

		/// <summary>
		/// This only sets the flag read back through performedPassDayActivity.
		/// </summary>
		public void DisableTravelMenu(bool disable)
		{
			_performedPassDayActivity = disable;
		}

		public double nextStorySectionProgress
		{
			get
			{
				return ProgressRequriedToHitTime(timeOfNextStoryChunk);
			}
		}
		
		/// <summary>
		/// Json.NET calls this after loading. It depends on _journeyWithTiming already being
		/// restored.
		/// </summary>
		[OnDeserialized]
		internal void OnDeserializedMethod(StreamingContext context)
		{
			_charactersOnJourney = CalculateCharactersOnJourney();
		}
		
		#region Private Methods [HelperMethods not string query based]
		
		/// <summary>
		/// Gets the time taken to hit progress.
		/// </summary>
		/// <returns>The time to hit progress.</returns>
		/// <param name="progress">Progress.</param>
		private Utils.Time TimeToHitProgress(float progress)
		{
			return journeyWithTiming.TimeAtProgress(progress);
		}
		
		/// <summary>
		/// Times after arrival give Double.MaxValue, meaning that point is never reached on this
		/// journey.
		/// </summary>
		private double ProgressRequriedToHitTime(Utils.Time time)
		{
			if (time <= arrivalTime)
			{
				return journeyWithTiming.ProgressAtTime(time);
			}
			return Double.MaxValue;
		}
		#endregion
	}
}
