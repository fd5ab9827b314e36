/*
 * Creates a Journey object under this transform for every journey in the map data at start-up. The
 * Journeys are kept in a dictionary keyed by journey info, which the lookup methods and read-only
 * views draw on. Each frame it also places two cost labels, one for the selected city and one for
 * the hovered city, at the midpoint of the journey the player could take there. Awake must run
 * first: it registers the shared instance, finds the GlobeView two levels up, and picks up the
 * custom journey manager component used by the swap setter.
 */
using System;
using System.Collections.Generic;
using GameData;
using GameData.Journeys;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    /// <summary>
    /// A component designed to maintain the set of Journeys on the globe.
    /// It creates and destroys journeys as necessary.
    /// </summary>
    public class JourneyManager : MonoBehaviour, IJourneyManager
    {
        /// <summary>
        /// Static handle to the most recently awakened manager, read through the instance property.
        /// </summary>
        private static readonly WeakReference<JourneyManager> _instance =
            new WeakReference<JourneyManager>();

        public static JourneyManager instance
        {
            get { return _instance.Target; }
        }

        // component refs

        public JourneyCostIcon journeyCostIconPrefab;
        public Transform earthTransform;
        public Transform journeyPrefab;
        public GradientMap gradientMap;
        public Clock gameClock;

        // core data and components

        private GlobeView _globeView;

        private JourneyCostIcon _selectedJourneyCostIcon;
        private JourneyCostIcon _hoveredJourneyCostIcon;

        private IDictionary<IJourneyInfo, IJourneyMutable> _journeyMap = new Dictionary<IJourneyInfo, IJourneyMutable>();

        private ICustomJourneyManagerMutable _customJourneyManager;

        public IJourney GetJourneyWithName(string name)
        {
            // An unknown name gives null. So does a known journey that has no Journey object in
            // the map.
            IJourneyInfo journeyInfo = mapData.journeys.GetOrDefault(name);
            if (journeyInfo != null)
            {
                return GetJourney(journeyInfo);
            }
            return null;
        }

        public IJourney GetJourney(IJourneyInfo journeyInfo)
        {
            IJourneyMutable journey;
            if (_journeyMap.TryGetValue(journeyInfo, out journey))
            {
                return journey;
            }
            return null;
        }

        public IDictionary<IJourneyInfo, IJourney> journeys
        {
            get
            {
                // Rebuilt on every read, so callers get a separate snapshot typed as IJourney, and
                // each access allocates a new dictionary.
                Dictionary<IJourneyInfo, IJourney> newMap = new Dictionary<IJourneyInfo, IJourney>();
                foreach (KeyValuePair<IJourneyInfo, IJourneyMutable> kvp in _journeyMap)
                {
                    newMap.Add(kvp.Key, kvp.Value);
                }
                return newMap.AsReadOnly();
            }
        }

        public IDictionary<IJourneyInfo, IJourneyMutable> mutableJourneys
        {
            get { return _journeyMap.AsReadOnly(); }
        }

        public ICustomJourneyManager customJourneyManager
        {
            get { return _customJourneyManager; }
        }

        public ICustomJourneyManagerMutable customJourneyManagerMutable
        {
            get
            {
                return _customJourneyManager;
            }
            // Reset is called on the outgoing manager, so a current manager must already exist.
            // Awake supplies the first one from a component on this object.
            set
            {
                // this prevents any weird situations where we lose our reference to the object
                _customJourneyManager.Reset();
                _customJourneyManager = value;
            }
        }

        void Awake()
        {
            _instance.Target = this;
            // Relies on the hierarchy placing this object two levels below the GlobeView.
            _globeView = gameObject.GetParent().GetParent().GetComponent<GlobeView>();
            _customJourneyManager = gameObject.GetComponentWhichImplements<ICustomJourneyManagerMutable>();
        }

        void Start()
        {
            // One Journey is created per map-data entry. The cost icons come afterwards and use
            // the _globeView found in Awake.
            IDictionary<string, IJourneyInfo> journeys = mapData.journeys;
            foreach (KeyValuePair<string, IJourneyInfo> kvp in journeys)
            {
                IJourneyInfo journeyInfo = kvp.Value;
                CreateJourney(journeyInfo);
            }

            CreateSelectedJourneyCostIcon();
            CreateHoveredJourneyCostIcon();
        }

        void Update()
        {
            UpdateSelectedJourneyCostIcon();
            UpdateHoveredJourneyCostIcon();
        }

        public Journey CreateJourney(IJourneyInfo journeyInfo)
        {
            // this Instantiate call is enough to trigger creation of the look of
            // the journey through the MonoBehaviour methods
            Transform journeyTransform = Transform.Instantiate(journeyPrefab);
            // The Journey component must sit on the prefab's root.
            Journey journey = journeyTransform.GetComponent<Journey>();
            journey.transform.SetParentKeepingLocalTransform(transform);
            journey.gameObject.name = journeyInfo.name;

            journey.owner = this;
            journey.journeyInfo = journeyInfo;
            // Assigning through the indexer replaces any Journey already stored for the same info.
            _journeyMap[journeyInfo] = journey;
            return journey;
        }

        public void DestroyJourney(Journey journey)
        {
            // Removed from the map before destruction, so lookups stop returning it straight away.
            _journeyMap.Remove(journey.journeyInfo);
            GameObject.Destroy(journey.gameObject);
        }

        private void CreateSelectedJourneyCostIcon()
        {
            _selectedJourneyCostIcon = JourneyCostIcon.Instantiate(journeyCostIconPrefab);
            // Parented to the globe view's UI canvas rather than to this object, alongside the
            // other overlay UI.
            _selectedJourneyCostIcon.transform.SetParentKeepingLocalTransform(_globeView.uiCanvas.transform);
            _selectedJourneyCostIcon.gameObject.name = "SelectedJourneyCostIcon";
        }

        private void UpdateSelectedJourneyCostIcon()
        {
            // With no globe controller or no selected city the target is null, and
            // UpdateJourneyCostIcon hides the icon.
            ICityInfo cityInfo = (globeController != null && globeController.selectedCity != null) ? globeController.selectedCity.cityInfo : null;
            UpdateJourneyCostIcon(_selectedJourneyCostIcon, cityInfo);
        }

        private void CreateHoveredJourneyCostIcon()
        {
            _hoveredJourneyCostIcon = JourneyCostIcon.Instantiate(journeyCostIconPrefab);
            _hoveredJourneyCostIcon.transform.SetParentKeepingLocalTransform(_globeView.uiCanvas.transform);
            _hoveredJourneyCostIcon.gameObject.name = "HoveredJourneyCostIcon";
        }

        private void UpdateHoveredJourneyCostIcon()
        {
            ICityInfo cityInfo = (globeController != null && globeController.hoverCity != null) ? globeController.hoverCity.cityInfo : null;
            UpdateJourneyCostIcon(_hoveredJourneyCostIcon, cityInfo);
        }

        private void UpdateJourneyCostIcon(JourneyCostIcon costIcon, ICityInfo targetCity)
        {
            // Shows the journey the player can currently take to the city. If there is no such
            // journey, the icon is hidden.
            IJourneyInfo journeyInfo = (targetCity != null) ? player.CurrentAvailableJourneyFor(targetCity) : null;
            if (journeyInfo != null)
            {
                MoneyValue cost = (journeys != null) ? journeyData.CostOfTicketForJourney(journeyInfo) : MoneyValue.zero;
                // A journey costing zero or less shows no label.
                if (cost > MoneyValue.zero)
                {
                    // we want the position halfway along the journey
                    Vector2 coordinates = journeyInfo.GetCoordinatesAtDistance(0.5f * journeyInfo.surfaceDistance);
                    // For a journey with surfaceDistance 2.0, this samples the route at distance
                    // 1.0. The point is then mapped through this object's transform before
                    // projection to UI space.
                    Vector3 worldPos = GlobeMaths.CoordinatesToWorld(coordinates);
                    worldPos = transform.TransformPoint(worldPos);
                    costIcon.targetJourney = journeyInfo;
                    costIcon.screenPos = globeView.WorldPositionToUIPosition(worldPos);
                    // Available when there is no player or the journey can be set out on now.
                    // Otherwise the icon uses the Unavailable colouring but still shows its cost.
                    costIcon.colourScheme = (player == null || player.journeysAvailableToLeaveNow.Contains(journeyInfo)) ? JourneyCostIcon.ColourScheme.Available : JourneyCostIcon.ColourScheme.Unavailable;
                    costIcon.cost = cost;
                    costIcon.isShown = true;
                }
                else
                {
                    costIcon.isShown = false;
                }
            }
            else
            {
                costIcon.isShown = false;
            }
        }

        // convenience accessors for global static instance variables

        static IGameData gameData
        {
            // Short paths to global singletons. Each read goes through the static holder, so it
            // reflects whatever is registered at that moment.
            get { return GameData.Static.gameData; }
        }

        static Game.Player.IPlayer player
        {
            get { return Game.Static.player; }
        }

        static Game.GlobeController globeController
        {
            get { return Game.Static.globeController; }
        }

        static IJourneyData journeyData
        {
            get { return GameData.Static.journeyData; }
        }

        static IGlobeView globeView
        {
            get { return Static.globeView; }
        }

        static IMapData mapData
        {
            get { return GameResources.Static.mapData; }
        }
    }
}
