/*
 * Turns one free-form path between two cities into a journey, so it can be used wherever the
 * journey interface is expected. The constructor builds a single InterCityRoute from a start city,
 * a list of map points and an end city. Distance, coordinates and heading are all passed through
 * to that route. Nearly every schedule, price, unlock, story and travel-condition member returns a
 * fixed neutral value such as null, zero, false or the maximum time. The static factory builds a
 * journey and, when global journey data exists, adds it to that data's mutable custom-journey
 * collection.
 */
using UnityEngine;
using GameResources.MapData;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GameData.Journeys
{
    public class FullyCustomJourneyInfo : JourneyInfoBase, ICustomJourneyInfo
    {
        private InterCityRoute _interCityRoute;

        /// <summary>
        /// The route is built step by step: first the start city, then each point in list order,
        /// then the end city closes it. Reordering routePoints changes the path that is traced.
        /// </summary>
        public FullyCustomJourneyInfo(ICityInfo startCity, ICityInfo endCity, IList<Vector2> routePoints)
        {
            _interCityRoute = new InterCityRoute(startCity);
            foreach (var point in routePoints)
            {
                _interCityRoute.AddRoutePoint(point);
            }
            _interCityRoute.CompleteRoute(endCity, true);
        }

        public static IJourneyInfo CreateFullyCustomJourney(ICityInfo startCity, ICityInfo endCity, IList<Vector2> routePoints)
        {
            // Returned whether or not it was registered; customJourneys is null when no journey
            // data exists, so registration is then skipped.
            IJourneyInfo result = new FullyCustomJourneyInfo(startCity, endCity, routePoints);
            if (customJourneys != null) customJourneys.AddCustomJourney(result);
            return result;
        }

        /// <summary>
        /// With start A, end B and nameIndex 0 this gives "FullyCustom_Custom route from A to B".
        /// With nameIndex 2 it gives the same text followed by "(2)", so a nonzero index tells
        /// journeys with the same endpoints apart.
        /// </summary>
        public string name { get { return "FullyCustom_" + routeName + (nameIndex > 0 ? "(" + nameIndex + ")" : string.Empty); } }
        public uint nameIndex { get; set; }
        public string routeName { get { return "Custom route from " + startCity.name + " to " + destinationCity.name; } }
        public string displayName { get { return routeName; } }

        public override ICityInfo startCity { get { return _interCityRoute.startCity; } }
        public override ICityInfo destinationCity { get { return _interCityRoute.endCity; } }

        /// <summary>
        /// A new list is built on every call, so callers get a fresh read-only wrapper. It is
        /// always empty because the route has no via cities.
        /// </summary>
        public ReadOnlyCollection<IViaCityInfo> viaCities { get { return new List<IViaCityInfo>().AsReadOnly(); } }
        /// <summary>
        /// Only the two endpoints are listed, since the route passes through no other city.
        /// </summary>
        public ReadOnlyCollection<ICityInfo> citiesOnJourney { get { return new List<ICityInfo> { startCity, destinationCity }.AsReadOnly(); } }

        public string timetableVariable { get { return null; } }

        public IJourneyExtraInfo info { get { return null; } }

        public float surfaceDistance { get { return _interCityRoute.surfaceDistance; } }
        public Vector2 GetCoordinatesAtDistance(float distance) { return _interCityRoute.GetCoordinatesAtDistance(distance); }
        /// <summary>
        /// Cities are compared with ==, which is reference equality for interface-typed values. The
        /// start is at distance 0 and the destination at the full surface distance. Any other city
        /// gets float.MaxValue, meaning it is never reached.
        /// </summary>
        public float DistanceRequiredToHit(ICityInfo city)
        {
            if(city == startCity) return 0;
            if (city == destinationCity) return surfaceDistance;
            return float.MaxValue;
        }
        public float HeadingDirectionAtDistance(float distanceCovered) { return _interCityRoute.HeadingDirectionAtDistance(distanceCovered); }

        public ReadOnlyCollection<InterCityRoute> interCityRoutes { get { return new List<InterCityRoute>() { _interCityRoute }.AsReadOnly(); } }
        public IEnumerable<RouteSectionData> routeSectionDatas { get { return null; } }

        /// <summary>
        /// The journey has no timetable, so there is no content day, no city to hit and no time to
        /// reach a city.
        /// </summary>
        public Utils.Time TimeOfContentOnDay(int dayNumber) { return Utils.Time.maxValue; }
        public ICityInfo CityToHitOnDay(int dayNumber) { return null; }
        public Utils.Time TimeToHitCityFromJourneyStart(ICityInfo city) { return null; }

        public bool unspecificallyNamed { get { return false; } }
        public bool notClued { get { return false; } }
        public int numCompletionsNeededToUnlock { get { return 0; } }
        public bool existsInPlaythrough { get { return false; } }

        public string unlockVariable { get { return null; } }
        public string lockVariable { get { return null; } }
        public string listedInTimetableVariable { get { return null; } }
        public string bribeFreeVariable { get { return null; } }
        public string makeFreeVariable { get { return null; } }

        public string storyKnot { get { return null; } }
        public string departKnot { get { return null; } }

        public bool providesNewspaper { get { return false; } }

        public int speed { get { return 0; } }

        public bool isFast { get { return false; } }
        public bool isSlow { get { return false; } }
        public bool hasLimitedLuggage { get { return false; } }
        public bool isRoughGoing { get { return false; } }
        public bool isCustom { get { return true; } }

        public MoneyValue pricePerDay { get { return MoneyValue.zero; } }
        public bool isCheap { get { return false; } }
        public bool isExpensive { get { return false; } }

        public string SubstituteWord(string substitutedWord) { return substitutedWord; }

        public IList<Vector2> journeyPoints { get { return _interCityRoute.routePoints; } }

        private static IJourneyData journeyData { get { return Static.journeyData; } }
        /// <summary>
        /// Null whenever Static.journeyData is null, which is why the factory checks before
        /// registering.
        /// </summary>
        private static ICustomJourneyInfosMutable customJourneys { get { return journeyData != null ? journeyData.customJourneysMutable : null; } }
    }
}
