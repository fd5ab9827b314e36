using System;
using System.Collections.Generic;
using System.Linq;
using GameData;
using GameData.Clues;

namespace GameResources.MapData.RouteFinder
{
    ///
    /// A tool used to generate the theortical best route between two cities. This makes only those assumptions
    /// that were available at a particular time (eg after doing something you might decide to alter the included
    /// journeys, and recalculate the route) - it is based entirely on what the player can see, at least as far
    /// as possible.
    ///
    /// The general idea is this: We know where we start, and so in one hop we can reach every city to which we
    /// have a direct journey. For each of those cities we work out the earliest day on which we could arrive
    /// there, and remember that as the best route to the city. We then carry on from every city whose best
    /// route was found or improved in that pass, and so on, replacing the route to a city whenever a quicker
    /// one turns up. Cities that can't be reached before our current best arrival at the destination are not
    /// explored any further.
    ///
    /// Once no more improvements can be found, we pass back the best route to our destination. The best
    /// routes to every other city reached along the way are still available too.
    ///
    public class RouteFinder
    {
        private ICityInfo _startCity;
        private ICityInfo _endCity;

        private int _startDayNumber;

        private Dictionary<ICityInfo, ComputedRoute> _bestRouteToCity = new Dictionary<ICityInfo, ComputedRoute>();

        ///
        /// Initialization struct providing starting parameters for the whole route-finding operation
        ///
        public struct InitData
        {
            public ICityInfo startCity;
            public ICityInfo endCity;
            public int startDayNumber;

            ///
            /// Clues known to the player -- information linking cities to journeys that the player knows to exist
            ///
            public IDictionary<ICityInfo, IList<Clue>> knownClues;

            ///
            /// Journeys to be taken into account in the route calculation -- e.g. calculating the best route possible in playthrough zero would only consider journeys available in playthrough zero
            ///
            public ICollection<IJourneyInfo> visibleJourneys;


            ///
            /// Playthrough index of the current playthrough
            ///
            public int playthroughIndex;

            ///
            /// Callback to check whether specific information is available for the given journey
            ///
            public Func<IJourneyInfo, bool> isSpecificInformationAvailableForJourneyCallback;

            ///
            /// Callback to get the total number of days to the next sailing availble of the specified journey
            ///
            public Func<IJourneyInfo, int> daysUntilNextSailingAboardStartJourneyCallback;

            ///
            /// Callback to get the number of days until the next sailing of the journey after the given arrival time
            ///
            public Func<Utils.Time, IJourneyInfo, int> daysUntilNextSailingAfterCallback;

            ///
            /// Callback to check whether player visited the given city
            ///
            public Func<ICityInfo, bool> haveVisitedCityCallback;

            ///
            /// Whether cities the player has visited are to be avoided
            ///
            public bool avoidVisitedCities { get { return haveVisitedCityCallback != null; } }


            /// <summary>
            /// avoidVisitedCities is defined as the callback being non-null, so the last check
            /// always passes; only the cities and the non-negative numbers are really tested.
            /// </summary>
            public bool GetIsValid ()
            {
                bool valid = startCity != null;
                valid = valid && endCity != null;
                valid = valid && startDayNumber >= 0;
                valid = valid && playthroughIndex >= 0;
                valid = valid && (!avoidVisitedCities || (haveVisitedCityCallback != null));
                return valid;
            }

            public override string ToString ()
            {
                return string.Format ("InitData: startCity: {0}, endCity: {1}, startDayNumber: {2}, visibleJourneys:{3}, playthroughIndex:{4}, avoidVisitedCities:{5}, haveVisitedCityCallback:{6}", startCity, endCity, startDayNumber, visibleJourneys, playthroughIndex, avoidVisitedCities, haveVisitedCityCallback);
            }
        }

        ///
        /// Struct holding the members of InitData that are needed while calculating a ComputedRoute
        ///
        private struct WorkingData
        {
            public IDictionary<ICityInfo, IList<Clue>> knownClues;
            public ICollection<IJourneyInfo> visibleJourneys;
            public int playthroughIndex;
            public Func<IJourneyInfo, bool> isSpecificInformationAvailableForJourneyCallback;
            public Func<IJourneyInfo, int> daysUntilNextSailingAboardStartJourneyCallback;
            public Func<Utils.Time, IJourneyInfo, int> daysUntilNextSailingAfterCallback;
            public Func<ICityInfo, bool> haveVisitedCityCallback;

            public WorkingData (InitData initData)
            {
                knownClues = initData.knownClues;
                visibleJourneys = initData.visibleJourneys;
                playthroughIndex = initData.playthroughIndex;
                isSpecificInformationAvailableForJourneyCallback = initData.isSpecificInformationAvailableForJourneyCallback;
                daysUntilNextSailingAboardStartJourneyCallback = initData.daysUntilNextSailingAboardStartJourneyCallback;
                haveVisitedCityCallback = initData.haveVisitedCityCallback;
                daysUntilNextSailingAfterCallback = initData.daysUntilNextSailingAfterCallback;
            }


            public bool avoidVisitedCities {get { return haveVisitedCityCallback != null; }}
        }



        ///
        /// Careful - startDayNumber here matters for calculation of the shortest route, as the route may
        /// take more or fewer days to complete depending on the when the journey is available for passage.
        ///
        public RouteFinder (InitData initData)
        {
            _startCity = initData.startCity;
            _endCity = initData.endCity;
            _startDayNumber = initData.startDayNumber;

            WorkingData workingData = new WorkingData( initData );

            CalculateBestRoute( workingData );
        }

        public ICityInfo startCity { get {return _startCity;} }
        public int startDayNumber { get {return _startDayNumber;} }
        public ICityInfo endCity { get {return _endCity;} }


        public ComputedRoute RouteTo (ICityInfo city)
        {
            // Null for any city not reached by the search, including cities skipped because they
            // could not beat the best arrival.
            return _bestRouteToCity.GetOrDefault( city );
        }

        /// <summary>
        /// Null when the end city could not be reached with the journeys considered.
        /// </summary>
        public ComputedRoute bestRoute { get {return _bestRouteToCity.GetOrDefault( endCity );} }


        ///
        /// Route from the given city to London, starting on day zero and considering every journey
        ///

        public static RouteFinder CreateGlobalRouteFinderFromCity (ICityInfo city)
        {
            // Leaves visibleJourneys and every callback null, so all journeys count, start-city
            // sailings wait no days, and every leg not leaving the start city is estimated.
            var initData = new RouteFinder.InitData()
            {
                startCity = city,
                startDayNumber = 0,
                endCity = Static.mapData.cities["London"],
            };
            return new RouteFinder(initData);

        }

        ///
        /// Route between the two given cities, starting on day zero and considering every journey
        ///

        public static RouteFinder InitUsingTheoreticalInformationWithStartingCity (ICityInfo startingCity, ICityInfo endingCity)
        {
            var initData = new RouteFinder.InitData()
            {
                startCity = startingCity,
                startDayNumber = 0,
                endCity = endingCity,
                knownClues = null
            };

            return new RouteFinder(initData);
        }

        ///
        /// Route between the two given cities, starting on the given day and considering every journey
        ///
        public static RouteFinder CreateUsingGenerousInformation (ICityInfo startCity, ICityInfo endCity, int dayNumber)
        {

            var initData = new RouteFinder.InitData()
            {
                startCity = startCity,
                startDayNumber = dayNumber,
                endCity = endCity,
                knownClues = null
            };

            return new RouteFinder(initData);
        }


        ///
        /// Actually perform the route calculation - see class description for details on how this works.
        ///

        private void CalculateBestRoute (WorkingData workingData)
        {
            RouteFinderLog ("****** Starting search for route from " + startCity.name + " to " + endCity.name + "....");

            // Null means every outbound journey counts; otherwise only those in this collection.
            var visibleJourneys = workingData.visibleJourneys;

            // Start off with a collection that recorded our starting city and the best route to that city.
            // To begin with this is just the starting city on the start day.
            _bestRouteToCity[startCity] = ComputedRoute.CreateWithStartingCityOnDay( startCity, startDayNumber );

            // Create a list of cities that we've reached. To begin with this is just our starting city.
            // We also use this list to loop through cities, since we can only reach a new city if we
            //  have reached the one before it.
            List<ICityInfo> reachedCities = new List<ICityInfo>() { startCity };

            // This is the day number on which we have currently managed to reach our ending city. Until
            // we actually reach it, this is basically set at the largest possible number. As we progress
            // our search, we will update this number whenever we find a better route.
            int endCityDayNumber = int.MaxValue;

            while ( reachedCities.Count > 0 )
            {
                // Cities whose best route improved in this pass; only these are expanded next, so
                // the loop ends once a pass improves nothing.
                List<ICityInfo> reachedInThisPass = new List<ICityInfo>();
                foreach ( ICityInfo fromCity in reachedCities )
                {
                    // First we list the journeys that go out from this city. This implicitly takes into
                    // account the player's hypothetical knowledge of the game, because it only counts
                    // journeys in the provided visibleJourneys collection. However, if 'null' was passed
                    // in, this indicates that we want to consider every possibility.

                    // At this point, this includes every journey that leaves this city.
                    List<IJourneyInfo> journeysFromCity = new List<IJourneyInfo>( fromCity.outboundJourneys );

                    // If we want to limit which journeys are going to be visible, we exclude those
                    // journeys leaving this city which are not visible.

                    // At the end of this step, we should have visible journeys that originate from ‘fromCity’.
                    if ( visibleJourneys != null )
                    {
                        // Intersect will only return things in journeysFromCity that are also in visibleJourneys.
                        journeysFromCity = journeysFromCity.Intersect( visibleJourneys ).ToList();
                    }

                    // Sorting by name makes ties resolve the same way each run, since only a
                    // strictly earlier arrival replaces a route.
                    journeysFromCity.Sort( (lhs, rhs) => lhs.name.CompareTo( rhs.name ) );

                    // This is the route we have currently found as being the best way to reach this city,
                    // and the day on which it arrives there.
                    ComputedRoute currentBestRouteToCity = _bestRouteToCity[fromCity];
                    int currentBestTimeToCity = currentBestRouteToCity.arrivalDayNumber;

                    // If we can only reach this city after we can already reach our destination, there's
                    // no point looking at journeys from it, so we skip it.
                    if ( currentBestTimeToCity < endCityDayNumber )
                    {
                        RouteFinderLog ("Looking at routes from " + fromCity.name + " on day " + currentBestTimeToCity + "...");

                        // Now we look at every journey from this city, working out when we would arrive at
                        // its destination if we took it, and keeping the new route if it's quicker than the
                        // best route we've found to that destination so far.
                        foreach ( IJourneyInfo journeyFromFrom in journeysFromCity )
                        {
                            ICityInfo fromToCity = journeyFromFrom.destinationCity;

                            // The previous leg's arrival time of day, or a fixed 16 hours when it
                            // is estimated; zero for the start city.
                            Utils.Time bestTimeToReachFrom = EstimateArrivalTimeOf(workingData, currentBestRouteToCity.lastJourney);
                            RouteTiming journeyTimings = EstimateTimingForJourney (workingData, Utils.Time.ForDays (currentBestTimeToCity) + bestTimeToReachFrom, journeyFromFrom);
                            // Arrival is truncated to a whole day, e.g. day 5 plus a 1-day delay
                            // plus 12.5 days gives day 18.
                            int arrivesAt = (int)(Utils.Time.ForDays (currentBestTimeToCity) + journeyTimings.delay + journeyTimings.duration).days;

                            // Ignore this journey if it doesn't exist in the playthrough
                            if ( journeyFromFrom.existsInPlaythrough )
                            {
                                // Skip this journey if it can't arrive before our best known arrival at
                                // our destination.
                                if ( arrivesAt < endCityDayNumber )
                                {
                                    // If we've been asked to avoid cities that the player has visited,
                                    // skip journeys that go to them.
                                    if ( !workingData.avoidVisitedCities || !workingData.haveVisitedCityCallback (fromToCity) )
                                    {
                                        bool wantToConstructNewRoute = false;

                                        // Get the current best route to this destination. If there isn't any, it's easy -
                                        // we create this one. If there is one, consider it only if the new one is better.
                                        ComputedRoute currentBestRouteToDestination = _bestRouteToCity.GetOrDefault(fromToCity);
                                        if ( currentBestRouteToDestination != null )
                                        {
                                            // Only a strictly earlier arrival replaces an existing
                                            // route, so ties keep the first one found.
                                            wantToConstructNewRoute = ( arrivesAt < currentBestRouteToDestination.arrivalDayNumber );
                                            if ( wantToConstructNewRoute ) RouteFinderLog ("Beaten previous best route to " + fromToCity.name);
                                        }
                                        else
                                        {
                                            wantToConstructNewRoute = true;
                                        }

                                        // If a new route is to be produced, do so, and then update the entry for the
                                        // destination city so that it points to the new route, which will either be
                                        // superior to or an update/replacement for any previous route to that city.
                                        if ( wantToConstructNewRoute )
                                        {
                                            ComputedRoute newRouteToToCity = ComputedRoute.CreateByExtendingRoute (currentBestRouteToCity, fromToCity, arrivesAt, journeyFromFrom, journeyTimings.approximated);
                                            _bestRouteToCity[fromToCity] = newRouteToToCity;

                                            RouteFinderLog ("Found an " + (newRouteToToCity.approximated ? "approximate" : "exact" ) + " link to " + fromToCity.name + ", arriving day " + arrivesAt);

                                            // Carry on searching from this city in the next pass, unless it's our destination.
                                            if ( fromToCity != _endCity )
                                            {
                                                // Only add city if it's not already in the list and it isn't London
                                                if ( !reachedInThisPass.Contains (fromToCity) && !fromToCity.isLondon )
                                                {
                                                    reachedInThisPass.Add( fromToCity );
                                                }
                                            }
                                            // Otherwise, check that we haven't actually found an improved option
                                            // which reaches our destination in a shorter time...
                                            else if ( arrivesAt < endCityDayNumber )
                                            {
                                                endCityDayNumber = arrivesAt;
                                                RouteFinderLog ("Made it! New best time found, arriving on day " + arrivesAt);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Logged for journeys that do not exist in the playthrough,
                                // whatever their arrival day.
                                RouteFinderLog ("Journey to " + fromToCity.name + " is too slow (arriving on day " + arrivesAt + ")");
                            }

                        }
                    }
                    else
                    {
                        RouteFinderLog ("Route to " + fromCity.name + " is too slow after all!");
                    }
                }
                reachedCities = reachedInThisPass;
            }

            if ( bestRoute != null )
            {
                RouteFinderLog ("******** Best route to " + endCity.name + " found! Arrives on day " + bestRoute.arrivalDayNumber);
            }
            else
            {
                RouteFinderLog ("******** Could not find route to " + endCity.name);
            }
        }

        //-----------------------------------------------//
        //            INTERNAL HELPER METHODS            //
        //-----------------------------------------------//


        ///
        /// Prints out a log statement (NOT A DEBUG ERROR! Use this if you're not sure you're generating the
        /// right answer OR if you're trying to understand the route calculation). Since it's used a lot, it
        /// has it's own name so that we can easily turn it off when needed.
        ///
        private void RouteFinderLog (string logEntry)
        {
        }

        private struct RouteTiming
        {
            public Utils.Time delay;
            public Utils.Time duration;
            public bool approximated;
        }


        ///
        /// Handle cases where we can't be exact due to a lack of information
        ///
        private bool NoSpecificInformationAvailableForJourney(WorkingData workingData, IJourneyInfo journey)
        {
            if (workingData.isSpecificInformationAvailableForJourneyCallback != null)
            {
                // Journeys leaving the start city are always treated as exactly known when the
                // callback is given.
                bool journeyLeavesStartCity = journey.startCity == _startCity;
                return !journeyLeavesStartCity && !workingData.isSpecificInformationAvailableForJourneyCallback(journey);
            }
            // With no callback every journey counts as lacking specific information, including
            // those from the start city.
            return true;
        }

        private Utils.Time EstimateArrivalTimeOf (WorkingData workingData, IJourneyInfo journey)
        {
            if (null != journey && NoSpecificInformationAvailableForJourney(workingData, journey))
            {
                return Utils.Time.ForHours (16);
            }
            return journey != null ? journey.info.arrivalTime : Utils.Time.zero;
        }

        private RouteTiming EstimateTimingForJourney (WorkingData workingData, Utils.Time previousJourneyArrivalTime, IJourneyInfo consideredJourney)
        {
            RouteTiming timing = new RouteTiming();
            timing.approximated = false;

            // The first case is quite straightforward:
            if (consideredJourney.startCity == startCity)
            {
                // We know when we want to leave this city: now! So we just need to work out how long we wait
                // around for the next sailing.
                int daysUntilNextVessel = (null != workingData.daysUntilNextSailingAboardStartJourneyCallback) ? workingData.daysUntilNextSailingAboardStartJourneyCallback (consideredJourney) : 0;
                timing.delay = Utils.Time.ForDays (daysUntilNextVessel);
            }
            // Handle cases where there isn't enough hard information
            else if (NoSpecificInformationAvailableForJourney(workingData, consideredJourney))
            {
                timing.approximated = true;
                timing.delay = Utils.Time.ForDays (1);
            }
            else
            {
                // Needs daysUntilNextSailingAfterCallback to be set whenever specific information
                // is reported for a journey.
                timing.delay = Utils.Time.ForDays (workingData.daysUntilNextSailingAfterCallback (previousJourneyArrivalTime, consideredJourney));
            }

            if (NoSpecificInformationAvailableForJourney(workingData, consideredJourney))
            {
                timing.approximated = true;
                const int kAverageShipSpeed = 300;
                // Integer division of the surface distance by 300 plus one day, e.g. 1,000 gives 3
                // + 1 = 4 days; this also marks start-city legs as approximate when the
                // information callback is absent.
                timing.duration = Utils.Time.ForDays ((consideredJourney.surfaceDistance / kAverageShipSpeed) + 1);
            }
            else
            {
                timing.duration = Utils.Time.ForDays (consideredJourney.info.numberOfDays);
            }
            return timing;
        }
    }
}
