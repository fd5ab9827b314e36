using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using GameData;
using UnityEngine;

namespace GameResources.MapData {

    [JsonObject(MemberSerialization.OptIn)]
    public struct RouteSectionData {
        [JsonProperty]
        private string _routeSectionName;
        [JsonProperty]
        private float _surfaceDistance;

        public RouteSectionData(string routeSectionName, float surfaceDistance) {
            _routeSectionName = routeSectionName;
            _surfaceDistance = surfaceDistance;
        }

        public string routeSectionName {
            get { return _routeSectionName; }
        }

        public float surfaceDistance {
            get { return _surfaceDistance; }
        }
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class InterCityRoute {
        private ICityInfo m_startCity;
        private ICityInfo m_endCity;

        [JsonProperty]
        private string startCityName {
            get { return m_startCity.name; }
            // Deserialization sets the cities by name through the global map data, which must
            // already hold these cities.
            set { m_startCity = mapData.cities[value]; }
        }

        [JsonProperty]
        private string endCityName {
            get { return m_endCity.name; }
            set { m_endCity = mapData.cities[value]; }
        }
        
        [JsonProperty]
        private List<Vector2> m_routePoints = new List<Vector2>();

        [JsonProperty]
        private int m_numExplicitRoutePoints;

        [JsonProperty]
        private bool m_hasImplicitJoin;
        
        [JsonProperty]
        private float m_surfaceDistance;

        [JsonProperty]
        private IList<RouteSectionData> _routeSectionDatas = new List<RouteSectionData>();


        public InterCityRoute() {}
        public InterCityRoute(ICityInfo startCity) {
            m_startCity = startCity;
        }


        public ICityInfo startCity {
            get { return m_startCity; }
        }

        public ICityInfo endCity {
            get { return m_endCity; }
        }

        public ReadOnlyCollection<Vector2> routePoints {
            // Never returns null; a missing list reads as empty.
            get { return m_routePoints != null ? m_routePoints.AsReadOnly() : (new List<Vector2>()).AsReadOnly(); }
        }

        public IList<RouteSectionData> routeSectionDatas {
            get { return _routeSectionDatas.AsReadOnly(); }
        }

        public int numExplicitRoutePoints {
            get { return m_numExplicitRoutePoints; }
        }

        public bool hasImplicitJoin {
            get { return m_hasImplicitJoin; }
        }

        public bool isCompleteRoute {
            // The end city is only set by CompleteRoute, so a route still being built reports
            // incomplete.
            get { return endCity != null; }
        }

        public float surfaceDistance {
            get { return m_surfaceDistance; }
        }

        /// <summary>
        /// Returns the coordinates interpolated between route points according to the actual surface distance through which the person has travelled.
        /// </summary>
        public Vector2 GetCoordinatesAtDistance(float distance) {
            Vector2 startCoord;
            Vector2 endCoord;
            float lerpParam;
            lerpParam = CalcCoordinatePairAtDistance(distance, out startCoord, out endCoord);
            float surfaceDistanceBetweenRoutePoints = GlobeMaths.SurfaceDistanceBetweenCoordinates(startCoord, endCoord);

            if (surfaceDistanceBetweenRoutePoints > 0f) {
                // lerpParam is a distance along the segment, so it is divided by the segment
                // length to get a 0 to 1 fraction.
                return GlobeMaths.LerpCoordinates(startCoord, endCoord, lerpParam/surfaceDistanceBetweenRoutePoints);
            } else {
                // A zero-length segment has no fraction to take, so its end point is returned.
                return endCoord;
            }
        }


        /// <summary>
        /// Returns the heading as defined by a particular route position (according to surface distance).
        /// </summary>
        /// <param name="distance">
        /// A <see cref="System.Single"/>
        /// </param>
        public float HeadingDirectionAtDistance(float distance) {
            Vector2 startCoord;
            Vector2 endCoord;
            CalcCoordinatePairAtDistance(distance, out startCoord, out endCoord);
            
            Vector2 displacement = endCoord - startCoord;
            // The arguments are (x, y) rather than (y, x), so 0 means +y and the angle grows
            // toward +x, in radians.
            return Mathf.Atan2(displacement.x, displacement.y);
        }


        public void AddRoutePoint(Vector2 point) {
            m_routePoints.Add(point);
            // The first point adds no distance; each later point adds its surface distance from
            // the previous point.
            if (m_routePoints.Count > 1) {
                Vector2 previousPoint = m_routePoints[m_routePoints.Count - 2];
                m_surfaceDistance += GlobeMaths.SurfaceDistanceBetweenCoordinates(previousPoint, point);
            }
        }


        public void AddRouteSectionPoints(string routeSectionName, Vector2[] points) {
            float startSurfaceDistance = this.surfaceDistance;
            foreach (Vector2 point in points) {
                AddRoutePoint(point);
            }
            float endSurfaceDistance = this.surfaceDistance;
            // The section length is measured as the change in the route's running total.
            float sectionSurfaceDistance = endSurfaceDistance - startSurfaceDistance;

            _routeSectionDatas.Add(new RouteSectionData(routeSectionName, sectionSurfaceDistance));
        }


        public void CompleteRoute(ICityInfo endCity, bool addImplicitJoin) {
            // Recorded before any implicit join points are added, so it counts only points given
            // explicitly, minus one. Empty routes give 0.
            m_numExplicitRoutePoints = Math.Max(0, routePoints.Count - 1);
            m_hasImplicitJoin = addImplicitJoin;
            if (addImplicitJoin) {
                AddImplicitJoinPoints(endCity);
            }
            else {
                m_endCity = endCity;
            }
        }


        public InterCityRoute GetReversedRoute() {
            // The reversed route is rebuilt point by point so its surface distance is recomputed,
            // but section data is not carried over.
            InterCityRoute reversedRoute = new InterCityRoute(endCity);

            for (int index = routePoints.Count - 1; index >= 0; index--) {
                reversedRoute.AddRoutePoint(routePoints[index]);
            }
            reversedRoute.CompleteRoute(startCity, false);

            return reversedRoute;
        }


        public bool IsAlternativeRouteBetter(InterCityRoute alternativeRoute) {
            return false;
        }


        private void AddImplicitJoinPoints(ICityInfo endCity) {

            // Direct line segment between start and end points as specified
            if (routePoints.Count == 0) {
                this.AddRoutePoint(startCity.location);
            }
            float startSurfaceDistance = this.surfaceDistance;
            this.AddRoutePoint(endCity.location);
            float endSurfaceDistance = this.surfaceDistance;
            float sectionSurfaceDistance = endSurfaceDistance - startSurfaceDistance;

            // If no route points, we have a completely fake city, so no city joinString. Otherwise only the destination city has
            // one so that there is room for different segments to occupy the start position and also for total overlaps of routes
            // like Calcutta 89 and Calcutta 90.
            string routeSectionName = (this.routePoints.Count == 2 ? startCity.name + "_" : "_") + endCity.name;

            _routeSectionDatas.Add(new RouteSectionData(routeSectionName, sectionSurfaceDistance));
            m_endCity = endCity;
        }


        /// <summary>
        /// Finds the the pair of coordinates either size (inclusive) of the surface distance given.
        /// Return the interpolation parameter to take account of partial use of two coordinates.
        /// </summary>
        /// <param name="distance">
        /// A <see cref="System.Single"/>
        /// </param>
        /// <param name="startCoord">
        /// The left <see cref="Vector2"/>. Undefined if there were no routePoints for the route.
        /// </param>
        /// <param name="endCoord">
        /// The right <see cref="Vector2"/>. Undefined if there were no routePoints for the route.
        /// </param>
        /// <returns>
        /// A <see cref="System.Single"/>
        /// </returns>
        private float CalcCoordinatePairAtDistance(float distance, out Vector2 startCoord, out Vector2 endCoord) {
            ReadOnlyCollection<Vector2> routePoints = this.routePoints;
            int numRoutePoints = routePoints.Count;
            float distanceLeftInterpolant = 0f;
            // Throws on a route with no points, so the -1 result below is only reached with
            // exactly one point.
            Vector2 leftCoords = routePoints[0];

            for (int index = 1 ; index < numRoutePoints ; index++) {
                Vector2 rightCoords = routePoints[index];
                float surfaceDistanceBetweenRoutePoints = GlobeMaths.SurfaceDistanceBetweenCoordinates(leftCoords, rightCoords);
                float distanceRightInterpolant = distanceLeftInterpolant + surfaceDistanceBetweenRoutePoints;

                // The last segment is always chosen, so distances past the end clamp onto the
                // final point.
                if (distanceRightInterpolant >= distance || index == numRoutePoints - 1) {
                    startCoord = leftCoords;
                    endCoord = rightCoords;
                    // Clamped to the segment, so a negative distance gives 0 and too large a
                    // distance gives the full segment length.
                    return Mathf.Clamp(distance - distanceLeftInterpolant, 0f, surfaceDistanceBetweenRoutePoints);
                }

                distanceLeftInterpolant = distanceRightInterpolant;
                leftCoords = rightCoords;
            }

            // Signal that no points were found with negative length.
            startCoord = Vector2.zero;
            endCoord = Vector2.zero;
            return -1f;
        }


        private static IMapData mapData {
            get { return Static.mapData; }
        }
    }
}
