namespace GameResources.MapData
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using GameData;
    using UnityEngine;
    using Time = Utils.Time;
    
    /// <summary>
    /// A journey between two cities: route geometry, timing, story hooks, unlock variables and
    /// price flags.
    /// </summary>
    public interface IJourneyInfo {
		string name { get; }
        string routeName { get; }
        string displayName { get; }
		ICityInfo startCity { get; }
		ICityInfo destinationCity { get; }
		ReadOnlyCollection<IViaCityInfo> viaCities { get; }
		/// <summary>
		/// Covers every city met on the way, including the via cities.
		/// </summary>
		ReadOnlyCollection<ICityInfo> citiesOnJourney { get; }

		string timetableVariable { get; } // If the player has opened the relevant timetable, this variable will be non-zero and stating the number of copies he has of the timetable.
		IJourneyExtraInfo info { get; }
        /// <summary>
        /// Length along the route; GetCoordinatesAtDistance and the other distance members work in
        /// the same unit.
        /// </summary>
        float surfaceDistance { get; }
        Vector2 GetCoordinatesAtDistance(float distance);
        /// <summary>
        /// Journeys crossing the date line need care when working out positions and days.
        /// </summary>
        bool crossesDateLine { get; }
        float DistanceRequiredToHit(ICityInfo city);
        float HeadingDirectionAtDistance(float distanceCovered);
        ReadOnlyCollection<InterCityRoute> interCityRoutes { get; }
		IEnumerable<RouteSectionData> routeSectionDatas { get; }
        /// <summary>
        /// Day numbers count from the start of the journey, so day 0 is the departure day.
        /// </summary>
        Time TimeOfContentOnDay(int dayNumber);
        ICityInfo CityToHitOnDay(int dayNumber);
        Time TimeToHitCityFromJourneyStart(ICityInfo city);
		/// <summary>
		/// Unspecifically named and unclued journeys are left out of clue text.
		/// </summary>
		bool unspecificallyNamed { get; }
		bool notClued { get; }
		/// <summary>
		/// Number of completions of this journey needed before it becomes available.
		/// </summary>
		int numCompletionsNeededToUnlock { get; }
		bool existsInPlaythrough { get; }
		/// <summary>
		/// These fields name story variables; the journey's availability and price depend on their
		/// values.
		/// </summary>
		string unlockVariable { get; }
		string lockVariable { get; }
		string listedInTimetableVariable { get; }
		string bribeFreeVariable { get; }
		string makeFreeVariable { get; } // For special journeys only, e.g. weird trip with camel, so that player doesn't get to choose again
		string storyKnot { get; }
		string departKnot { get; } // When the player departs on this journey, tell this story.
		bool providesNewspaper { get; }
		int speed { get; }
		bool isFast { get; }
		bool isSlow { get; }
		bool hasLimitedLuggage { get; }
		bool isRoughGoing { get; }
		bool isCustom { get; }
		MoneyValue pricePerDay { get; }
		bool isCheap { get; }
		bool isExpensive { get; }
		/// <summary>
		/// Swaps a word for this journey's version of it in story text.
		/// </summary>
		string SubstituteWord(string substitutedWord);
		IList<Vector2> journeyPoints { get; }
	}
}
