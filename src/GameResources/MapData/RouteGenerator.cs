/*
 * Loads named route sections from JSON, each a polyline of points running from a start waypoint to
 * an end waypoint, and indexes them by start waypoint while recording each waypoint's position. To
 * route between two cities it runs an A* search over waypoint names in both directions and keeps
 * the result with fewer points. It then stitches the chosen sections' points into an
 * InterCityRoute. The search steps onto a city waypoint only when that city is the destination. If
 * neither direction finds a route, a fallback route is built from the start city's location.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using static Utils.Algorithms;
using UnityEngine;

namespace GameResources.MapData
{
    public class RouteGenerator
    {
        private struct WaypointSearchStackInfo
        {
            public const int kNewSearchIndex = -1;

            public string waypointName;
            public RouteSection routeSection;
            public float totalRouteLength;
            public int currSearchIndex;

            public WaypointSearchStackInfo ( string waypointName )
            {
                this.waypointName = waypointName;
                routeSection = null;
                totalRouteLength = 0;
                currSearchIndex = kNewSearchIndex;
            }

            public WaypointSearchStackInfo ( RouteSection routeSection, float prevRouteLength )
            {
                waypointName = routeSection.endWaypointName;
                this.routeSection = routeSection;
                totalRouteLength = prevRouteLength + routeSection.surfaceLength;
                currSearchIndex = kNewSearchIndex;
            }
        }


        /// <summary>
        /// One directed section as loaded: its points run from startWaypointName's position to
        /// endWaypointName's, and surfaceLength is fixed when the section is built.
        /// </summary>
        private class RouteSection
        {
            public string name;

            public string startWaypointName;
            public string endWaypointName;

            public List<Vector2> pointArray = new List<Vector2>();
            public float surfaceLength;

            /// <summary>
            /// Reads both waypoint names and a '#'-separated point string, parses the points in
            /// order, then measures the finished polyline.
            /// </summary>
            public RouteSection ( JToken routeSectionData, string name, Utils.ReadOnlyDictionary<string, ICityInfo> cities )
            {
                this.name = name;
                startWaypointName = routeSectionData["startWaypointName"].ToObject<string>();
                endWaypointName = routeSectionData["endWaypointName"].ToObject<string>();
                string pointArrayString = routeSectionData["pointArrayString"].ToObject<string>();
                string[] pointStrings = pointArrayString.Split ( new char[] { '#' } );
                foreach ( string pointString in pointStrings )
                {
                    // Each point must be written as {x, y}, with unsigned decimal numbers and
                    // optional spaces or tabs after the comma; a point that doesn't match makes
                    // the float.Parse calls below throw, so one bad point stops the whole load.
                    Match match = Regex.Match ( pointString, "^\\{([0-9.]+),[ \\t]*([0-9.]+)\\}$" );
                    string x = match.Groups[1].Value;
                    string y = match.Groups[2].Value;
                    // Invariant culture keeps '.' as the decimal separator whatever the device
                    // locale.
                    float fx = float.Parse ( x, CultureInfo.InvariantCulture );
                    float fy = float.Parse ( y, CultureInfo.InvariantCulture );
                    pointArray.Add ( new Vector2 ( fx, fy ) );
                }
                surfaceLength = CalculateRouteSectionLength();
            }

            private RouteSection( string name )
            {
                this.name = name;
            }

            public Vector2 startPoint { get { return pointArray[0]; } }

            public Vector2 endPoint { get { return pointArray[pointArray.Count - 1]; } }

            public RouteSection CreateReverseRoute()
            {
                RouteSection newRoute = new RouteSection( name + "(reversed)" );
                newRoute.startWaypointName = endWaypointName;
                newRoute.endWaypointName = startWaypointName;
                newRoute.pointArray = new List<Vector2>( pointArray );
                newRoute.pointArray.Reverse();
                newRoute.surfaceLength = surfaceLength;
                return newRoute;
            }

            /// <summary>
            /// Sums the surface distance between each pair of neighbouring points, so points A, B,
            /// C give d(A,B) + d(B,C); a section with a single point has length 0.
            /// </summary>
            private float CalculateRouteSectionLength()
            {
                float totalLength = 0;
                for ( int i = 1; i < pointArray.Count; ++i )
                {
                    Vector2 prevPointLocation = pointArray[i - 1];
                    Vector2 pointLocation = pointArray[i];
                    totalLength += GlobeMaths.SurfaceDistanceBetweenCoordinates( prevPointLocation, pointLocation );
                }
                return totalLength;
            }
        }

        private Utils.ReadOnlyDictionary<string, ICityInfo> m_cities;

        /// <summary>
        /// Outgoing sections for each start waypoint name, in the order they were added; a section
        /// can only be followed in the direction it was defined.
        /// </summary>
        private Dictionary<string, ReadOnlyCollection<RouteSection>> m_routeSectionsByStartWaypoint = new Dictionary<string, ReadOnlyCollection<RouteSection>>();
        /// <summary>
        /// Position of each waypoint name, taken from the first or last point of the sections that
        /// touch it.
        /// </summary>
        private Dictionary<string, Vector2> m_waypointLocations = new Dictionary<string, Vector2>();

        public RouteGenerator( JToken routeData, Utils.ReadOnlyDictionary<string, ICityInfo> cities )
        {
            m_cities = cities;

            JToken routeSections = routeData["routeSections"];
            // routeSections must be a JSON object whose property names become section names; any
            // other token type gives null here and the loop fails.
            JObject theData = routeSections as JObject;
            foreach ( KeyValuePair<string, JToken> dataPair in theData )
            {
                RouteSection nextRouteSection = new RouteSection( dataPair.Value, dataPair.Key, cities );
                AddRouteSection( nextRouteSection );
            }
        }


        ///
        /// Generate a route from a source city to a destination city. If there is a route defined between
        /// the two, then this will be returned, otherwise it will attempt to create one.
        ///
        public InterCityRoute GenerateRouteBetweenCities( ICityInfo startCity, ICityInfo endCity )
        {
            // Explicit routes are tried first. The fallback holds only the start city's location
            // before it is completed at endCity, and it passes true where explicit routes pass
            // false.
            InterCityRoute route = GenerateExplicitlyDefinedRouteBetweenCities(startCity, endCity, true);
            if ( route == null )
            {
                route = new InterCityRoute(startCity);
                route.AddRoutePoint(startCity.location);
                route.CompleteRoute(endCity, true);
            }
            return route;
        }


        /// This function should attempt to find a route made up of terminal routes we have defined. If it cannot find such
        /// a route it should return null.

        /// It searches in both directions between the two cities, and uses whichever route has fewer points.

        public InterCityRoute GenerateExplicitlyDefinedRouteBetweenCities( ICityInfo startCity, ICityInfo endCity, bool stopAtCities )
        {
            // Both directions are searched because sections are directed, so a route may exist
            // only from endCity to startCity.
            InterCityRoute routeUp = GenerateExplicitlyDefinedRouteBetweenCities_OneWay(startCity, endCity, stopAtCities);
            InterCityRoute routeDown = GenerateExplicitlyDefinedRouteBetweenCities_OneWay(endCity, startCity, stopAtCities);
            // If there is no reverse route, routeUp is returned, even when it is null. If routeUp
            // has no more points than routeDown, routeUp wins, so ties favour the forward route.
            // Otherwise, including when routeUp is null, routeDown is reversed to start at
            // startCity; for example, 40 forward points against 35 gives the reversed down route.
            if (null == routeDown)
            {
                return routeUp;
            }
            else if (routeUp != null && routeUp.routePoints.Count <= routeDown.routePoints.Count)
            {
                return routeUp;
            }
            else
            {
                return routeDown.GetReversedRoute();
            }
        }

        private InterCityRoute GenerateExplicitlyDefinedRouteBetweenCities_OneWay( ICityInfo startCity, ICityInfo endCity, bool stopAtCities )
        {
            List<string> waypointList = null;
            // Both cities must be known waypoints, meaning some section starts or ends at a
            // waypoint with the city's name; otherwise waypointList stays null and the method
            // returns null.
            if ( m_waypointLocations.ContainsKey( startCity.name ) && m_waypointLocations.ContainsKey( endCity.name ) )
            {
                AStar<string>.LazyGraph graph = new AStar<string>.LazyGraph();
                string endCityName = endCity.name;
                Vector2 endCityLocation = endCity.location;
                // The estimate ignores toElement and measures the straight Vector2 distance from
                // the waypoint's stored position to the end city's location, while the actual
                // costs are section surface lengths.
                graph.getLowestCostEstimateForMovementBetweenElementsFunc = ( fromElement, toElement ) =>
                {
                    Vector2 fromElementLocation = m_waypointLocations[fromElement];
                    return ( fromElementLocation - endCityLocation ).magnitude;
                };
                // Only called for pairs that the neighbour function produced, so a section between
                // them exists; if several sections join the same two waypoints, the first one
                // added is costed.
                graph.getActualCostForMovementBetweenElementsFunc = ( fromWaypoint, toWaypoint ) =>
                {
                    RouteSection routeSection = GetRouteSectionBetweenWaypoints( fromWaypoint, toWaypoint );
                    return routeSection.surfaceLength;
                };
                graph.getElementsConnectedToElementFunc = (fromWaypoint) =>
                {
                    List<string> connectionStack = new List<string>();
                    ReadOnlyCollection<RouteSection> routeSections = GetRouteSectionsFromWaypoint(fromWaypoint);
                    if(routeSections != null)
                    {
                        foreach (var section in routeSections)
                        {
                            // Don't follow route sections that end at cities other than our destination.
                            string endWaypoint = section.endWaypointName;
                            // Example: searching from A to C, a section from A to city B is
                            // skipped while a section from A to plain waypoint W is kept, so
                            // routes never pass through an intermediate city.
                            if (endWaypoint == endCityName || !m_cities.ContainsKey(endWaypoint))
                            {
                                connectionStack.Add(section.endWaypointName);
                            }
                        }
                    }
                    return connectionStack;
                };

                AStar<string> astar = new AStar<string>( graph );
                // When Calculate returns null, waypointList stays null and the method returns null
                // below.
                waypointList = astar.Calculate( startCity.name, endCity.name );
            }

            if ( waypointList != null )
            {
                InterCityRoute newRoute = new InterCityRoute( startCity );
                // Starting at i = 1 walks consecutive waypoint pairs, so [A, W, C] appends the
                // points of section A to W and then W to C, each under its section's name.
                for ( int i = 1, len = waypointList.Count; i < len; ++i )
                {
                    string waypointA = waypointList[i - 1];
                    string waypointB = waypointList[i];
                    RouteSection routeSection = GetRouteSectionBetweenWaypoints ( waypointA, waypointB );
                    newRoute.AddRouteSectionPoints ( routeSection.name, routeSection.pointArray.ToArray() );
                }
                newRoute.CompleteRoute ( endCity, false );
                return newRoute;
            }
            return null;
        }

        private static bool SearchStackContainsWaypoint ( string waypointName, List<WaypointSearchStackInfo> searchStack )
        {
            foreach ( WaypointSearchStackInfo searchState in searchStack )
            {
                if ( searchState.waypointName == waypointName ) return true;
            }
            return false;
        }

        /// <summary>
        /// The read-only lists are never changed in place; adding a section under an existing start
        /// waypoint builds a new list of the old sections plus this one and replaces the entry,
        /// keeping load order.
        /// </summary>
        private void AddRouteSection ( RouteSection currSection )
        {
            // Create a list of route sections for this start waypoint if there isn't one already, otherwise
            // add this RouteSection to the existing list.
            string routeStartPt = currSection.startWaypointName;
            if ( !m_routeSectionsByStartWaypoint.ContainsKey( routeStartPt ) )
            {
                m_routeSectionsByStartWaypoint[routeStartPt] = new List<RouteSection>() {currSection}.AsReadOnly();
            }
            else
            {
                List<RouteSection> routeSectionList = new List<RouteSection>( m_routeSectionsByStartWaypoint[routeStartPt] );
                routeSectionList.Add( currSection );
                m_routeSectionsByStartWaypoint[routeStartPt] = routeSectionList.AsReadOnly();
            }

            // A waypoint touched by several sections keeps the position from whichever of them was
            // added last.
            AddWaypoint( currSection.startWaypointName, currSection.startPoint );
            AddWaypoint( currSection.endWaypointName, currSection.endPoint );
        }

        private void AddWaypoint ( string waypointName, Vector2 waypointPos )
        {
            // Will overwrite previous entries.
            m_waypointLocations[waypointName] = waypointPos;
        }

        /// <summary>
        /// Returns null rather than an empty collection when no section starts at the waypoint, so
        /// callers check for null.
        /// </summary>
        private ReadOnlyCollection<RouteSection> GetRouteSectionsFromWaypoint ( string waypoint )
        {
            ReadOnlyCollection<RouteSection> sectionsFromWaypoint = null;
            m_routeSectionsByStartWaypoint.TryGetValue( waypoint, out sectionsFromWaypoint );
            return sectionsFromWaypoint;
        }

        /// <summary>
        /// Scans the start waypoint's sections in order and returns the first whose end matches;
        /// returns null when the start waypoint is unknown or no section reaches endWaypoint.
        /// </summary>
        private RouteSection GetRouteSectionBetweenWaypoints ( string startWaypoint, string endWaypoint )
        {
            ReadOnlyCollection<RouteSection> sections = GetRouteSectionsFromWaypoint( startWaypoint );
            if ( sections != null )
            {
                foreach ( RouteSection section in sections )
                {
                    if ( section.endWaypointName == endWaypoint )
                    {
                        return section;
                    }
                }
            }
            return null;
        }
    }
}
