/*
 * Describes a journey that follows an existing journey part of the way, leaves it at a chosen
 * distance, and continues along a freshly built join route to either a diversion journey or a
 * target city. The constructor first counts how many whole legs of the initial journey fit before
 * the divert distance, then cuts the next leg at that distance to build the join route.
 * Distance-based queries split any distance into three spans: the kept legs, the join route and
 * the diversion route. Only names and computed route data are written to JSON; the initial
 * journey, diversion route and target city are resolved again by name.
 */
using GameResources.MapData;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using UnityEngine;

namespace GameData.Journeys
{
    /// <summary>
    /// Only members marked JsonProperty are serialised: the names, distances, kept-leg count, the
    /// built join route and the name index. diversionRoute and divertToCity are restored through
    /// their name properties, and the initial journey through initialJourneyName.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CustomJourneyInfo : JourneyInfoBase, ICustomJourneyInfo
    {
        /// <summary>
        /// Key into map data or the custom journeys; the initialJourney property resolves it on
        /// every read, so a journey that can't be found reads as null.
        /// </summary>
        [JsonProperty] private string initialJourneyName;

        /// <summary>
        /// Distance along the initial journey at which the diversion begins, in the same units as
        /// surfaceDistance.
        /// </summary>
        [JsonProperty] private float divertAtDistance;
        /// <summary>
        /// Length of the whole initial-journey legs kept before the diversion; it is at most
        /// divertAtDistance.
        /// </summary>
        [JsonProperty] private float distanceToJoinRoute;
        [JsonProperty] private int numInitialInterCityRoutesUsed;

        /// <summary>
        /// Built by CreateConnectionRoute from the part of the cut leg up to the divert point, then
        /// completed to the diversion start or target city; it is serialised as is rather than
        /// rebuilt.
        /// </summary>
        [JsonProperty] private InterCityRoute joinRoute;
        private IJourneyInfo diversionRoute;
        private ICityInfo divertToCity;
        
        /// <summary>
        /// Starts at 1, which adds no suffix to name; CustomJourneyInfos raises it until the name
        /// is unused.
        /// </summary>
        [JsonProperty] private uint _nameIndex = 1;
        
        /// <summary>
        /// Used for JSON deserialisation; it runs no route calculation, so all route data must come
        /// from the stored fields.
        /// </summary>
        public CustomJourneyInfo() {}
        
        /// <summary>
        /// When no target city is given, the diversion route's destination is used. initialJourney
        /// and divertAtDistance must be set before the two calculations, which read them, and
        /// CalculateInitialRouteProperties must run first because CreateConnectionRoute uses its
        /// results.
        /// </summary>
        private CustomJourneyInfo(
            IJourneyInfo initialJourney, float divertAtDistance,
            IJourneyInfo diversionRoute, ICityInfo divertToCity)
        {
            if (divertToCity == null)
            {
                divertToCity = diversionRoute.destinationCity;
            }
            
            this.initialJourney = initialJourney;
            this.divertAtDistance = divertAtDistance;
            this.diversionRoute = diversionRoute;
            this.divertToCity = divertToCity;
            
            CalculateInitialRouteProperties();
            CreateConnectionRoute();
        }
        
        #region Factory
        /// <summary>
        /// Builds the journey and registers it with the custom journey store, which may raise its
        /// nameIndex to make the name unique.
        /// </summary>
        public static IJourneyInfo CreateDivertedJourney(
            IJourneyInfo originalJourney, ICityInfo city, float divertAtDistance, IJourneyInfo divertRoute)
        {
            CustomJourneyInfo newJourney = new CustomJourneyInfo(originalJourney, divertAtDistance, divertRoute, city);
            
            customJourneys.AddCustomJourney(newJourney);
            return newJourney;
        }
        #endregion Factory

        #region Properties

        private static IMapData mapData { get { return GameResources.Static.mapData; } }
        private static IJourneyData journeyData { get { return Static.journeyData; } }
        /// <summary>
        /// Null when no GameData is active.
        /// </summary>
        private static ICustomJourneyInfosMutable customJourneys
        {
            get { return journeyData != null ? journeyData.customJourneysMutable : null; }
        }
        
        /// <summary>
        /// Serves as the key in the custom journey store; a nameIndex of 2 appends "(2)" to the
        /// base name.
        /// </summary>
        public string name
        {
            get
            {
                string name = "Custom " + initialJourney.startCity.name + " diverted to " + divertToCity.name;
                if (nameIndex > 1)
                {
                    name = name + "(" + nameIndex + ")";
                }
                return name;
            }
        }
        
        public uint nameIndex
        {
            get { return _nameIndex; }
            set { _nameIndex = value; }
        }
        
        public string routeName { get { return initialJourney.routeName; } }
        public string displayName { get { return initialJourney.startCity.displayName + " to " + divertToCity.displayName; } }
        
        public override ICityInfo startCity
        {
            get { return initialJourney.startCity; }
        }
        
        public override ICityInfo destinationCity
        {
            get { return divertToCity; }
        }
        
        public ReadOnlyCollection<IViaCityInfo> viaCities
        {
            get { return initialJourney.viaCities; }
        }
        
        /// <summary>
        /// Start city of each kept leg, then the join route's start, then every city of the
        /// diversion route, or the target city when there is none.
        /// </summary>
        public ReadOnlyCollection<ICityInfo> citiesOnJourney
        {
            get
            {
                ReadOnlyCollection<InterCityRoute> initialJourneyRoutes = initialJourney.interCityRoutes;

                List<ICityInfo> cities = new List<ICityInfo>();

                for(int i = 0; i < numInitialInterCityRoutesUsed; ++i)
                {
                    cities.Add(initialJourneyRoutes[i].startCity);
                }

                cities.Add(joinRoute.startCity);

                if (diversionRoute != null)
                {
                    cities.AddRange(diversionRoute.citiesOnJourney);
                }
                else
                {
                    cities.Add(divertToCity);
                }

                return cities.AsReadOnly();
            }
        }
        
        public string timetableVariable { get { return initialJourney.timetableVariable; } }
        public IJourneyExtraInfo info { get { return initialJourney != null ? initialJourney.info : null; } }
        
        // Iterates over each leg of the journey and calculates the distance travelled
        public float surfaceDistance
        {
            // Never less than divertAtDistance, even if the summed legs come out shorter.
            get
            {
                float joinRouteLength = joinRoute.surfaceDistance;
                float diversionRouteLength = diversionRoute != null ? diversionRoute.surfaceDistance : 0f;
                float totalLength = distanceToJoinRoute + joinRouteLength + diversionRouteLength;
                
                return Mathf.Max(totalLength, divertAtDistance);
            }
        }
        
        // Iterates over each leg of the journey and specifically calculates the coordinates of the journey at a particular super specific distance
        public Vector2 GetCoordinatesAtDistance(float distance)
        {
            // Distances up to distanceToJoinRoute come from the initial journey itself, since
            // those legs are kept unchanged.
            if (distance <= distanceToJoinRoute)
            {
				if(initialJourney == null) { throw new System.Exception("Custom journey \"" + name + "\" could not find initialJourney \"" + (initialJourneyName != null ? initialJourneyName : "null") + "\""); }
				return initialJourney.GetCoordinatesAtDistance(distance);
            }

			// From here the distance is measured from the start of the join route.
			float remainingDistance = distance - distanceToJoinRoute;
            float joinRouteLength = joinRoute.surfaceDistance;
            
            if (remainingDistance <= joinRouteLength)
            {
				if(joinRoute == null) { throw new System.Exception("Custom journey \"" + name + "\" has no join route"); }
				return joinRoute.GetCoordinatesAtDistance(remainingDistance);
            }
            // Past the end of the join route, the diversion route is measured from its own start;
            // without one, the position stays at the target city.
            if (diversionRoute != null)
            {
                float divertedRemainingDistance = remainingDistance - joinRouteLength;
				if(diversionRoute == null) { throw new System.Exception("Custom journey \"" + name + "\" could not find diversionRoute \"" + (diversionRouteName != null ? diversionRouteName : "null") + "\""); }
				return diversionRoute.GetCoordinatesAtDistance(divertedRemainingDistance);
            }
			if(destinationCity == null) { throw new System.Exception("Custom journey \"" + name + "\" could not find destinationCity \"" + (divertToCityName != null ? divertToCityName : "null") + "\""); }
			return destinationCity.location;
        }
        
        // Iterates over each leg of the journey and calculates the distance required to hit the city in question
        public float DistanceRequiredToHit(ICityInfo city)
        {
            // A city reached on the kept legs returns its initial-journey distance, and the join
            // route's end city returns the distance where the diversion starts. Other cities are
            // looked up on the diversion route with that offset added, and float.MaxValue means
            // the city is not on this journey.
            float distanceBeforeJoining = initialJourney.DistanceRequiredToHit(city);
            
            if (distanceBeforeJoining <= distanceToJoinRoute)
            {
                return distanceBeforeJoining;
            }
            
            if (joinRoute.endCity == city)
            {
                return distanceToDiversionRoute;
            }
            
            if (diversionRoute != null)
            {
                return distanceToDiversionRoute + diversionRoute.DistanceRequiredToHit(city);
            }
            
            return float.MaxValue;
        }
        
        // Iterates over each leg of the journey and determines which direction the journey is heading in at a super specific distance
        public float HeadingDirectionAtDistance(float distanceCovered)
        {
            if (distanceCovered <= distanceToJoinRoute)
            {
                return initialJourney.HeadingDirectionAtDistance(distanceCovered);
            }
            // With no diversion route, any distance past the kept legs is handed to the join
            // route.
            if (distanceCovered <= distanceToDiversionRoute || diversionRoute == null)
            {
                return joinRoute.HeadingDirectionAtDistance(distanceCovered - distanceToJoinRoute);
            }
            else
            {
                return diversionRoute.HeadingDirectionAtDistance(distanceCovered - distanceToDiversionRoute);
            }            
        }
        
        /// <summary>
        /// Kept legs, then the join route, then the diversion route's legs; rebuilt on every read.
        /// </summary>
        public ReadOnlyCollection<InterCityRoute> interCityRoutes
        {
            get
            {
                ReadOnlyCollection<InterCityRoute> initialJourneyRoutes = initialJourney.interCityRoutes;
                List<InterCityRoute> routes = new List<InterCityRoute>();
                
                for(int i = 0; i < numInitialInterCityRoutesUsed; ++i)
                {
                    routes.Add(initialJourneyRoutes[i]);
                }

                routes.Add(joinRoute);
                
                if (diversionRoute != null)
                {
                    routes.AddRange(diversionRoute.interCityRoutes);
                }
                
                return routes.AsReadOnly();
            }
        }

        public System.Collections.Generic.IEnumerable<RouteSectionData> routeSectionDatas
        {
            get { return null; }
        }

        public Utils.Time TimeOfContentOnDay(int dayNumber)
        {
            return initialJourney.TimeOfContentOnDay(dayNumber);
        }

        public ICityInfo CityToHitOnDay(int dayNumber)
        {
            return initialJourney.CityToHitOnDay(dayNumber);
        }

        public Utils.Time TimeToHitCityFromJourneyStart(ICityInfo city)
        {
            return initialJourney.TimeToHitCityFromJourneyStart(city);
        }

        // JourneyInfoCommon
        public bool unspecificallyNamed { get { return initialJourney.unspecificallyNamed; } }
        public bool notClued { get { return initialJourney.notClued; } }
        public int numCompletionsNeededToUnlock { get { return initialJourney.numCompletionsNeededToUnlock; } }
        public bool existsInPlaythrough { get { return initialJourney.existsInPlaythrough; } }
        public string unlockVariable { get { return initialJourney.unlockVariable; } }
        public string lockVariable { get { return initialJourney.lockVariable; } }
        public string listedInTimetableVariable { get { return initialJourney.listedInTimetableVariable; } }
        public string bribeFreeVariable { get { return initialJourney.bribeFreeVariable; } }
        public string makeFreeVariable { get { return initialJourney.makeFreeVariable; } }
        public string storyKnot { get { return initialJourney.storyKnot; } }
        public string departKnot { get { return initialJourney.departKnot; } }

        public bool providesNewspaper { get { return initialJourney.providesNewspaper; } }
        public int speed { get { return initialJourney.speed; } }
        public bool isFast { get { return initialJourney.isFast; } }
        public bool isSlow { get { return initialJourney.isSlow; } }
        public bool hasLimitedLuggage { get { return initialJourney.hasLimitedLuggage; } }
        public bool isRoughGoing { get { return initialJourney.isRoughGoing; } }
        public bool isCustom { get { return true; } }

        // JourneyInfo
        public MoneyValue pricePerDay { get { return initialJourney.pricePerDay; } }
        public bool isCheap { get { return initialJourney.isCheap; } }
        public bool isExpensive { get { return initialJourney.isExpensive; } }
        public string SubstituteWord(string substitutedWord) { return initialJourney.SubstituteWord(substitutedWord); }
        // ~JourneyInfo
        
        public IList<Vector2> journeyPoints {
            // Concatenates the route points of every leg from interCityRoutes into a new list on
            // each read.
            get {
                IList<Vector2> points = new List<Vector2>();
                foreach(var route in this.interCityRoutes) {
                    points.AddRange(route.routePoints);
                }
                return points;
            }
        }

        public IJourneyInfo CreateDivertedJourneyTo(ICityInfo city, float divertAtDistance, IJourneyInfo divertRoute)
        {
            return null;
        }

        #endregion Properties

        #region Private Methods
        
        /// <summary>
        /// Adds whole leg lengths while the running total stays within divertAtDistance. Example:
        /// legs of 100, 150 and 200 with divertAtDistance 300 keep the first two (total 250) and
        /// stop at the third (450), leaving distanceToJoinRoute 250 and
        /// numInitialInterCityRoutesUsed 2.
        /// </summary>
        private void CalculateInitialRouteProperties()
        {
            ReadOnlyCollection<InterCityRoute> interCityRoutes = initialJourney.interCityRoutes;
            int numInterCityRoutes = interCityRoutes.Count;
            
            distanceToJoinRoute = 0f;
            numInitialInterCityRoutesUsed = 0;

            for (int i = 0; i < numInterCityRoutes; ++i)
            {
                InterCityRoute currRoute = interCityRoutes[i];
                float cumulativeDistance = distanceToJoinRoute + currRoute.surfaceDistance;
                
                if (cumulativeDistance > divertAtDistance)
                {
                    break;
                }
                
                distanceToJoinRoute = cumulativeDistance;
                numInitialInterCityRoutesUsed = i + 1;
            }
        }
        
        /// <summary>
        /// Copies the first leg not kept, up to the divert point, so the join route continues on
        /// the initial path. Continuing the example, it walks the third leg's points until their
        /// summed length reaches 300 - 250 = 50, and interpolates the last point inside that
        /// section.
        /// </summary>
        private void CreateConnectionRoute()
        {
            float distanceThroughJoinRoute = divertAtDistance - distanceToJoinRoute;
            ReadOnlyCollection<InterCityRoute> initialRoutes = initialJourney.interCityRoutes;
            // A null joinedRoute means all legs were kept, and then the join route starts at the
            // initial journey's destination.
            InterCityRoute joinedRoute = numInitialInterCityRoutesUsed < initialRoutes.Count ? initialRoutes[numInitialInterCityRoutesUsed] : null;
            ICityInfo joinedRouteStartCity = joinedRoute != null ? joinedRoute.startCity : initialJourney.destinationCity;
            
            joinRoute = new InterCityRoute(joinedRouteStartCity);
            
            // With no leg left, the point list holds only the start city's location, so the loop
            // below never runs and the join route is that single point before being completed.
            ReadOnlyCollection<Vector2> routePoints = joinedRoute != null ? joinedRoute.routePoints : new List<Vector2> { joinedRouteStartCity.location }.AsReadOnly();
            Vector2 currPoint = routePoints[0];
            
            joinRoute.AddRoutePoint(currPoint);
            
            float cumulativeDistance = 0f;

            for (int i = 1; i < routePoints.Count; ++i)
            {
                Vector2 nextPoint = routePoints[i];
                float sectionDistance = GlobeMaths.SurfaceDistanceBetweenCoordinates(currPoint, nextPoint);
                
                float newDistance = cumulativeDistance + sectionDistance;
                
                // The point that reaches or passes the target distance ends the route.
                // sectionFactor maps the target distance between the section's start and end
                // distances onto 0..1, e.g. 50 within a section from 40 to 60 gives 0.5.
                if (newDistance >= distanceThroughJoinRoute)
                {
                    float sectionFactor = Utils.Maths.ConvertBetweenRanges(distanceThroughJoinRoute, cumulativeDistance, newDistance, 0f, 1f);
                    Vector2 endPoint = GlobeMaths.LerpCoordinates(currPoint, nextPoint, sectionFactor);
                    
                    joinRoute.AddRoutePoint(endPoint);
                    break;
                }
                else
                {
                    joinRoute.AddRoutePoint(nextPoint);
                        
                    cumulativeDistance = newDistance;
                    currPoint = nextPoint;
                }
            }

            // The join route ends where the diversion begins, or at the target city when there is
            // no diversion route.
            ICityInfo joinRouteEnd = diversionRoute != null ? diversionRoute.startCity : divertToCity;

            joinRoute.CompleteRoute(joinRouteEnd, true);
        }
        #endregion Private Methods
        
        #region Private Properties
        /// <summary>
        /// Distance along this journey at which the diversion route begins.
        /// </summary>
        private float distanceToDiversionRoute { get { return distanceToJoinRoute + joinRoute.surfaceDistance; } }

        /// <summary>
        /// Looks the name up in map data first, then among custom journeys, so a custom journey can
        /// itself be diverted; the setter stores only the name.
        /// </summary>
        private IJourneyInfo initialJourney
        {
            get
            {
                if (initialJourneyName != null)
                {
                    IJourneyInfo journey = mapData.journeys.GetOrDefault(initialJourneyName);
                    if (journey == null)
                    {
                        journey = customJourneys.GetJourneyWithName(initialJourneyName);
                    }
                    return journey;
                }
                return null;
            }
            set
            {
                if (value != null)
                {
                    initialJourneyName = value.name;
                }
                else
                {
                    initialJourneyName = null;
                }
            }
        }
        
        [JsonProperty]
        private string diversionRouteName
        {
            get { return diversionRoute != null ? diversionRoute.name : null; }
            // Diversion routes resolve only from map data, not from custom journeys.
            set { diversionRoute = value != null ? mapData.journeys[value] : null; }
        }
        
        [JsonProperty]
        private string divertToCityName
        {
            get { return divertToCity.name; }
            set { divertToCity = mapData.cities[value]; }
        }
        #endregion Private Properties
    }
}
