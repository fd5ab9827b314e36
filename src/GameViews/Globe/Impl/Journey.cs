/*
 * Draws one journey on the globe as a thin ribbon mesh and recolours it every frame from state
 * flags set on it from outside. At Start the journey's inter-city routes are flattened into one
 * list of route points carrying cumulative distances, each point becomes two vertices,
 * neighbouring pairs are stitched into triangles, and the mesh is recentred so the object's
 * transform carries its position. Each Update derives a colour, a discovered and a travelled
 * proportion and a render queue from the flags, and SetMaterialProperties then either reuses a
 * shared preset material or keeps a per-instance copy. journeyInfo must be assigned before Start
 * runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;
using GameData.Journeys;

namespace GameViews.Globe.Impl {

public class Journey : MonoBehaviour, IJourneyMutable {

    public JourneyManager     owner;

    /// <summary>
    /// Colours for each display state; Update picks one of them as the shader's _DiscoveredColor,
    /// and SetMaterialProperties compares against them to decide whether a shared preset material
    /// fits.
    /// </summary>
    public Color discoveredColor;
    public Color ghostColor;
    public Color selectedGhostColor;
    public Color selectedGhostGroupColor;
    public Color availableNowColor;
    public Color availableLaterColor;
    public Color selectedNowColor;
    public Color selectedLaterColor;
    public Color projectedRouteNowColor;
    public Color projectedRouteLaterColor;

    /// <summary>
    /// Route data the mesh is built from at Start; its surfaceDistance is the denominator for every
    /// proportion and texture coordinate below.
    /// </summary>
    public IJourneyInfo journeyInfo { get; set; }
    /// <summary>
    /// Display-state flags written from outside; Update and renderQueueOffset test them in a fixed
    /// priority order, so several can be true at once without conflict.
    /// </summary>
    public bool isGhost { get; set; }
    public bool isSelectedGhost { get; set; }
    public bool isSelectedGhostGroup { get; set; }
    public bool isAvailable { get; set; }
    public bool isAvailableNow { get; set; }
    public bool isSelectedJourney { get; set; }
    public bool isPartOfProjectedJourney { get; set; }


    /// <summary>
    /// Distances along the journey, in the same units as journeyInfo.surfaceDistance, which Update
    /// divides into proportions for the shader.
    /// </summary>
    public float discoveredDistance {
        get { return _discoveredDistance; }
        set { _discoveredDistance = value; }
    }

    public float travelledDistance {
        get { return _travelledDistance; }
        set { _travelledDistance = value; }
    }

    private float _discoveredDistance;
    private float _travelledDistance;

    private void Awake() {
        m_renderer = GetComponent<Renderer>();
        m_meshRenderer = GetComponent<MeshRenderer>();

        // Puts every journey on its own sorting layer, named "Journey".
        m_meshRenderer.sortingLayerName = "Journey";
    }

    private void Start() {
        // Runs in Start rather than Awake, so the code that creates this component has time to
        // assign journeyInfo first.
        BuildJourneyFromData();
    }

    private void Update() {
        // Defaults to fully discovered; only the selected-ghost, ghost and plain branches below
        // replace it with a partial proportion, e.g. discoveredDistance 0.3 over a total of 1.2
        // gives 0.25.
        float     discoveredProportion = 1.0f;
        Color     discoveredColor      = this.discoveredColor;
        float     totalJourneyDistance = journeyInfo != null ? journeyInfo.surfaceDistance : 0.0f;

        // Colour priority: selected journey, then selected ghost, then projected route, then
        // available, then ghost, then the plain discovered colour.
        if (isSelectedJourney) {
            if (isAvailableNow) {
                discoveredColor = selectedNowColor;
            } else {
                discoveredColor = selectedLaterColor;
            }
        } else if (isSelectedGhost) {
            discoveredColor = selectedGhostColor;
            discoveredProportion = discoveredDistance / totalJourneyDistance;
        } else if (isPartOfProjectedJourney) {
            if (isAvailableNow) {
                discoveredColor = projectedRouteNowColor;
            } else {
                discoveredColor = projectedRouteLaterColor;
            }
        } else if (isAvailable) {
            if (isAvailableNow) {
                discoveredColor = availableNowColor;
            } else {
                discoveredColor = availableLaterColor;
            }
        } else if (isGhost) {
            discoveredColor = ghostColor;
            discoveredProportion = discoveredDistance / totalJourneyDistance;
        } else {
            discoveredProportion = discoveredDistance / totalJourneyDistance;
        }

        // A selected ghost never shows travelled progress; every other state shows
        // travelledDistance as a share of the total.
        float travelledProportion = isSelectedGhost ? 0.0f : travelledDistance / totalJourneyDistance;
        int     renderQueueOffset   = this.renderQueueOffset;

        // Assigns and tests in one step: the renderer is switched off whenever nothing is
        // discovered, and the material is only touched while it is visible.
        if (m_meshRenderer.enabled = discoveredProportion > 0.0f) {
            SetMaterialProperties(discoveredProportion, travelledProportion, discoveredColor, renderQueueOffset);
        }
    }

    /// <summary>
    /// Render queue for the current state; a higher queue is drawn later, so selected and projected
    /// journeys draw over available, travelled, ghost and plain ones. The priority differs from
    /// Update's colour order: selected ghosts and ghost groups come first here.
    /// </summary>
    private int renderQueueOffset {
        get {
            int     renderQueueOffset;

            if (isSelectedGhost || isSelectedGhostGroup) {
                renderQueueOffset = kSelectedGhostRenderQueueOffset;
            } else if (isPartOfProjectedJourney) {
                if (isAvailableNow) {
                    renderQueueOffset = kProjectedNowRenderQueueOffset;
                } else {
                    renderQueueOffset = kProjectedLaterRenderQueueOffset;
                }
            } else if (isSelectedJourney) {
                if (isAvailableNow) {
                    renderQueueOffset = kSelectedNowRenderQueueOffset;
                } else {
                    renderQueueOffset = kSelectedLaterRenderQueueOffset;
                }
            } else if (isAvailable) {
                if (isAvailableNow) {
                    renderQueueOffset = kAvailableNowRenderQueueOffset;
                } else {
                    renderQueueOffset = kAvailableLaterRenderQueueOffset;
                }
            } else if (travelledDistance > 0.0f) {
                renderQueueOffset = kTravelledRenderQueueOffset;
            } else if (isGhost) {
                renderQueueOffset = kGhostRenderQueueOffset;
            } else {
                renderQueueOffset = kDiscoveredRenderQueueOffset;
            }

            // With no journeyInfo the plain discovered queue is forced; custom journeys are
            // shifted past the standard range, e.g. an available-now custom journey with nameIndex
            // 2 gets 2007 + 10 + 2 = 2019.
            if (journeyInfo == null) {
                renderQueueOffset = kDiscoveredRenderQueueOffset;
            } else if (journeyInfo.isCustom) {
                renderQueueOffset += 10 + (int)((journeyInfo as ICustomJourneyInfo).nameIndex);
            }

            return renderQueueOffset;
        }
    }

    private void BuildJourneyFromData() {
        MeshFilter     meshFilter = GetComponent<MeshFilter>();
        // Each journey gets its own new Mesh, assigned to this object's MeshFilter.
        Mesh               mesh       = new Mesh();

        meshFilter.mesh = mesh;

        List<RoutePoint> routePoints  = BuildRoutePointsFromJourneyInfo(journeyInfo);
        GeometryBuildData   geom          = BuildGeometryDataFromRoutePoints(routePoints);
        // WriteToMesh moves the vertices to be relative to a point near the route and returns that
        // offset, which is applied to the transform so the ribbon still appears in the same place.
        Transform3           journeyModel  = geom.WriteToMesh(mesh);

        transform.localPosition = journeyModel.translation;
        transform.localRotation = journeyModel.rotation;
    }

    /// <summary>
    /// Concatenates every inter-city route into one list whose distances run continuously from the
    /// journey start, because distanceToRoute is the sum of the surface distances of the earlier
    /// routes. With no routes it returns null.
    /// </summary>
    private static List<RoutePoint> BuildRoutePointsFromJourneyInfo(IJourneyInfo journeyInfo) {
        ReadOnlyCollection<InterCityRoute> routes           = journeyInfo.interCityRoutes;
        float                         distanceToRoute  = 0.0f;
        List<RoutePoint>                 routePoints      = null;

        foreach (InterCityRoute currRoute in routes) {
            List<RoutePoint>     thisBunchOfPoints = BuildRouteCoordList(currRoute, distanceToRoute);

            if (routePoints == null) {
                routePoints = thisBunchOfPoints;
            } else {
                // The previous route's last point is dropped before appending, so the junction
                // appears once, as the first point of the next route with its distance of
                // distanceToRoute.
                routePoints.RemoveAt(routePoints.Count - 1);
                routePoints.AddRange(thisBunchOfPoints);
            }

            distanceToRoute += currRoute.surfaceDistance;
        }

        return routePoints;
    }

    /// <summary>
    /// Returns the route's coordinates, each tagged with its distance from the journey start, and
    /// inserts interpolated points on long segments. For a segment n steps of
    /// kRoutePointMaxSubdivideDistance long (rounded up), points at u = j / n for j from 1 to n - 2
    /// are added, then the end point; e.g. a 0.007 segment gives n = 4, adding points at 0.25 and
    /// 0.5 and then the end.
    /// </summary>
    private static List<RoutePoint> BuildRouteCoordList(InterCityRoute currRoute, float distanceToRoute) {
        ReadOnlyCollection<Vector2>   routePointCoords   = currRoute.routePoints;
        int                     numRouteCoords       = routePointCoords.Count;
        List<RoutePoint>           coords               = new List<RoutePoint>();

        // Reads index 0 directly, so every route needs at least one coordinate.
        Vector2    startCoord           = routePointCoords[0];
        coords.Add(new RoutePoint(startCoord, distanceToRoute));

        float       distanceAlongRoute  = distanceToRoute;

        for (int i = 1; i < numRouteCoords; ++i) {
            Vector2    endCoord        = routePointCoords[i];
            float           pointsDistance  = GlobeMaths.SurfaceDistanceBetweenCoordinates(startCoord, endCoord);
            int             thisNumSubdivs  = Mathf.CeilToInt(pointsDistance / kRoutePointMaxSubdivideDistance);
            float           numSubdivsf     = (float)thisNumSubdivs;

            for (int j = 1; j < thisNumSubdivs - 1; ++j) {
                float           u               = ((float)j) / numSubdivsf;
                float           distance        = distanceAlongRoute + (u * pointsDistance);
                Vector2         coord           = GlobeMaths.LerpCoordinates(startCoord, endCoord, u);

                coords.Add(new RoutePoint(coord, distance));
            }

            coords.Add(new RoutePoint(endCoord, distanceAlongRoute + pointsDistance));

            // Distances are summed from the segment lengths here rather than taken from
            // currRoute.surfaceDistance.
            distanceAlongRoute += pointsDistance;
            startCoord = endCoord;
        }

        return coords;
    }

    /// <summary>
    /// Builds the ribbon: two vertices per route point, and after each point from the second on,
    /// two triangles joining it to the point before.
    /// </summary>
    private GeometryBuildData BuildGeometryDataFromRoutePoints(List<RoutePoint> routePoints) {
        int     numRoutePoints     = routePoints.Count;
        var     geom               = new GeometryBuildData();

        Vector3[]  routeDirections    = CalculateRoutePointDirections(routePoints);

        AddVertsForPoint(geom, routePoints[0], routeDirections[0]);

        for (int i = 1; i < numRoutePoints; ++i) {
            AddVertsForPoint(geom, routePoints[i], routeDirections[i]);
            AddTrianglesForSection(geom);
        }

        return geom;
    }

    /// <summary>
    /// Direction of travel at each point, in world space. The first point faces the next one, each
    /// interior point uses the half-way slerp of its incoming and outgoing segment directions so
    /// the ribbon bends smoothly, and the last point reuses the final segment's direction. Reading
    /// index i + 1 at i == 0 means the list must hold at least two points.
    /// </summary>
    private static Vector3[] CalculateRoutePointDirections(List<RoutePoint> routePoints) {
        int numRoutePoints  = routePoints.Count;
        Vector3[]  routeDirections = new Vector3[routePoints.Count];
        int        endIndex        = numRoutePoints - 1;
        Vector3    lastDirection   = Vector3.forward;

        for (int i = 0; i <= endIndex; ++i) {
            Vector3    direction = new Vector3();

            if (i == 0) {
                Vector3    point1 = GlobeMaths.CoordinatesToWorld(routePoints[i].coord);
                Vector3 point2 = GlobeMaths.CoordinatesToWorld(routePoints[i+1].coord);

                direction       = (point2 - point1).normalized;
                routeDirections[i] = direction;
            } else if (i == endIndex) {
                routeDirections[i] = lastDirection;
                break;
            } else {
                Vector3    point1 = GlobeMaths.CoordinatesToWorld(routePoints[i].coord);
                Vector3 point2 = GlobeMaths.CoordinatesToWorld(routePoints[i + 1].coord);

                direction           = (point2 - point1).normalized;
                routeDirections[i]  = Vector3.Slerp(lastDirection, direction, 0.5f);
            }

            lastDirection = direction;
        }

        return routeDirections;
    }

    /// <summary>
    /// Places two vertices straddling the route point: the world position is used as the surface
    /// normal, and its cross product with the travel direction gives the sideways axis, so the
    /// ribbon is 2 × journeyLineHalfWidth wide and lies flat on the surface.
    /// </summary>
    private void AddVertsForPoint(GeometryBuildData geom, RoutePoint routePoint, Vector3 routeDirection) {
        Vector3    routePointWorldPos = GlobeMaths.CoordinatesToWorld(routePoint.coord);
        Vector3    normal             = routePointWorldPos;
        Vector3    tangent            = Vector3.Cross(routeDirection, normal).normalized;

        float       uCoord;

        // The u texture coordinate is the share of the journey reached at this point, clamped to
        // 0..1, which the shader compares with the discovered and travelled proportions. For a
        // zero-length journey the first vertex gets 0 and every later one gets 1.
        if (journeyInfo.surfaceDistance > 0.0f) {
            uCoord = Mathf.Clamp(routePoint.distanceAlongRoute / journeyInfo.surfaceDistance, 0.0f, 1.0f);
        } else {
            uCoord = geom.numVerts > 0 ? 1.0f : 0.0f;
        }

        Vector2    uvCoord            = new Vector2(uCoord, 0.0f);

        geom.AddVert(routePointWorldPos + journeyLineHalfWidth * tangent, normal,  tangent, uvCoord);
        // The second vertex stores the negated sideways axis as its tangent.
        geom.AddVert(routePointWorldPos - journeyLineHalfWidth * tangent, normal, -tangent, uvCoord);
    }

    /// <summary>
    /// Joins the two vertex pairs added last. With numVerts = 4 the indices are 0 and 1 for the
    /// earlier point and 2 and 3 for the newer one, giving triangles (0, 3, 1) and (0, 2, 3). It
    /// must follow the AddVertsForPoint call for the newer point.
    /// </summary>
    private static void AddTrianglesForSection(GeometryBuildData geom) {
        int near1 = geom.numVerts - 4;
        int near2 = near1;
        int far1  = near1 + 1;
        int far2  = near1 + 2;
        int far3  = near1 + 3;

        geom.AddTriangle(new GeometryBuildData.Triangle(near1, far3, far1));
        geom.AddTriangle(new GeometryBuildData.Triangle(near2, far2, far3));
    }

    /// <summary>
    /// Chooses between a shared preset material and a per-instance material. A preset is used only
    /// when the proportions are exactly 0, or exactly 1 and 0, or 1 and 1, and the colour and queue
    /// both equal one preset's values. Anything else, such as partial discovery, a selected journey
    /// (no preset exists) or a custom journey whose queue was shifted, goes to the custom path.
    /// </summary>
    private void SetMaterialProperties(float discoveredProportion, float travelledProportion, Color discoveredColor, int renderQueueOffset) {
        bool    isUndiscoveredJourney   = discoveredProportion == 0.0f;
        bool    isFullyDiscoveredJourney= discoveredProportion == 1.0f;
        bool    isUntravelledJourney    = travelledProportion == 0.0f;
        bool    isFullyTravelledJourney = travelledProportion == 1.0f;
        bool    isDiscoveredJourney     = isFullyDiscoveredJourney && isUntravelledJourney;
        bool    isTravelledJourney      = isFullyDiscoveredJourney && isFullyTravelledJourney;
        bool    foundStandardMaterial   = false;
        
        if (isUndiscoveredJourney) {
            // Clearing m_customMaterial whenever a preset is used means the next custom case
            // allocates a fresh copy instead of writing into a preset.
            m_renderer.material  = undiscoveredMaterial;
            m_customMaterial     = null;
            foundStandardMaterial   = true;
        }
        
        if (isDiscoveredJourney) {
            if (discoveredColor == this.discoveredColor && renderQueueOffset == kDiscoveredRenderQueueOffset) {
                m_renderer.material = discoveredMaterial;
                m_customMaterial    = null;
                foundStandardMaterial   = true;
            } else if (discoveredColor == this.ghostColor && renderQueueOffset == kGhostRenderQueueOffset) {
                m_renderer.material = ghostMaterial;
                m_customMaterial    = null;
                foundStandardMaterial   = true;
            } else if (discoveredColor == this.availableNowColor && renderQueueOffset == kAvailableNowRenderQueueOffset) {
                m_renderer.material = availableNowMaterial;
                m_customMaterial    = null;
                foundStandardMaterial   = true;
            } else if (discoveredColor == this.availableLaterColor && renderQueueOffset == kAvailableLaterRenderQueueOffset) {
                m_renderer.material = availableLaterMaterial;
                m_customMaterial    = null;
                foundStandardMaterial   = true;
            } else if (discoveredColor == this.projectedRouteLaterColor && renderQueueOffset == kProjectedLaterRenderQueueOffset) {
                m_renderer.material = projectedLaterMaterial;
                m_customMaterial    = null;
                foundStandardMaterial   = true;
            } else if (discoveredColor == this.projectedRouteNowColor && renderQueueOffset == kProjectedNowRenderQueueOffset) {
                m_renderer.material = projectedNowMaterial;
                m_customMaterial    = null;
                foundStandardMaterial   = true;
            } else if (discoveredColor == this.selectedGhostColor && renderQueueOffset == kSelectedGhostRenderQueueOffset) {
                m_renderer.material = selectedGhostMaterial;
                m_customMaterial    = null;
                foundStandardMaterial   = true;
            }
        } else if (isTravelledJourney && renderQueueOffset == kTravelledRenderQueueOffset) {
            m_renderer.material = travelledMaterial;
            m_customMaterial    = null;
            foundStandardMaterial   = true;
        }
        
        if (!foundStandardMaterial) {
            if (m_customMaterial == null) {
                // The copy is taken from whatever material the renderer currently shares, which
                // may be a preset set on an earlier frame; the four properties below are then
                // overwritten every frame.
                m_customMaterial    = new Material(m_renderer.sharedMaterial);
                m_renderer.material = m_customMaterial;
            }
            
            m_customMaterial.SetFloat("_DiscoveredProportion", discoveredProportion);
            m_customMaterial.SetFloat("_TravelledProportion", travelledProportion);
            m_customMaterial.SetColor("_DiscoveredColor", discoveredColor);
            // The value from renderQueueOffset is used directly as the queue, since the constants
            // already hold absolute values from 2003 up.
            m_customMaterial.renderQueue = renderQueueOffset;
        }
    }

    /// <summary>
    /// Presets are built lazily into static fields, so one material per state is shared by all
    /// Journey components. It is created from the base material and colours of whichever instance
    /// first asks for it.
    /// </summary>
    private Material undiscoveredMaterial {
        get {
            if (_undiscoveredMaterial == null) {
                _undiscoveredMaterial = new Material(m_renderer.sharedMaterial);

                _undiscoveredMaterial.SetFloat("_DiscoveredProportion", 0.0f);
                _undiscoveredMaterial.SetFloat("_TravelledProportion", 0.0f);
                _undiscoveredMaterial.SetColor("_DiscoveredColor", new Color(0.0f, 0.0f, 0.0f, 0.0f));
                _undiscoveredMaterial.renderQueue = 0;
            }

            return _undiscoveredMaterial;
        }
    }

    private Material discoveredMaterial {
        get {
            if (_discoveredMaterial == null) {
                _discoveredMaterial = new Material(m_renderer.sharedMaterial);

                _discoveredMaterial.SetFloat("_DiscoveredProportion", 1.0f);
                _discoveredMaterial.SetFloat("_TravelledProportion", 0.0f);
                _discoveredMaterial.SetColor("_DiscoveredColor", discoveredColor);
                _discoveredMaterial.renderQueue = kDiscoveredRenderQueueOffset;
            }

            return _discoveredMaterial;
        }
    }

    private Material ghostMaterial {
        get {
            if (_ghostMaterial == null) {
                _ghostMaterial = new Material(m_renderer.sharedMaterial);

                _ghostMaterial.SetFloat("_DiscoveredProportion", 1.0f);
                _ghostMaterial.SetFloat("_TravelledProportion", 0.0f);
                _ghostMaterial.SetColor("_DiscoveredColor", ghostColor);
                _ghostMaterial.renderQueue = kGhostRenderQueueOffset;
            }

            return _ghostMaterial;
        }
    }

    private Material travelledMaterial {
        get {
            if (_travelledMaterial == null) {
                _travelledMaterial = new Material(m_renderer.sharedMaterial);

                _travelledMaterial.SetFloat("_DiscoveredProportion", 1.0f);
                _travelledMaterial.SetFloat("_TravelledProportion", 1.0f);
                _travelledMaterial.SetColor("_DiscoveredColor", discoveredColor);
                _travelledMaterial.renderQueue = kTravelledRenderQueueOffset;
            }

            return _travelledMaterial;
        }
    }

    private Material projectedLaterMaterial {
        get {
            if (_projectedLaterMaterial == null) {
                _projectedLaterMaterial = new Material(m_renderer.sharedMaterial);

                _projectedLaterMaterial.SetFloat("_DiscoveredProportion", 1.0f);
                _projectedLaterMaterial.SetFloat("_TravelledProportion", 0.0f);
                _projectedLaterMaterial.SetColor("_DiscoveredColor", projectedRouteLaterColor);
                _projectedLaterMaterial.renderQueue = kProjectedLaterRenderQueueOffset;
            }

            return _projectedLaterMaterial;
        }
    }

    private Material projectedNowMaterial {
        get {
            if (_projectedNowMaterial == null) {
                _projectedNowMaterial = new Material(m_meshRenderer.sharedMaterial);

                _projectedNowMaterial.SetFloat("_DiscoveredProportion", 1.0f);
                _projectedNowMaterial.SetFloat("_TravelledProportion", 0.0f);
                _projectedNowMaterial.SetColor("_DiscoveredColor", projectedRouteNowColor);
                _projectedNowMaterial.renderQueue = kProjectedNowRenderQueueOffset;
            }

            return _projectedNowMaterial;
        }
    }

    private Material selectedGhostMaterial {
        get {
            if (_selectedGhostMaterial == null) {
                _selectedGhostMaterial= new Material(m_meshRenderer.sharedMaterial);

                _selectedGhostMaterial.SetFloat("_DiscoveredProportion", 1.0f);
                _selectedGhostMaterial.SetFloat("_TravelledProportion", 0.0f);
                _selectedGhostMaterial.SetColor("_DiscoveredColor", selectedGhostColor);
                _selectedGhostMaterial.renderQueue = kSelectedGhostRenderQueueOffset;
            }

            return _selectedGhostMaterial;
        }
    }

    private Material availableNowMaterial {
        get {
            if (_availableNowMaterial == null) {
                _availableNowMaterial = new Material(m_meshRenderer.sharedMaterial);

                _availableNowMaterial.SetFloat("_DiscoveredProportion", 1.0f);
                _availableNowMaterial.SetFloat("_TravelledProportion", 0.0f);
                _availableNowMaterial.SetColor("_DiscoveredColor", availableNowColor);
                _availableNowMaterial.renderQueue = kAvailableNowRenderQueueOffset;
            }

            return _availableNowMaterial;
        }
    }

    private Material availableLaterMaterial {
        get {
            if (_availableLaterMaterial == null) {
                _availableLaterMaterial = new Material(m_meshRenderer.sharedMaterial);

                _availableLaterMaterial.SetFloat("_DiscoveredProportion", 1.0f);
                _availableLaterMaterial.SetFloat("_TravelledProportion", 0.0f);
                _availableLaterMaterial.SetColor("_DiscoveredColor", availableLaterColor);
                _availableLaterMaterial.renderQueue = kAvailableLaterRenderQueueOffset;
            }

            return _availableLaterMaterial;
        }
    }

    /// <summary>
    /// Collects vertices with their normals, tangents and UVs in four parallel lists, plus index
    /// triangles, then copies everything into a Unity Mesh in one go.
    /// </summary>
    private class GeometryBuildData {

        public struct Triangle {
            public Triangle(int index1, int index2, int index3) {
                _index1 = index1;
                _index2 = index2;
                _index3 = index3;
            }

            public int index1 {
                get { return _index1; }
            }
            public int index2 {
                get { return _index2; }
            }
            public int index3 {
                get { return _index3; }
            }

            private int _index1;
            private int _index2;
            private int _index3;
        };

        /// <summary>
        /// The number of vertices added so far; the triangle and UV code reads it to find the
        /// newest vertices.
        /// </summary>
        public int numVerts {
            get { return vertices.Count; }
        }

        /// <summary>
        /// Each call wraps the list in a new read-only view, so callers can read but not append.
        /// </summary>
        public ReadOnlyCollection<Vector3> vertices {
            get { return m_vertices.AsReadOnly(); }
        }

        public ReadOnlyCollection<Vector3> normals {
            get { return m_normals.AsReadOnly(); }
        }

        public ReadOnlyCollection<Vector3> tangents {
            get { return m_tangents.AsReadOnly(); }
        }

        public ReadOnlyCollection<Vector2> uvCoords {
            get { return m_uvCoords.AsReadOnly(); }
        }

        public int numTriangles {
            get { return triangles.Count; }
        }

        public ReadOnlyCollection<Triangle> triangles {
            get { return m_triangles.AsReadOnly(); }
        }

        /// <summary>
        /// Adds to all four attribute lists together, keeping them the same length, and returns the
        /// new vertex's index.
        /// </summary>
        public int AddVert(Vector3 vert, Vector3 normal, Vector3 tangent, Vector2 uvCoord) {
            m_vertices.Add(vert);
            m_normals.Add(normal);
            m_tangents.Add(tangent);
            m_uvCoords.Add(uvCoord);

            return m_vertices.Count - 1;
        }

        public int AddTriangle(Triangle triangle) {
            m_triangles.Add(triangle);

            return m_triangles.Count - 1;
        }

        /// <summary>
        /// Recentres the mesh, then uploads the data. The sum of the vertices is normalised to a
        /// unit-length point in the route's general direction, every vertex is shifted by the
        /// inverse of a translation to that point, and the translation is returned for the caller
        /// to apply to the transform.
        /// </summary>
        public Transform3 WriteToMesh(Mesh mesh) {
            Vector3 centroid = Vector3.zero;
            foreach (Vector3 vertex in vertices) {
                centroid += vertex;
            }

            centroid = centroid.normalized;

            Transform3 meshTransform = Transform3.Translation(centroid);
            Transform3 invTransform = meshTransform.Inverse();

            for (int i = 0; i < vertices.Count; i++)
                m_vertices[i] = invTransform.TransformPoint(vertices[i]);

            mesh.vertices = new List<Vector3>(vertices).ToArray();
            mesh.normals = new List<Vector3>(normals).ToArray();

            List<Vector4> tangents4 = new List<Vector4>();

            foreach (Vector3 tangent in tangents) {
                // Unity tangents are four-component; w is set to 1 for all of them.
                tangents4.Add(new Vector4(tangent.x, tangent.y, tangent.z, 1.0f));
            }

            mesh.tangents = tangents4.ToArray();
            mesh.uv = new List<Vector2>(uvCoords).ToArray();

            List<int> indices = new List<int>();
            // Three indices per triangle, flattened in order for mesh.triangles.
            indices.Capacity = 3 * numTriangles;

            foreach (Triangle triangle in triangles) {
                indices.Add(triangle.index1);
                indices.Add(triangle.index2);
                indices.Add(triangle.index3);
            }

            mesh.triangles = indices.ToArray();

            return meshTransform;
        }

        private List<Vector3> m_vertices = new List<Vector3>();
        private List<Vector3> m_normals = new List<Vector3>();
        private List<Vector3> m_tangents = new List<Vector3>();
        private List<Vector2> m_uvCoords = new List<Vector2>();
        private List<Triangle> m_triangles = new List<Triangle>();
    };

    static private Material _undiscoveredMaterial = null;

    private Renderer           m_renderer;
    private MeshRenderer       m_meshRenderer;
    private Material           m_customMaterial;

    /// <summary>
    /// A globe coordinate paired with its distance from the start of the whole journey, not just
    /// its own route.
    /// </summary>
    private struct RoutePoint {
        public RoutePoint(Vector2 coord, float distanceAlongRoute) {
            this.coord = coord;
            this.distanceAlongRoute = distanceAlongRoute;
        }

        public Vector2      coord;
        public float        distanceAlongRoute;
    };

    /// <summary>
    /// Longest step between route points before a segment is subdivided, in the units returned by
    /// GlobeMaths.SurfaceDistanceBetweenCoordinates.
    /// </summary>
    private const float kRoutePointMaxSubdivideDistance = 0.002f;
    private const float journeyLineHalfWidth = 0.001f;

    private const int   kRenderQueueOffsetBase = 2003;
    /// <summary>
    /// Absolute render queue values, one per display state, ordered so that later states draw over
    /// earlier ones.
    /// </summary>
    private const int   kDiscoveredRenderQueueOffset = 2003;
    private const int   kGhostRenderQueueOffset = 2004;
    private const int   kTravelledRenderQueueOffset = 2005;
    private const int   kAvailableLaterRenderQueueOffset = 2006;
    private const int   kAvailableNowRenderQueueOffset = 2007;
    private const int   kProjectedLaterRenderQueueOffset = 2008;
    private const int   kProjectedNowRenderQueueOffset = 2009;
    private const int   kSelectedLaterRenderQueueOffset = 2010;
    private const int   kSelectedNowRenderQueueOffset = 2011;
    private const int   kSelectedGhostRenderQueueOffset = 2012;

    private static Material     _discoveredMaterial        = null;
    private static Material     _ghostMaterial             = null;
    private static Material     _travelledMaterial         = null;
    private static Material     _projectedLaterMaterial    = null;
    private static Material     _projectedNowMaterial      = null;
    private static Material     _selectedGhostMaterial     = null;
    private static Material     _availableNowMaterial      = null;
    private static Material     _availableLaterMaterial    = null;
}

}  // namespace
