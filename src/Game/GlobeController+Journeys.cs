/*
 * Recomputes how the globe's journeys are drawn for the current player: availability, ghost,
 * projected-route and distance values on each journey view. Setters, ghost changes and event
 * listeners only raise a dirty flag. UpdateJourneys, called each frame from Update, does a full
 * pass once per dirty mark, and on other frames refreshes only the active journey's travelled
 * distance. The full pass first reads player state, the route finders' best routes and the reveal
 * controller's sets into locals. It then runs one local function over the view's mandatory and
 * custom journeys and over the game's custom journeys.
 */
using System;
using GameData.Journeys;
using GameData.Multiplayer;
using GameResources.MapData;
using GameResources.MapData.RouteFinder;
using GameViews.Globe;

using System.Collections.Generic;
using System.Linq;

using Player = Game.Player.Player;

#pragma warning disable 414

namespace Game
{
    public partial class GlobeController
    {
        /// <summary>
        /// Starts true so the first Update that finds a player does a full appearance pass.
        /// </summary>
        private bool _journeyAppearanceDirty = true;
        
        public void MarkJourneyAppearanceDirty()
        {
            this._journeyAppearanceDirty = true;
        }

        private bool _highlightAvailableJourneys = true;
        
        /// <summary>
        /// Changing this marks journeys dirty because isAvailable and isAvailableNow are gated by
        /// it in the full pass.
        /// </summary>
        public bool highlightAvailableJourneys
        {
            get => _highlightAvailableJourneys;
            set
            {
                _highlightAvailableJourneys = value;
                MarkJourneyAppearanceDirty();
            }
        }

        /// <summary>
        /// Route highlighting is considered only while a city is selected or hovered; otherwise
        /// both projected-route sets stay null in the pass.
        /// </summary>
        public bool highlightPlayerProjectedRoute =>
            selectedCity != null || hoverCity != null;
        
        /// <summary>
        /// Fetched from the same GameObject in Awake_Journeys; its already-revealed and
        /// being-revealed sets shape the appearance pass.
        /// </summary>
        private JourneyRevealController _journeyRevealController;
        
        public JourneyRevealController journeyRevealController => _journeyRevealController;
        
        private GameViews.Globe.IJourneyManager journeyManager => 
            globeView != null ? globeView.journeyManager : null;

        /// <summary>
        /// Yields the values of the mandatory journey dictionary followed by those of the custom
        /// journey dictionary; needs globeView set, since journeyManager is null without it.
        /// </summary>
        private IEnumerable<GameViews.Globe.IJourneyMutable> journeys
        {
            get
            {
                IEnumerable<GameViews.Globe.IJourneyMutable> mandatoryJourneys =
                    ConvertEnumerable.Create<GameViews.Globe.IJourneyMutable, KeyValuePair<IJourneyInfo, GameViews.Globe.IJourneyMutable>>(
                        journeyManager.mutableJourneys, pair => pair.Value);

                IEnumerable<GameViews.Globe.IJourneyMutable> customJourneys =
                    ConvertEnumerable.Create<GameViews.Globe.IJourneyMutable, KeyValuePair<IJourneyInfo, GameViews.Globe.IJourneyMutable>>(
                        journeyManager.customJourneyManagerMutable.customJourneysMutable, pair => pair.Value);

                return mandatoryJourneys.Concat(customJourneys);
            }
        }

        private void Awake_Journeys()
        {
            _journeyRevealController = GetComponent<JourneyRevealController>();
        }

        private void UpdateJourneys()
        {
            UpdateJourneyAppearance();
        }

        private void UpdateJourneyAppearance()
        {
            var player = GlobeController.player;

            if (player != null)
            {
                // The flag is cleared before the pass, so a mark raised while the pass runs leaves
                // it set for the next frame.
                if(_journeyAppearanceDirty)
                {
                    _journeyAppearanceDirty = false;
                    
                    ICollection<IJourneyInfo> visibleJourneysWorldwide = player.visibleJourneysWorldwide;
                    ICollection<IJourneyInfo> historyJourneys = player.routeHistory.routeJourneysWithoutTimings;
                    IActiveJourney activeJourney = player.activeJourney;
                    IJourneyInfo activeJourneyInfo = activeJourney?.journey;
                    ICollection<IJourneyInfo> availableJourneys = player.currentAvailableJourneys;
                    ICollection<IJourneyInfo> journeysAvailableToLeaveNow = player.journeysAvailableToLeaveNow;

                    ICollection<IJourneyInfo> selectedProjectedRouteJourneys = null;
                    ICollection<IJourneyInfo> hoverProjectedRouteJourneys =  null;

                    // The best routes are copied into HashSets so the per-journey Contains checks
                    // below are hash lookups.
                    if (highlightPlayerProjectedRoute)
                    {
                        RouteFinder routeFinder = player.routeFinder;
                        RouteFinder hoverRouteFinder = player.hoverRouteFinder;

                        ComputedRoute bestRoute = routeFinder?.bestRoute;
                        ComputedRoute hoverBestRoute = hoverRouteFinder?.bestRoute;

                        selectedProjectedRouteJourneys = bestRoute != null ? 
                            new HashSet<IJourneyInfo>(bestRoute.journeys) : null;
                        hoverProjectedRouteJourneys = hoverBestRoute != null ? 
                            new HashSet<IJourneyInfo>(hoverBestRoute.journeys) : null;
                    }

                    // These counts let the pass recognise a projected route made of a single
                    // journey.
                    int selectedProjectedJourneysCount = 
                        selectedProjectedRouteJourneys != null ? 
                            selectedProjectedRouteJourneys.Count : 0;
                    int hoverProjectedJourneysCount = 
                        hoverProjectedRouteJourneys != null ? 
                            hoverProjectedRouteJourneys.Count : 0;

                    // Each of these properties builds a new HashSet when read, so reading them
                    // once here keeps that to one build per pass instead of one per journey.
                    var previousRouteGhostJourneys = this.previousRouteGhostJourneys;
                    var selectedGhostGroupJourneys = this.selectedGhostGroupJourneys;
                    var selectedGhostJourneys = this.selectedGhostJourneys;
                    var journeysAlreadyRevealed = journeyRevealController.journeysAlreadyRevealed;
                    var journeysBeingRevealed = journeyRevealController.journeysBeingRevealed;

                    // Shared by both loops below; it captures the locals read above, so all
                    // journeys are judged against the same snapshot.
                    void ProcessJourney(IJourneyMutable currJourney)
                    {
                        IJourneyInfo currInfo = currJourney.journeyInfo;

                        // Journeys the reveal controller is currently revealing are left untouched
                        // by this pass; when that set is null, no journey is skipped.
                        if (journeysBeingRevealed == null || !journeysBeingRevealed.Contains(currInfo))
                        {
                            float journeyDistance = currInfo.surfaceDistance;
                            bool playerHasHistoryOfBeingOnJourney = historyJourneys.Contains(currInfo);
                            bool journeyIsAvailableToTake = availableJourneys.Contains(currInfo);
                            bool journeyIsAvailableToLeaveNow = journeysAvailableToLeaveNow.Contains(currInfo);
                            bool isActiveJourney = currInfo == activeJourneyInfo;
                            // Because && binds tighter than ||, a journey that is only visible
                            // worldwide counts as visible once it is already revealed; history,
                            // availability or being active make it visible on their own.
                            bool playerHasVisibilityOfJourney = playerHasHistoryOfBeingOnJourney ||
                                journeyIsAvailableToTake || isActiveJourney ||
                                visibleJourneysWorldwide.Contains(currInfo) &&
                                journeysAlreadyRevealed.Contains(currInfo);

                            bool isOnSelectedPlayerProjectedRoute = 
                                selectedProjectedRouteJourneys != null ?
                                    selectedProjectedRouteJourneys.Contains(currInfo) : false;
                            bool isOnHoveredPlayerProjectedRoute = 
                                hoverProjectedRouteJourneys != null ?
                                    hoverProjectedRouteJourneys.Contains(currInfo) : false;

                            // True only when the projected route has exactly one journey and that
                            // journey is available, e.g. a best route with Count 1 whose journey
                            // is in availableJourneys.
                            bool isNextAvailableJourneyOnSelectedRoute = 
                                availableJourneys.Contains(currInfo) && 
                                    isOnSelectedPlayerProjectedRoute && 
                                    selectedProjectedJourneysCount == 1;
                            bool isNextAvailableJourneyOnHoveredRoute = 
                                availableJourneys.Contains(currInfo) && 
                                    isOnHoveredPlayerProjectedRoute && 
                                    hoverProjectedJourneysCount == 1;
                            
                            // The hovered route takes priority for journeys on it; every other
                            // journey takes its flags from the selected route. The first operand
                            // already implies the second, so this reduces to the hovered-route
                            // test.
                            if(isNextAvailableJourneyOnHoveredRoute || isOnHoveredPlayerProjectedRoute)
                            {
                                currJourney.isSelectedJourney = isNextAvailableJourneyOnHoveredRoute;
                                currJourney.isPartOfProjectedJourney = isOnHoveredPlayerProjectedRoute;
                            }
                            else
                            {
                                currJourney.isSelectedJourney = isNextAvailableJourneyOnSelectedRoute;
                                currJourney.isPartOfProjectedJourney = isOnSelectedPlayerProjectedRoute;
                            }

                            // Both availability flags are forced off while
                            // highlightAvailableJourneys is false.
                            currJourney.isAvailable = highlightAvailableJourneys && journeyIsAvailableToTake;
                            currJourney.isAvailableNow = highlightAvailableJourneys && journeyIsAvailableToLeaveNow;
                            currJourney.isSelectedGhost = selectedGhostJourneys.Contains(currInfo);
                            currJourney.isSelectedGhostGroup = selectedGhostGroupJourneys.Contains(currInfo);
                            // A journey is drawn as a ghost only when the player cannot see it and
                            // it lies on the previous-route ghost's route.
                            currJourney.isGhost = !playerHasVisibilityOfJourney && previousRouteGhostJourneys.Contains(currInfo);

                            IRouteHistory history = player.routeHistory;
                            // Default: the full length is discovered when the journey is visible,
                            // otherwise nothing; the branches below override this in priority
                            // order, with the selected ghost first, then the active journey, then
                            // history, then the previous-route ghost.
                            currJourney.discoveredDistance = playerHasVisibilityOfJourney ? journeyDistance : 0.0f;
                            
                            if (currJourney.isSelectedGhost)
                            {
                                IRouteHistoryItem ghostHistoryItem = selectedGhost.routeHistory.HistoryItemForJourney(currInfo);
                                // Discovered length follows the ghost's progress, e.g. a
                                // surfaceDistance of 1000 with a partialProgress of 0.4 gives 400.
                                currJourney.discoveredDistance = (float)(currInfo.surfaceDistance * ghostHistoryItem.partialProgress);
                            }
                            else if (isActiveJourney)
                            {
                                // Travelled distance tracks live progress, and the journey is
                                // taken off the projected route so it is not drawn as part of a
                                // plan.
                                currJourney.travelledDistance = activeJourney.distanceCovered;
                                currJourney.isPartOfProjectedJourney = false;
                            }
                            else if (playerHasHistoryOfBeingOnJourney)
                            {
                                IRouteHistoryItem historyItem = history.HistoryItemForJourney(currInfo);
                                // Both discovered and travelled lengths come from the recorded
                                // progress, so a partialProgress of 1 gives the full
                                // surfaceDistance.
                                float currHistoryDestinationDist = currInfo.surfaceDistance * (float) historyItem.partialProgress;

                                currJourney.discoveredDistance = currHistoryDestinationDist;
                                currJourney.travelledDistance = currHistoryDestinationDist;
                            }
                            else if (currJourney.isGhost)
                            {
                                IRouteHistoryItem ghostHistoryItem = previousRouteGhost.routeHistory.HistoryItemForJourney(currInfo);
                                float ghostHistoryDestinationDist = currInfo.surfaceDistance * (float)ghostHistoryItem.partialProgress;

                                currJourney.discoveredDistance = ghostHistoryDestinationDist;
                                // The ghost's progress is shown as discovered but with nothing
                                // travelled by this player.
                                currJourney.travelledDistance = 0.0f;
                            }
                        }
                    }

                    foreach (var currJourney in this.journeys)
                    {
                        ProcessJourney(currJourney);
                    }

                    // The game's own custom journeys are processed as well, but only when a game
                    // exists.
                    if (game != null)
                    {
                        var customJourneys = game.customJourneys;
                        foreach (var currJourney in customJourneys.customJourneysMutable.Values)
                        {
                            ProcessJourney(currJourney);
                        }
                    }
                }
                else
                {
                    // On frames without a dirty mark, only the active journey's distances and
                    // projected flag are refreshed.
                    if (player.activeJourney != null)
                    {
                        // Update player-controllable (but non-geometric) journey property.
                        IActiveJourneyMutable playerJourney = player.activeJourney;
                        // This looks the journey up by its info in the view's mandatory journey
                        // collection, so the active journey's info must be a key there.
                        IJourneyMutable currJourney = this.globeView.journeyManager.mutableJourneys[player.activeJourney.journey];
                        currJourney.travelledDistance = playerJourney.distanceCovered;
                        currJourney.discoveredDistance = currJourney.journeyInfo.surfaceDistance;
                        currJourney.isPartOfProjectedJourney = false;
                    }
                }
            }
        }

        /// <summary>
        /// The journey setter marks appearance dirty, and the destination flag is read by
        /// UpdateCities on every frame, so both changes show on the next Update.
        /// </summary>
        public void HighlightAvailableJourneysAndDestinations()
        {
            highlightAvailableJourneys = true;
            highlightAvailableDestinationCities = true;
        }

        public void UnhighlightAvailableJourneysAndDestinations()
        {
            highlightAvailableJourneys = false;
            highlightAvailableDestinationCities = false;
        }

        public bool isDemonstratingNewJourneys => _journeyRevealController.routeDemonstrationIsActive;

        /// <summary>
        /// Both demonstration calls pass straight to the reveal controller, which decides whether
        /// and when thenDo runs.
        /// </summary>
        public void DemonstrateAnyNewJourneysThen(Action thenDo)
        {
            _journeyRevealController.DemonstrateAnyNewJourneysThen(thenDo);
        }

        public void IfDemonstrateAnyNewJourneysThen(Action thenDo)
        {
            _journeyRevealController.IfDemonstrateAnyNewJourneysThen(thenDo);
        }

        /// <summary>
        /// Each read builds a new set and returns an empty one when there is no such ghost, so
        /// callers can call Contains without null checks; the two properties below follow the same
        /// pattern.
        /// </summary>
        private ICollection<IJourneyInfo> previousRouteGhostJourneys
        {
            get
            {
                if(previousRouteGhost != null)
                    return new HashSet<IJourneyInfo>(previousRouteGhost.routeHistory.journeysOnRoute);
                
                return new HashSet<IJourneyInfo>();
            }
        }

        private ICollection<IJourneyInfo> selectedGhostGroupJourneys
        {
            get
            {
                if(selectedGhostGroup != null)
                    return new HashSet<IJourneyInfo>(selectedGhostGroup.journeysOnRoutes);

                return new HashSet<IJourneyInfo>();
            }
        }

        private ICollection<IJourneyInfo> selectedGhostJourneys
        {
            get
            {
                if(selectedGhost != null)
                    return new HashSet<IJourneyInfo>(selectedGhost.journeysOnRoute);

                return new HashSet<IJourneyInfo>();
            }
        }
    }
}
