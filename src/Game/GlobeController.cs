/*
 * Drives the 3D globe as a Unity component: selection and hover of cities, the selection cursor,
 * the intro hint timer and the region colour gradients. Awake takes the globe's collider and sets
 * up the event and journey parts, Start sets city visibility, and OnDestroy removes listeners.
 * Each Update runs the intro timer, city flags, journey appearance and gradients in that order.
 * Mouse input arrives as globe surface points and is matched to the nearest city within a
 * screen-scaled radius; clicks then go through SelectCity into the selectedCity setter. That
 * setter keeps city flags, the player's route finder, the cursor and the journey dirty flag in
 * step, and the hoverCity setter does the same for hovering.
 */
using System;
using GameData;
using GameData.Journeys;
using GameResources;
using GameResources.MapData;
using GameViews.Globe;
using GameViews.Globe.Impl;
using GameViews.Story;
using JetBrains.Annotations;
using UnityEngine;

using System.Collections.Generic;
using System.Linq;


using GameData.Multiplayer;

using StaticViews = GameViews.Static;

namespace Game
{
    
    public partial class GlobeController : MonoBehaviour
    {
        /// <summary>
        /// Holds the view container; globeView reads and writes its Result.
        /// </summary>
        [HideInInspector]
        public IGlobeViewContainer _globeView;

        public CursorRing cursorPrefab;

        public GameObject globe;
        private bool _globeInteractionEnabled = true;
        /// <summary>
        /// Set to true when the intro timer completes and never reset here;
        /// gameIntroShowClickLondonTime is the value passed to that timer.
        /// </summary>
        public bool showClickLondonText = false;
        private Timer gameIntroShowClickLondonTimer;
        private float gameIntroShowClickLondonTime = 6.0f;

        public IGlobeView globeView
        {
            get => _globeView.Result;
            set => _globeView.Result = value;
        }

        /// <summary>
        /// Closest distance from mouse (in screen size) to the cursor, in fractional of device's size,
        /// for the mouse position to automatically select a city.
        /// </summary>
        private const float kMinClickAccuracyForSelection = 0.075f;

        private Collider globeCollider;

        private CursorRing _cursor;

        private IMutableCity _selectedCity;
        /// <summary>
        /// Runs only on an actual change. It deselects the old city and clears the player's route
        /// finder, then selects the new city, builds a route to it and clears the ghost group.
        /// After that it flags the player's current city as selected whenever a different city is
        /// selected, refreshes the cursor and marks journeys dirty so the projected route is
        /// redrawn.
        /// </summary>
        public IMutableCity selectedCity
        {
            get => _selectedCity;
            private set
            {
                if (value != _selectedCity)
                {
                    if (_selectedCity != null)
                    {
                        _selectedCity.isSelected = false;

                        if (player != null)
                        {
                            player.routeFinder = null;
                        }
                    }

                    _selectedCity = value;

                    if (value != null)
                    {
                        value.isSelected = true;

                        if (player != null)
                        {
                            player.CreateRouteTo(value.cityInfo);
                        }
                        this.selectedGhostGroup = null;
                    }

                    if (player != null && player.currentCity != null)
                    {
                        if(value == null || player.currentCity != value.cityInfo)
                        {
                            // The current city's view is looked up by name in the city manager.
                            IMutableCity currCity = this.cityManager.GetCityWithName(player.currentCity.name);
                            currCity.isSelected = value != null;
                        }
                    }

                    RefreshCursor();

                    MarkJourneyAppearanceDirty();
                }
            }
        }

        public bool highlightAvailableDestinationCities { get; set; } = false;

        private IMutableCity _hoverCity;

        /// <summary>
        /// Mirrors the selectedCity setter for hovering, using the player's hover route finder. The
        /// current city's hover flag changes only after the game has begun, and journeys are not
        /// marked dirty here.
        /// </summary>
        public IMutableCity hoverCity
        {
            get => _hoverCity;
            private set
            {
                if (value != _hoverCity)
                {
                    if (_hoverCity != null)
                    {
                        _hoverCity.isHovered = false;

                        // The hover route finder is only cleared when a player exists.
                        if (player != null)
                        {
                            player.hoverRouteFinder = null;
                        }
                    }

                    if (value != null)
                    {
                        value.isHovered = true;

                        if (player != null)
                        {
                            player.CreateHoverRouteTo(value.cityInfo);
                        }
                    }

                    _hoverCity = value;

                    if (value != null)
                    {
                        value.isHovered = true;
                    }

                    if (player != null && player.currentCity != null)
                    {
                        if(value == null || player.currentCity != value.cityInfo)
                        {
                            if (game.hasBegunGame)
                            {
                                IMutableCity currCity = this.cityManager.GetCityWithName(player.currentCity.name);
                                currCity.isHovered = value != null;
                            }
                        }
                    }

                    RefreshCursor();
                }
            }
        }
        
        /// <summary>
        /// Gates all globe mouse handling in the event responses; the value is stored as given.
        /// </summary>
        public bool globeInteractionEnabled
        {
            get => _globeInteractionEnabled;
            set
            {
                if (_globeInteractionEnabled == false && value == true)
                {}
                else if (_globeInteractionEnabled == true && value == false)
                {}
                
                _globeInteractionEnabled = value;
            }
        }

        private void Awake()
        {
            // The globe object must have a Collider, because every screen-to-globe raycast uses
            // it.
            globeCollider = globe.GetComponent<Collider>();

            Awake_EventResponses();
            Awake_Journeys();
        }

        private void Start()
        {
            UpdateCityVisibilities();
        }

        private void OnDestroy()
        {
            OnDestroy_EventResponses();
        }

        private void Update()
        {
            UpdateIntroClickLondonTextTimer();
            UpdateCities();
            UpdateJourneys();
            UpdateGradients();
        }

        /// <summary>
        /// Starts the hint timer only outside the prologue, while the clock's hour value is at most
        /// 44 and the camera is not prologue-spinning. Because &amp;&amp; binds tighter than ||, it
        /// also needs either a player with no explored cities or a camera that is not zoomed.
        /// </summary>
        private void UpdateIntroClickLondonTextTimer()
        {
            if (!game.prologueActive)
            {
                if (gameData.clock.currentTime.hours <= 44)
                {
                    if (globeCameraControls.mode != GlobeCameraControls.Mode.PrologueSpin)
                    {
                        if (player != null && player.exploredCityNames.Count == 0 ||
                            globeCameraControls.mode != GlobeCameraControls.Mode.Zoomed)
                        {
                            // Created only while the hint is hidden and no timer exists. Once it
                            // completes, the flag is set and the field nulled, so this guard stops
                            // a second timer from starting.
                            if (showClickLondonText == false &&
                                gameIntroShowClickLondonTimer == null)
                            {
                                gameIntroShowClickLondonTimer =
                                    new Timer(gameIntroShowClickLondonTime);
                                gameIntroShowClickLondonTimer.Start();

                                gameIntroShowClickLondonTimer.OnComplete += HandleOnCompleteShowLondonTimer;
                            }

                            if (gameIntroShowClickLondonTimer != null)
                            {
                                gameIntroShowClickLondonTimer.Loop();
                            }
                        }
                    }
                }
            }
        }

        private void HandleOnCompleteShowLondonTimer()
        {
            showClickLondonText = true;

            // Unhooks the handler and drops the timer, so Loop is no longer called on it.
            DestroyIntroClickTimer();
        }

        private void DestroyIntroClickTimer()
        {
            if (gameIntroShowClickLondonTimer != null)
            {
                gameIntroShowClickLondonTimer.OnComplete -= HandleOnCompleteShowLondonTimer;
                gameIntroShowClickLondonTimer = null;
            }
        }

        /// <summary>
        /// A click near a city acts on that city; a click on bare globe clears both the city and
        /// the ghost group selections.
        /// </summary>
        private void OnPlayerClickedOnGlobe(Vector3 clickWorldPos)
        {
            IMutableCity clickedCity = ClosestCityToClickPoint(clickWorldPos);
            if (clickedCity != null)
            {
                TappedCityMapObject(clickedCity);
            }
            else
            {
                TappedToDeselect();
            }
        }

        /// <summary>
        /// A double click selects and tries to zoom on the nearest city. If there is no city or the
        /// zoom is refused, the camera moves to the clicked point at a quarter of its current
        /// surface distance, but no closer than GlobeCamera.floor; e.g. a distance of 8 gives 2
        /// unless the floor is larger.
        /// </summary>
        private void OnPlayerDoubleClickedOnGlobe(Vector3 clickWorldPos)
        {
            bool didTapOnCity = false;

            IMutableCity clickedCity = ClosestCityToClickPoint(clickWorldPos);
            if (clickedCity != null)
            {
                SelectCity(clickedCity);
                didTapOnCity = globeControls.TryZoomOnCity(clickedCity);
            }

            if (!didTapOnCity)
            {
                float distanceFromGlobe = 0.25f * globeCameraControls.distanceFromSurface;
                distanceFromGlobe = Mathf.Max(distanceFromGlobe, GlobeCamera.floor);
                globeCameraControls.SetLookAtCoordinates(GlobeMaths.WorldToCoordinates(clickWorldPos), distanceFromGlobe, true);
            }
        }

        private void OnPlayerMovedMouse(bool isOnGlobe, Vector3 mouseWorldPos)
        {
            if(isOnGlobe)
            {
                IMutableCity hoveredCity = ClosestCityToClickPoint(mouseWorldPos);
                
                if(hoveredCity != null && isOnGlobe)
                    hoverCity = hoveredCity;
                else
                    hoverCity = null;
            }
            else
                hoverCity = null;
        }

        /// <summary>
        /// Returns null while the pointer's object has a parent with a GhostView, so ghosts keep
        /// pointer priority over cities.
        /// </summary>
        private IMutableCity ClosestCityToClickPoint(Vector3 worldSpaceGlobeSurfacePosition)
        {
            GameObject foundCityMapObject = ClosestObjectToClickPoint(worldSpaceGlobeSurfacePosition,
                cityObjects);

            GameObject mouseObj = Utils.Input.mouseTargetObject;
            bool mouseOverGhost = mouseObj != null && mouseObj.transform.parent != null && mouseObj.transform.parent.GetComponent<GhostView>();

            return (foundCityMapObject != null && !mouseOverGhost)
                ? foundCityMapObject.GetComponentWhichImplements<IMutableCity>()
                : null;
        }

        /// <summary>
        /// Turns the screen-space radius into a world distance by projecting a point shifted right
        /// by that many pixels. On a 1920×1080 camera that is 1080 × 0.075 = 81 pixels. Objects are
        /// compared by squared world distance to skip square roots, the strict &lt; keeps the first
        /// of equally close objects, and null is returned when none is in range.
        /// </summary>
        private GameObject ClosestObjectToClickPoint(Vector3 worldSpaceGlobeSurfacePosition,
            IEnumerable<GameObject> fromObjects)
        {
            var camera = Camera.main;
            Vector3 screenSpaceSurfacePosition =
                camera.WorldToScreenPoint(worldSpaceGlobeSurfacePosition);
            float maxDimension = Mathf.Min(camera.pixelWidth, camera.pixelHeight);
            float maxClickAccuracyPixels = maxDimension * kMinClickAccuracyForSelection;
            Vector3 worldSpaceAccuracyLimitPosition =
                camera.ScreenToWorldPoint(screenSpaceSurfacePosition +
                                          new Vector3(maxClickAccuracyPixels, 0, 0));
            float maxClickAccuracySqr = (worldSpaceAccuracyLimitPosition -
                                         worldSpaceGlobeSurfacePosition)
                .sqrMagnitude;

            GameObject closestObjectFound = null;
            float closestDistFound = float.MaxValue;

            foreach (GameObject obj in fromObjects)
            {
                // The object's world position is compared with the world-space click point.
                Vector3 cityMapObjectScreenPos = obj.transform.position;
                float cityMapObjectClickDistToMousePosSqr =
                    (cityMapObjectScreenPos - worldSpaceGlobeSurfacePosition).sqrMagnitude;

                // City map object clickable if distance to mouse is less than accuracy limits.
                if (cityMapObjectClickDistToMousePosSqr <= maxClickAccuracySqr)
                {
                    // Found if not found any yet or distance is less than the last found.
                    if (closestObjectFound == null ||
                        cityMapObjectClickDistToMousePosSqr < closestDistFound)
                    {
                        closestObjectFound = obj;
                        closestDistFound = cityMapObjectClickDistToMousePosSqr;
                    }
                }
            }

            return closestObjectFound;
        }

        private IEnumerable<GameObject> cityObjects => GetCityObjects();

        /// <summary>
        /// Enumerated lazily, so each read of cityObjects walks the city manager again.
        /// </summary>
        private IEnumerable<GameObject> GetCityObjects()
        {
            foreach (var currCity in cityManager.cities.Values)
            {
                yield return currCity.GetGameObject();
            }
        }
        
        /// <summary>
        /// Three cases: tapping the player's current city selects it and tries to zoom; tapping the
        /// already selected city only tries to zoom; any other city is selected and plays the click
        /// sound. A player must exist.
        /// </summary>
        private void TappedCityMapObject([NotNull] IMutableCity city)
        {
            if (player.currentCity == city.cityInfo)
            {
                SelectCity(city);

                game.globeControls.TryZoomOnCity(city);
            }
            else if (selectedCity == city)
            {
                game.globeControls.TryZoomOnCity(city);
            }
            else
            {
                SelectCity(city);
            
                game.gameAudio.sfxController.PlayClickCitySFX();
            }
        }

        private void TappedToDeselect()
        {
            DeselectCity();

            selectedGhostGroup = null;
        }

        public void DeselectCity()
        {
            SelectCity((IMutableCity)null);
        }

        /// <summary>
        /// Resolves the info to its view city, and a null info deselects.
        /// </summary>
        public void SelectCity([CanBeNull] ICityInfo cityInfo)
        {
            if (cityInfo != null)
            {
                var city = globeView.cityManager.GetCity(cityInfo);
                SelectCity(city);
            }
            else
            {
                DeselectCity();
            }
        }

        /// <summary>
        /// On a change, this updates selection through the setter, tells globeControls, and raises
        /// GlobeSelectedCity with the city's info, which is null on deselect.
        /// </summary>
        public void SelectCity([CanBeNull] IMutableCity city)
        {
            if (selectedCity != city)
            {
                selectedCity = city;

                globeControls.DidSelectCity(city?.cityInfo);

                DynamicEvent.Raise("GlobeSelectedCity", new Dictionary<string, object>
                {
                    {"city", city?.cityInfo}
                });
                
                if (this.selectedCity != null && this.selectedGhostGroup != null)
                {
                    if(!this.selectedGhost.routeHistory.ContainsCity(this.selectedCity.cityInfo))
                        this.selectedGhostGroup = null;
                }
            }
        }

        /// <summary>
        /// Keeps at most one cursor: it is created on first selection, moved onto each newly
        /// selected city's object, and destroyed when nothing is selected.
        /// </summary>
        private void RefreshCursor()
        {
            if (selectedCity != null)
            {
                if (_cursor == null)
                {
                    _cursor = Instantiate(cursorPrefab);
                }

                _cursor.SetCity(selectedCity);
                _cursor.transform.SetParentKeepingLocalTransform(selectedCity.GetGameObject().transform);
            }
            else
            {
                if (_cursor != null)
                {
                    Destroy(_cursor.gameObject);
                    _cursor = null;
                }
            }
        }

        /// <summary>
        /// Drives the single "CustomExternal" gradient layer. It does nothing when that name is
        /// already shown, fades the named gradient in to full opacity over fadeTime, and fades the
        /// layer out when the name is null or empty.
        /// </summary>
        public void ShowGradientNamed([CanBeNull] string gradientName, float fadeTime)
        {
            string layerUsageName = "CustomExternal";

            IGradientMap gradientMap = this.globeView.gradientMap;
            string currentGradientName = gradientMap.GradientNameForUsage(layerUsageName);

            if (currentGradientName != gradientName)
            {
                if (!String.IsNullOrEmpty(gradientName))
                {
                    var layerInfo = new GradientLayerInfo
                    {
                        gradientMapName = gradientName,
                        layerUsageName = layerUsageName,
                        desiredOpacity = 1,
                        desiredOpacityBlendTime = fadeTime
                    };

                    gradientMap.AddLayer(layerInfo);
                }
                else
                {
                    gradientMap.RemoveLayerWithUsage(layerUsageName, fadeTime);
                }
            }
        }

        /// <summary>
        /// Each frame it sets the base region gradient from the player's city, or during a journey
        /// from its start city, falling back to "cool". A blend layer with the destination's
        /// gradient is drawn at the journey's overall progress, e.g. 0.3 progress gives 0.3
        /// opacity. When there is no other gradient, or both gradients are the same, the blend
        /// layer is removed instead.
        /// </summary>
        private void UpdateGradients()
        {
            if (player == null) return;

            string playerGradientName = "cool";
            string otherGradientName = null;
            float progress = 0.0f;

            ICityInfo playerCity = player.currentCity;
            if (playerCity != null)
            {
                playerGradientName = playerCity.gradientName;
            }
            else if(player.activeJourney != null)
            {
                playerGradientName = player.activeJourney.journey.startCity.gradientName;
                otherGradientName = player.activeJourney.destinationCity.gradientName;
                progress = (float)player.activeJourney.overallProgress;
            }

            var baseGradientLayerInfo = new GradientLayerInfo()
            {
                desiredOpacity = 1.0f,
                desiredOpacityBlendTime = 0.0f,
                layerUsageName = "RegionBase",
                gradientMapName = playerGradientName
            };

            gradientMap.AddLayer(baseGradientLayerInfo);
            
            if (otherGradientName != null && otherGradientName != playerGradientName)
            {
                var blendGradientLayerInfo = new GradientLayerInfo()
                {
                    desiredOpacity = progress,
                    desiredOpacityBlendTime = 0.0f,
                    layerUsageName = "RegionBlend",
                    gradientMapName = otherGradientName
                };

                gradientMap.AddLayer(blendGradientLayerInfo);
            }
            else
            {
                gradientMap.RemoveLayerWithUsage("RegionBlend", 0.0f);
            }
        }

        private void RefreshRoutes()
        {
        }

        /// <summary>
        /// Both methods only set show2DLayer on the current globe view.
        /// </summary>
        public void TransitionOut2dLayer()
        {
            this.globeView.show2DLayer = false;
        }

        public void TransitionIn2dLayer()
        {
            this.globeView.show2DLayer = true;
        }

        /// <summary>
        /// These accessors read the global static holders on every use rather than caching. The
        /// game-derived controls are null while no game exists, and gradientMap is null without a
        /// static globe view.
        /// </summary>
        private static IGameData gameData => GameData.Static.gameData;

        private static IGame game => Static.game;

        private static Player.IPlayer player => Static.player;

        private static GlobeControls globeControls => game?.globeControls;

        private static GlobeCameraControls globeCameraControls => game?.globeCameraControls;

        private static IAssetData assetData => GameResources.Static.assetData;

        private static IGradientMap gradientMap =>
            StaticViews.globeView != null
                ? StaticViews.globeView.gradientMap
                : null;
    }
}
