/*
 * Holds everything about the traveller as the game runs: the current city or journey in progress,
 * clues, conversation history, bank and hotel use, bribes and suitcases. Money, health and carried
 * item counts live in story variables, so the suitcases are kept in line with them by
 * RefreshSuitcasesNotingAcquisitions. The shared clock drives most of the flow. Its hour, minute
 * and layer-finished events force nights, refresh which journeys can be taken, and hand over to
 * story content. Each frame, journey progress is worked out from clock time. Story actions
 * registered in Awake call back into the journey, bank and suitcase methods, and OnSaveOrLoad
 * writes references as names and rebuilds them on load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GameData.Journeys;
using GameData.Clues;
using GameData;
using GameData.Multiplayer;
using Game.Conversation;
using GameResources;
using GameResources.Items;
using GameResources.MapData;
using GameResources.MapData.RouteFinder;
using GameResources.Conversation;
using Game;
using Game.Luggage;
using GameViews;
using GameViews.Globe;
using Teltedor;
using Parse;
using Newtonsoft.Json.Linq;
using static Utils.Save;
using Convert = Utils.Convert;
using Object = Utils.Object;
using Debug = UnityEngine.Debug;
using Time = Utils.Time;

namespace Game.Player {

	/// <summary>
	/// A single scene component that also receives custom save callbacks (OnSaveOrLoad) and story
	/// variable changes (OnVariableChanged). Most methods read the shared clock and game data
	/// through the static accessors at the end of the class, so those singletons must exist before
	/// any of them is called.
	/// </summary>
	public class Player : MonoBehaviour, IPlayer, ICustomSave, IStoryVariableObserver {
		
		#region Constants
		
		/// <summary>
		/// NoteGainOfItem picks one of these at random and splices it between the city name and the
		/// pronoun. Each option starts with a comma for that reason. For example: "The vase should
		/// fetch a good price in Paris, should we decide to sell it."
		/// </summary>
		private static readonly IList<string> ifWeDontFindAUseForTextOptions = new List<string>() { ", if we don't find a use for", ", should we decide to sell" }.AsReadOnly();
		/// <summary>
		/// Name of the story flag that, while true, makes allowJourneyUI return false. BeginJourney
		/// clears it through EnableJourneyUIAtInkLevel, so each journey starts with the UI allowed
		/// unless the story sets it again.
		/// </summary>
		const string kDisallowJourneyUI = "disallow_journey_UI";
		
		/// <summary>
		/// Heading in radians (a quarter of pi) that headingAngle returns before there is a route
		/// history to take a heading from.
		/// </summary>
		const float kPlayerTransportVisualHeading = (float)Math.PI / 4.0f;
		
		/// <summary>
		/// Six in the morning. It is the end of the forced rough-sleeping window and the earliest
		/// time journeys are offered to leave now. PassNightOnClock uses it to pick today's sunrise
		/// or tomorrow's.
		/// </summary>
		static readonly Time kPlayerMorningHour = Time.ForHours(6);
		/// <summary>
		/// Two in the morning. From this hour until kPlayerMorningHour, a player still in a city
		/// with no night running is made to sleep rough, and journey UI is withheld during the same
		/// window.
		/// </summary>
		static readonly Time kTimeToForceRoughSleeping = Time.ForHours(2);
		/// <summary>
		/// Game time that passes on the PreStorySkip layer before explore content is shown, outside
		/// the first day in London.
		/// </summary>
		static readonly Time kTimeToPassForExploreContent = Time.ForHours( 4 );
		/// <summary>
		/// VisitBank passes this much game time when the visit will end in begging (canBeg is
		/// true), instead of kTimeToPassForBanking.
		/// </summary>
		static readonly Time kTimeToPassForBegging = Time.ForHours( 8 );
		static readonly Time kTimeToPassForBanking = Time.ForHours( 2 );
		/// <summary>
		/// Sentinel for a bank timer that is not running. It is negative so bankFundsReady (which
		/// needs a value of at least zero) and bankTransferInProgress (which needs more than zero)
		/// are both false. bankUnused tests for exactly this value.
		/// </summary>
		static readonly Time kBankReadyForTransfer = Time.ForDays(-100);
		
		/// <summary>
		/// Both values are in exact health units (0 to kMaxExactHealth). With a maximum of 4000,
		/// 400 units is 10 points of displayed health and 150 units is 3.75 points.
		/// </summary>
		const int kHealthCostOfRoughNight = 400;
		const int kHealthBoostOfHotel = 150;
		
		#endregion
		
		#region Variables
		
		GameResources.MapData.ICityInfo _currentCity;
		
		PlayerState _state;
	
		/// <summary>
		/// Each event name is paired with the delegate registered for it, so UnregisterGameEvents
		/// can remove the same delegate instances that SetupGameEvents added.
		/// </summary>
		IList<Utils.Pair<string, System.EventHandler<DynamicEvent.Args>>> _eventHandlers = new List<Utils.Pair<string, System.EventHandler<DynamicEvent.Args>>> ();
	
		/// <summary>
		/// Cities in arrival order, added by MarkArrivalIntoCity. A city can appear more than once,
		/// and numberOfCitiesVisited counts entries, not distinct cities.
		/// </summary>
		List<GameResources.MapData.ICityInfo> _visitedCities;
	
		/// <summary>
		/// Finished and partial legs, added on arrival and on story-forced course changes.
		/// headingAngle and dateLineCrossed read from it.
		/// </summary>
		GameData.Journeys.RouteHistory _routeHistory;
		List<IIncident> _historyOfIncidents;

		/// <summary>
		/// Purchase price per item; a repeat purchase stores the average of the old and new price.
		/// Profit checks when selling, and Fogg's sales advice, compare against it.
		/// </summary>
		Dictionary<GameResources.Items.IItem, GameData.MoneyValue> _pricesAtWhichItemsWerePurchased;
		/// <summary>
		/// The journey in progress, or null while the player is in a city. ResetJourneyInfo clears
		/// it on arrival, after ArriveAtCity has copied it to previousJourney.
		/// </summary>
		IActiveJourneyMutable _activeJourney;
		/// <summary>
		/// Transport graphic that replaces the journey's own transport type. BeginJourney sets it
		/// to the journey's initial type, story actions change it, and ArriveAtCity clears it.
		/// </summary>
		string _transportOverride;
		string _audioscapeNameOverride;
		string _currentCharacter;
		/// <summary>
		/// Gates UpdateTravelling. It is turned off while a journey story section is showing, so
		/// progress and arrival wait until FinishStorySection turns it back on.
		/// </summary>
		bool _travellingActive;
		/// <summary>
		/// Scratch sets that visibleJourneysWorldwide clears and refills on every call. The
		/// collection it returns is therefore a view over this same set, and its contents change on
		/// the next call.
		/// </summary>
		HashSet<GameResources.MapData.IJourneyInfo> _cachedVisibleJourneysWorldwide = new HashSet<GameResources.MapData.IJourneyInfo>();
		HashSet<string> _knownJourneySets = new HashSet<string>();
		/// <summary>
		/// Set when the city's overnight or explore story has been shown. Both are reset on each
		/// arrival and decide whether later city stories fall back to generic content.
		/// </summary>
		bool _storyContentSeenForOvernight;
		bool _storyContentSeenForExplore;
		bool _foggGivenSalesAdvice;
		/// <summary>
		/// Items and item sets Fogg has already commented on, so each comment is made once. Both
		/// are saved by name.
		/// </summary>
		HashSet<GameResources.Items.IItem> _foggNotedGainOfItem;
		HashSet<GameResources.Items.IItemSet> _foggNotedGainOfItemSet;
		bool _tutorialisedTimeSkip;
		
		bool _allTravelDisabled;
	
		/// <summary>
		/// Stays false until the first MarketExit, which sets it and raises VisitedFirstMarket
		/// once.
		/// </summary>
		bool _firstMarketVisit;
		/// <summary>
		/// Start of the day on which a bank transfer can be collected, or kBankReadyForTransfer
		/// when no transfer is running.
		/// </summary>
		Time _bankTimer;
		bool _cityBankDisabled;
		/// <summary>
		/// Set when the player sleeps rough. While set, canStayInHotel is false and the overnight
		/// story does not count as seen. FinishStorySection clears it once the city story ends.
		/// </summary>
		bool _forcedToSleepRough;
		List<Suitcase> _suitcases;
		
		/// <summary>
		/// Every clue grouped by the city it belongs to. _freshClues holds the same clue objects
		/// that are still marked new.
		/// </summary>
		Dictionary<GameResources.MapData.ICityInfo, IList<GameData.Clues.Clue>> _cluesByCity;
		List<GameData.Clues.Clue> _freshClues;
		/// <summary>
		/// Days of bribe bought, keyed by journey set name, so a bribe on one journey counts for
		/// every journey in its set. Cleared on each arrival.
		/// </summary>
		Dictionary<string, int> _bribes;
		/// <summary>
		/// Items bought in the current city. Cleared on arrival. PollFoggWithContext reads it for
		/// market commentary, and ReturnItemToMarket removes entries.
		/// </summary>
		List<GameResources.Items.IItem> _purchasesFromCurrentCity;
		
		/// <summary>
		/// Extra luggage capacity bought, keyed by route name. Cleared on each arrival.
		/// </summary>
		Dictionary<string, int> _extraLuggageForTransports;
		
		/// <summary>
		/// One route plan for the selected city and one for the city under the pointer, rebuilt by
		/// RefreshCalculatedRoutes.
		/// </summary>
		GameResources.MapData.RouteFinder.RouteFinder _routeFinder;
		GameResources.MapData.RouteFinder.RouteFinder _hoverRouteFinder;
		
		/// <summary>
		/// Conversation state per character. Created lazily; Fogg's entry is dropped on each
		/// arrival so his topics can be used again on the next journey.
		/// </summary>
		Dictionary<GameResources.Conversation.ICastMember, ConversationHistory> _conversationHistories;
		HashSet<ConverseLink> _conversationLinksNotToBeReused;
		
		/// <summary>
		/// Last partition of available journeys. RefreshJourneyAvailability compares against it, so
		/// PlayerJourneyAvailabilityChanged is raised only when either set really changes.
		/// </summary>
		HashSet<GameResources.MapData.IJourneyInfo> _journeysAvailableToLeaveNow;
		HashSet<GameResources.MapData.IJourneyInfo> _journeysAvailableToLeaveLater;
	
		/// <summary>
		/// Cities where the player has explored, or where travel was disabled. Journeys starting
		/// from these cities become visible.
		/// </summary>
		HashSet<GameResources.MapData.ICityInfo> _exploredCities;
	
		/// <summary>
		/// Top of the exact health counter. HealthFromInkHealth maps 0 to this value onto the
		/// displayed 0 to 100 scale.
		/// </summary>
		const int kMaxExactHealth = 4000;
		
		/// <summary>
		/// Holds the clock listeners added in Awake, so OnDestroy can remove them together.
		/// </summary>
		DynamicEventHelper _eventHelper = new DynamicEventHelper();
		
		#endregion
		
		/// <summary>
		/// Builds every collection before anything can use it, registers the story action
		/// callbacks, fills the suitcases from current story item counts without commentary, and
		/// subscribes to game and clock events. Play starts from a later call such as
		/// SetupInLondon.
		/// </summary>
		void Awake() {
			_visitedCities = new List<GameResources.MapData.ICityInfo>();
			_exploredCities = new HashSet<GameResources.MapData.ICityInfo>();
			_routeHistory = new GameData.Journeys.RouteHistory();
			_historyOfIncidents = new List<IIncident>();
			_journeysAvailableToLeaveNow = new HashSet<GameResources.MapData.IJourneyInfo>();
			_journeysAvailableToLeaveLater = new HashSet<GameResources.MapData.IJourneyInfo>();
			_pricesAtWhichItemsWerePurchased = new Dictionary<GameResources.Items.IItem, GameData.MoneyValue>();
			// No bank transfer is pending at the start.
			_bankTimer = kBankReadyForTransfer;
			SetupInkActionObservers();

			_firstMarketVisit = false;
			_tutorialisedTimeSkip = false;
			_storyContentSeenForOvernight = false;
			_storyContentSeenForExplore = false;
			_allTravelDisabled = false;

			_cluesByCity = new Dictionary<GameResources.MapData.ICityInfo, IList<GameData.Clues.Clue>>();
			_freshClues = new List<GameData.Clues.Clue>();
			_bribes = new Dictionary<string, int>();
			_purchasesFromCurrentCity = new List<GameResources.Items.IItem>();
			_foggNotedGainOfItem = new HashSet<GameResources.Items.IItem>();
			_foggNotedGainOfItemSet = new HashSet<GameResources.Items.IItemSet>();
			
			_extraLuggageForTransports = new Dictionary<string, int>();
			
			_conversationHistories = new Dictionary<ICastMember, ConversationHistory>();
			_conversationLinksNotToBeReused = new HashSet<ConverseLink>();
		
			amountSpentOnTrip = MoneyValue.zero;
			lastMoneyObserved = MoneyValue.zero;
			usedAHotel = false;
			
			// Item counts already in the story get cases here. Reporting is off so Fogg says
			// nothing about starting items.
			RefreshSuitcasesNotingAcquisitions(reportAcquisitions: false);
			
			// One listener per supported game event turns each event into a recorded incident.
			SetupGameEvents();
			
			// Finishing a timed layer can start story content or pause the clock, so this handler
			// is skipped while the player object is inactive.
			_eventHelper.AddListener("ClockFinishedTimeCommandOnLayer", delegate(object source, DynamicEvent.Args args) {
				if (this.gameObject.activeInHierarchy) {		// We don't want the player responding to time events when it's turned off. All other listeners must make the same check.
					OnFinishedPassedTimeOnLayer((ClockLayer)args.data["layer"]);
				}
			});
			// Hour and minute listeners are not gated on activity. The hour handler forces nights
			// and the minute handler refreshes which journeys can be taken now.
			_eventHelper.AddListener("ClockHourChanged", delegate(object source, DynamicEvent.Args args) {
				OnClockHourChanged((Time)args.data["time"]);
			});
			_eventHelper.AddListener("ClockMinuteChanged", delegate(object source, DynamicEvent.Args args) {
				OnClockMinuteChanged((Time)args.data["time"]);
			});
		}

		/// <summary>
		/// Removes only the clock listeners held by _eventHelper. Listeners added by
		/// SetupGameEvents are tracked separately in _eventHandlers and are removed through
		/// UnregisterGameEvents.
		/// </summary>
		void OnDestroy() {
			_eventHelper.RemoveAllListeners();
		}

		/// <summary>
		/// While enabled, the globe's player dot points back at this player. OnDisable clears the
		/// link so the dot does not read a disabled player.
		/// </summary>
		void OnEnable() {
			if (playerDot != null) {
				playerDot.player = this;
			}
		}
		
		void OnDisable() {
			if (playerDot != null) {
				playerDot.player = null;
			}
		}
		
		/// <summary>
		/// Runs every frame. UpdateTravelling derives journey progress from the clock's current
		/// time, so progress follows game time and not frame count.
		/// </summary>
		void Update() {
			UpdateTravelling(Time.deltaTime);
		}
		
		/// <summary>
		/// True only in the opening moment: in London, on day 1, within the 12 o'clock hour.
		/// SetupInLondon puts the clock at 12:30 on day 1.
		/// </summary>
		public bool isInLondonAtStartOfGame {
			get {
				return (currentCity != null && currentCity.isLondon) && (clock.currentTime.days == 1 && clock.currentTime.hoursPart.hours == 12);
			}
		}
		
		/// <summary>
		/// Read through the globe view on each access. The value is null when no globe view exists.
		/// </summary>
		public GameViews.Globe.PlayerDot playerDot {		// Not quite perfect. If a player dot is coming and/or going, then this will have the wrong value. But it's close enough.
			get {
				return (GameViews.Static.globeView != null) ? GameViews.Static.globeView.player : null;
			}
		}
		
		/// <summary>
		/// Builds text such as "In Paris on day 3 at ...", or "Travelling by ..." during a journey.
		/// With neither a city nor a journey, the location part is null and the result starts with
		/// " on day".
		/// </summary>
		public string descriptionOfSituation {
			get {
				GameResources.MapData.ICityInfo currentCity = this.currentCity;
				IActiveJourney activeJourney = this.activeJourney;
				Time time = clock.currentTime;
				
				int dayNumber = (int)time.days;
				string timeString = TextGen.Calendar.TimeInWordsForTime(time.hoursPart);
				string locationString = null;
				
				if (currentCity != null) {
					locationString = "In " + currentCity.displayName;
				} else if (activeJourney != null) {
					locationString = "Travelling by " + activeJourney.journey.routeName;
				}
				locationString = locationString + " on day " + dayNumber.ToString() + " at " + timeString;
				return locationString;
			}
		}
		
		#region Properties

		/// <summary>
		/// Display name taken from the game's store object.
		/// </summary>
		public string playerName {
			get {
				return game.store.userDisplayName;
			}
		}
		
		/// <summary>
		/// Passes straight through to the globe's player dot, so it needs a globe view with a dot.
		/// </summary>
		public bool focussed {
			get { return playerDot.focussed; }
			set { playerDot.focussed = value; }
		}
		
		public GameResources.MapData.ICityInfo currentCity {
			get {
				return _currentCity;
			}
			private set {
				_currentCity = value;
			}
		}
		
		/// <summary>
		/// Where the player is or is heading: the current city, otherwise the active journey's
		/// destination. Needs an active journey when there is no current city. valueForContinent
		/// and JourneySuitableForCluingGivenState rely on it.
		/// </summary>
		public GameResources.MapData.ICityInfo nextScheduledCity {
			get {
				return currentCity ?? activeJourney.destinationCity;
			}
		}
	
		/// <summary>
		/// Every assignment keeps the clock in step with the state. Entering a story state pauses
		/// on StoryPause and cancels any pending clock-tap skip so it does not run after the story.
		/// Leaving cancels the pause. PlayerChangedState is raised even when the value has not
		/// changed.
		/// </summary>
		public PlayerState state {
			get {
				return _state;
			}
			set {
				_state = value;
		
				if (inAStoryState) {
					clock.PauseTime(ClockLayer.StoryPause);
					clock.CancelTimeCommandForLayer(ClockLayer.ClockTapSkip);
				} else {
					clock.CancelTimeCommandForLayer(ClockLayer.StoryPause);
				}
		
				DynamicEvent.Raise("PlayerChangedState", new Dictionary<string, object>() { { "state", _state } });
			}
		}
		
		#endregion
	
		#region Setup
	
		/// <summary>
		/// Puts a new game in London on day 1 at 12:30 in the City state with no journey. The debug
		/// branch also grants money, marks London explored and starts the clock, which the normal
		/// path leaves to FinishStorySection after the intro story.
		/// </summary>
		public void SetupInLondon() {
			currentCity = mapData.cities["London"];
			
			if (Constants.kSkipLondonIntro) {		// A debug flag, allowing quicker progress through the game while developing.
				EditInkFlag("seen_intro", true);			// But we still want Fogg to record the stuff we'll present in a story.
				money = MoneyValue.ForPounds(4000);
				storyContentSeenForExplore = true;
				_exploredCities.Add(_currentCity);

				SetWithoutFoggTo(false);
				StartClock();
			}
			
			// Setting state here also cancels any StoryPause, since City is not a story state.
			state = PlayerState.City;
			activeJourney = null;
			_purchasesFromCurrentCity = new List<GameResources.Items.IItem>();		// We can't use purchaseItemNamesFromCurrentCity as its setter is not set up correctly until RefreshSuitcasesNotingAcquisitions has been called, and that requires suitcases to have been initialised etc. Sorry, world.
			clock.currentTime = Time.ForDaysHoursAndMinutes(1, 12, 30);		// The Day In London is 1, not -1.
		}
		
		/// <summary>
		/// Starts the slow background tick, then a tutorial tick running until the London to Paris
		/// train's next departure. When that tick finishes, OnFinishedPassedTimeOnLayer pauses the
		/// clock on TutorialPause.
		/// </summary>
		public void StartClock() {		// This should be done at a slightly higher level than the player, I suspect.
			clock.PassTimeAtSpeed(30.0f, ClockLayer.SlowTick);

			GameResources.MapData.ICityInfo london = mapData.cities["London"];
			GameResources.MapData.ICityInfo paris = mapData.cities["Paris"];
			GameResources.MapData.IJourneyInfo train = london.GetOutboundJourneyTo(paris);
			
			// Flexible timing is honoured, so a flexibly timed train would put the tutorial target
			// at most one hour ahead.
			Time departureTime = DepartureTimeIfLeavingNowForJourney(train, ignoreFlexibleTimings: false);
			clock.PassTimeUntilGameTime(departureTime, 30.0f, ClockLayer.TutorialTick);
		}
	
		#endregion
		
		#region Clock
		
		#region Utilities
		
		/// <summary>
		/// Sorts clock layers into ordinary ticking (true) and pauses or skips (false). Any layer
		/// not listed here, such as EpiloguePause, falls through with the initial false.
		/// </summary>
		public bool TimeLayerIsNormalGameTime(ClockLayer timeLayer)
		{
			bool normalGameTime = false;
			switch (timeLayer) {
				case ClockLayer.SkipEntireDays:
				case ClockLayer.TutorialPause:
				case ClockLayer.Skip:
				case ClockLayer.GlobeRoutePause:
				case ClockLayer.JourneyPause:
				case ClockLayer.MarketPause:
				case ClockLayer.ClockTapSkip:
				case ClockLayer.Night:		// This is the hour-by-hour time passing you'll see when sleeping, but not the event that initiates that sequence.
				case ClockLayer.PreStorySkip:
				case ClockLayer.StoryPause:
					normalGameTime = false;
					break;
					
				case ClockLayer.ConversationTick:
				case ClockLayer.MarketTick:
				case ClockLayer.Journey:
				case ClockLayer.TutorialTick:
				case ClockLayer.SlowTick:
					normalGameTime = true;
					break;
			}
			return (normalGameTime);
		}
		
		/// <summary>
		/// The states in which a story is being prepared or shown. The state setter uses this to
		/// pause the clock, and readyForStory combines it with the clock layers.
		/// </summary>
		bool inAStoryState {
			get {
				switch (state) {
				case PlayerState.ExploreCityStory:
				case PlayerState.OvernightCityStory:
				case PlayerState.BankStory:
				case PlayerState.JourneyStory:
				case PlayerState.JourneyReadNewspaper:
					return true;
				
				case PlayerState.City:
				case PlayerState.Travelling:
				case PlayerState.Conversation:
					return false;
				
				default:
					return false;
				}
			}
		}
		
		#endregion
		
		#endregion
		
		#region Incidents
		
		/// <summary>
		/// Adds a listener for each event name Incident supports and keeps each delegate so
		/// UnregisterGameEvents can remove it.
		/// </summary>
		void SetupGameEvents() {
			foreach (string eventName in Incident.supportedGameEventNames) {
				EventHandler<DynamicEvent.Args> eventHandler = DynamicEvent.AddListener(eventName, delegate(object source, DynamicEvent.Args args) {
					GameEventCausedIncident(args);
				});
				_eventHandlers.Add (new Utils.Pair<string, EventHandler<DynamicEvent.Args>> (eventName, eventHandler));
			}
		}
		
		void UnregisterGameEvents() {
			foreach (var eventHandler in _eventHandlers) {
				DynamicEvent.RemoveListener(eventHandler.first, eventHandler.second);
			}
			_eventHandlers.Clear();
		}

		/// <summary>
		/// Wraps the event as an incident, appends it, then re-sorts the history by clock time. The
		/// list stays in time order even if an event arrives carrying an earlier time.
		/// </summary>
		void GameEventCausedIncident(DynamicEvent.Args eventArgs) {
			Incident incident = Incident.IncidentWithGameEvent(eventArgs);
			_historyOfIncidents.Add(incident);
			_historyOfIncidents.Sort(delegate(IIncident lhs, IIncident rhs) {
				return lhs.clockTime.CompareTo(rhs.clockTime);
			});
		}
		
		#endregion
		
		#region Journey
		
		/// <summary>
		/// Order matters here. The new ActiveJourney takes its departure and arrival times from the
		/// current clock before any time passes. Tutorial layers are cancelled so the tutorial
		/// pause cannot stop the skip. PlayerLeftCity is raised while currentCity is still set, and
		/// only then is currentCity cleared.
		/// </summary>
		public void BeginJourney(GameResources.MapData.IJourneyInfo journey) {
			_audioscapeNameOverride = null;
			
			// Clears any bank transfer still running from the city being left.
			ResetBank();		// In case the player was still accruing funds on leaving the last city, should s/he stay there.
			
			// Travelling is not a story state, so this also cancels any StoryPause.
			state = PlayerState.Travelling;
			EnableJourneyUIAtInkLevel();

			activeJourney = new ActiveJourney ( journey, DepartureTimeIfLeavingNowForJourney ( journey, ignoreFlexibleTimings: false ), ArrivalTimeIfLeavingNowForJourney ( journey ) );
			
			_transportOverride = journey.info.initialTransportType;

			clock.CancelTimeCommandForLayer(ClockLayer.TutorialTick);
			clock.CancelTimeCommandForLayer(ClockLayer.TutorialPause);
			// Jumps game time to the journey's start on the Skip layer.
			clock.PassTimeUntilGameTime(activeJourney.startTime, 0.2f, Time.ForSeconds(2), Time.ForSeconds(4), ClockLayer.Skip);
			// Starts the Journey layer running toward the next story point or the arrival,
			// whichever comes first.
			RefreshJourneyClock();
			
			// UpdateTravelling begins tracking progress from the next frame.
			SetTravellingActive (true);
			
			DynamicEvent.Raise("PlayerLeftCity", new Dictionary<string, object> () { { "city", currentCity } });
			currentCity = null;
	
			DynamicEvent.Raise("PlayerBeganTravellingTo", new Dictionary<string, object> () { { "city", journey.destinationCity } });
		}

		/// <summary>
		/// Restarts the Journey clock layer toward the next story chunk or the arrival, whichever
		/// is earlier. aggregateTimeLeft starts very large, so the restart happens unless a Journey
		/// layer is already running with journey UI disallowed. In that case it is that layer's
		/// remaining game time multiplied by its speed, and the command is kept when that value is
		/// within the jump floor and aims at the same completion time.
		/// </summary>
		public void RefreshJourneyClock() {
			Time aggregateTimeLeft = Time.ForSeconds(1000000);
			
			if (clock.IsLayerActive(ClockLayer.Journey) && allowJourneyUI == false) {
				float latestSpeed = clock.SpeedOnLayer(ClockLayer.Journey);
				Time journeyLayerTimeRemaining = clock.LayerCompletionTime(ClockLayer.Journey) - clock.currentTime;
				aggregateTimeLeft = journeyLayerTimeRemaining * latestSpeed;
			}
			// Any earlier JourneyPause is always cleared first. It is then put back only if time
			// is still paused.
			clock.CancelTimeCommandForLayer(ClockLayer.JourneyPause);
			
			if (journeyTimePaused) {
				clock.PauseTime(ClockLayer.JourneyPause);
			} else {
				// Only schedules travel while the next story chunk is still ahead. Otherwise
				// UpdateTravelling hands over to the story on its next frame.
				if (activeJourney != null && activeJourney.timeOfNextStoryChunk > clock.currentTime) {
					float speedMultiplier;
					Time minimumTimeOnLayer, maximumTimeOnLayer;
					
					// Speed is 5 once journey UI is allowed and the departure story has been seen,
					// and 2 otherwise. The minimum time on the layer follows the same choice.
					if (allowJourneyUI && activeJourney.seenDepartureContent) {
						speedMultiplier = 5.0f;
						minimumTimeOnLayer = TimeToNextEventOnJourneyWithUI ( true );
					} else {
						speedMultiplier = 2.0f;
						minimumTimeOnLayer = TimeToNextEventOnJourneyWithUI ( false );
					}
					
					Time minimumTimeFromAggregateOfJourneyToPreventJump;
					
					// The waiting floor is used only when journey UI is not allowed after the
					// departure story has been seen. The larger of the two minimums is then kept.
					if ( allowJourneyUI || !activeJourney.seenDepartureContent ) {
						minimumTimeFromAggregateOfJourneyToPreventJump = TimeToNextEventWhileWaiting ( false );
					} else {
						minimumTimeFromAggregateOfJourneyToPreventJump = TimeToNextEventWhileWaiting ( true );
					}
					
					
					minimumTimeOnLayer = Time.Max ( minimumTimeOnLayer, minimumTimeFromAggregateOfJourneyToPreventJump );
					Time journeyCompletionTime = Time.Min ( activeJourney.timeOfNextStoryChunk, activeJourney.arrivalTime );
					// The layer is restarted when there is more than the floor of time left, or
					// when its target no longer matches, for example after a story action moved
					// the arrival.
					if (aggregateTimeLeft > minimumTimeFromAggregateOfJourneyToPreventJump|| journeyCompletionTime != clock.LayerCompletionTime(ClockLayer.Journey)) {
						clock.CancelTimeCommandForLayer(ClockLayer.Journey);
						clock.PassTimeUntilGameTime(journeyCompletionTime, speedMultiplier, minimumTimeFromAggregateOfJourneyToPreventJump, minimumTimeOnLayer, ClockLayer.Journey);
					}
				}
			}
		}
		
		/// <summary>
		/// Interpolates between the two configured floors by game progress, where progress is
		/// dayNumber / 80 capped at 1. For example, on day 20 the result is a quarter of the way
		/// from the first value to the second; from day 80 on it is the second value.
		/// </summary>
		Time TimeToNextEventWhileWaiting ( bool justWaiting ) {
			float progress = Mathf.Min ( dayNumber / 80.0f, 1.0f );
			if ( justWaiting == false ) {
				return Time.Lerp ( GameData.Constants.Time.kTimeJourneyMinimumToNextEvent [ 0 ], GameData.Constants.Time.kTimeJourneyMinimumToNextEvent [ 1 ], progress );
			} else {
				return Time.Lerp ( GameData.Constants.Time.kTimeJourneyMinimumToNextEventWhenWaiting [ 0 ], GameData.Constants.Time.kTimeJourneyMinimumToNextEventWhenWaiting [ 1 ], progress );
			}
		}

		/// <summary>
		/// Same day-based interpolation as TimeToNextEventWhileWaiting, using the pair of intervals
		/// for visible or hidden journey UI.
		/// </summary>
		Time TimeToNextEventOnJourneyWithUI ( bool UIIsVisible ) {
			float progress = Math.Min( dayNumber / 80.0f, 1.0f );
			if ( UIIsVisible ) {
				return Time.Lerp ( GameData.Constants.Time.kTimeJourneyToNextEventWithUI [ 0 ], GameData.Constants.Time.kTimeJourneyToNextEventWithUI [ 1 ], progress );
			} else {
				return Time.Lerp ( GameData.Constants.Time.kTimeJourneyToNextEventWithoutUI [ 0 ], GameData.Constants.Time.kTimeJourneyToNextEventWithoutUI [ 1 ], progress );
			}
		}
		
		/// <summary>
		/// Midnight at the start of the next day, or the arrival if that is earlier. At day 3 10:00
		/// with arrival at day 3 18:00 this gives the arrival; with arrival on day 5 it gives the
		/// start of day 4.
		/// </summary>
		Time journeyDayEndTime {
			get {
				Time arrivalTime = activeJourney.arrivalTime;
				Time targetTime = Time.ForDays((int)clock.currentTime.days + 1);
				targetTime = Time.Min(targetTime, arrivalTime);
				return targetTime;
			}
		}
	
		/// <summary>
		/// Acts only on a real change. It reschedules the journey clock, and raises
		/// PlayerJourneyTimeSegmentContinued only when unpausing.
		/// </summary>
		public void SetJourneyTimePaused(bool journeyTimePaused) {
			if (this.journeyTimePaused != journeyTimePaused) {
				this.journeyTimePaused = journeyTimePaused;
				RefreshJourneyClock();
				if (this.journeyTimePaused == false) {
					DynamicEvent.Raise("PlayerJourneyTimeSegmentContinued");
				}
			}
		}
		
		void SetTravellingActive(bool active) {
			_travellingActive = active;
		}
	
		/// <summary>
		/// Progress comes from the clock time clamped to the journey's span, so a skip straight
		/// past the arrival still gives full progress. A journey with no distance or no duration
		/// arrives at once.
		/// </summary>
		void UpdateTravelling(Time deltaTime) {
			if (_activeJourney != null && _travellingActive) {
				float targetDistance = activeJourney.distance;
				Time startTime = activeJourney.startTime;
				Time arrivalTime = activeJourney.arrivalTime;

				if (targetDistance == 0 || arrivalTime <= startTime) {
					ArriveAtCity(activeJourney.destinationCity);
				} else {
					Time time = Time.Clamp(clock.currentTime, startTime, arrivalTime);
					activeJourney.overallProgress = activeJourney.journeyWithTiming.ProgressAtTime(time);
					// Reaching the next story point starts the departure story first, if it is
					// still pending, otherwise a mid-journey section. Either one clears
					// _travellingActive.
					if (activeJourney.overallProgress >= activeJourney.nextStorySectionProgress) {
						if (activeJourney.departureContentPending) {
							BeginJourneyDepartureStorySection();
						} else {
							BeginMidJourneyStorySection();
						}
					}
					// Checked again after the story branch, so a story section that stopped
					// travelling delays the arrival until FinishStorySection.
					if (_travellingActive && activeJourney.overallProgress >= 1) {
						ArriveAtCity(activeJourney.destinationCity);
					}
				}
			}
		}
		
		/// <summary>
		/// Applies the journey's health change and records the finished leg while activeJourney and
		/// _transportOverride are still set, because mostRecentTransportType reads both.
		/// MarkArrivalIntoCity then clears the journey. Fogg is polled last so his remarks see the
		/// new city.
		/// </summary>
		public void ArriveAtCity(GameResources.MapData.ICityInfo city) {
			SetTravellingActive (false);
			
			UpdateHealthOnJourney ();
			
			previousJourney = activeJourney.journey;
			if (activeJourney.journeyWithTiming != null) {
				IRouteHistoryItem item = _routeHistory.AddItemWithJourneyWithTimeScale(activeJourney.journeyWithTiming);
				DynamicEvent.Raise("PlayerRouteHistoryChanged");
				item.transportType = mostRecentTransportType;
			}

			_transportOverride = null;
		
			MarkArrivalIntoCity(city);
			if (backInLondon) {
				// Arriving back in London stops the clock on the epilogue pause.
				clock.PauseTime(ClockLayer.EpiloguePause);
			}
			PollFoggWithContext(FogginatorContext.ArrivingInCity);
		}
		
		/// <summary>
		/// Health change for the journey, from the number of story sections told so far. It does
		/// nothing without Fogg, and it runs both on arrival and each time a night passes on the
		/// clock.
		/// </summary>
		void UpdateHealthOnJourney() {
			if (activeJourney != null && !withoutFogg) {
				int healthChange = gameData.journeyData.HealthChangeOfJourneyOnDay(activeJourney.journey, activeJourney.journeyStorySectionsTold);
				AlterHealthBy(healthChange);
			}
		}
		
		/// <summary>
		/// Stops progress and cancels any night in progress, so the story section does not show
		/// while a night is still running.
		/// </summary>
		void SetupForJourneyStorySection() {
			SetTravellingActive (false);

			if (clock.IsLayerActive(ClockLayer.Night)) {
				clock.CancelTimeCommandForLayer(ClockLayer.Night);
			}
		}
		
		/// <summary>
		/// Marks the departure content as seen, so the next story point on this journey is a
		/// mid-journey section.
		/// </summary>
		void BeginJourneyDepartureStorySection() {
			activeJourney.seenDepartureContent = true;
			
			SetupForJourneyStorySection();
			
			state = PlayerState.JourneyStory;
			DynamicEvent.Raise("PlayerJourneyStoryPoint");
		}
		
		/// <summary>
		/// Counts the section told before the story starts. UpdateHealthOnJourney and
		/// SetInkVariablesForStoryType read this count.
		/// </summary>
		void BeginMidJourneyStorySection() {
			SetupForJourneyStorySection();
			
			activeJourney.journeyStorySectionsTold++;
			state = PlayerState.JourneyStory;
			DynamicEvent.Raise("PlayerJourneyStoryPoint");
		}
		
		/// <summary>
		/// Called when any story section ends. Clues from the story are given speakers first, and
		/// current character text is read from the story. Then the journey resumes, or the journey
		/// ends, or the city flags are updated. Suitcases are then brought in line with any items
		/// the story gave or took, with Fogg noting gains, before journeys are refreshed.
		/// </summary>
		public void FinishStorySection() {
			GenerateSpeakersForNewNullSpeakerClues();
			currentCharacter = TextMarkup.Parse ( game.TextFromInkAt("character_string") );
			
			if (activeJourney != null) {
				// After reading the newspaper, or from 22:00 on, the travel menu is disabled for
				// the rest of the segment.
				if (_state == PlayerState.JourneyReadNewspaper) {
					activeJourney.DisableTravelMenu ( true );
				}
				else if(clock.currentTimeOfDay.hours >= 22){
					activeJourney.DisableTravelMenu ( true );
				}
				else{
					activeJourney.DisableTravelMenu ( false );
				}
				// A story shown right at the end of the journey completes the arrival that
				// UpdateTravelling held back.
				if (activeJourney.overallProgress >= 1) {
					ArriveAtCity (activeJourney.destinationCity);
				} else {
					SetTravellingActive (true);
					state = PlayerState.Travelling;
					DynamicEvent.Raise("PlayerFinishedJourneyStory");
				}
				RefreshJourneyClock ();
				PollFoggWithContext(FogginatorContext.OnJourney);
			} else {
				if (_state == PlayerState.ExploreCityStory) {
					storyContentSeenForExplore = true;
				}
				// A night forced rough does not count as the city's overnight story, so the proper
				// overnight content can still appear later.
				if (_state == PlayerState.OvernightCityStory && !_forcedToSleepRough) {
					_storyContentSeenForOvernight = true;
				}
				
				DynamicEvent.Raise("PlayerFinishedCityStory", new Dictionary<string, object> () { { "city", currentCity } });
				
				state = PlayerState.City;
				
				// The first city story (the London intro) is what starts the clock in a normal
				// game.
				if (clock.IsLayerActive(ClockLayer.SlowTick) == false) {
					StartClock ();
				}
				
				_forcedToSleepRough = false;
			}
			RefreshSuitcasesNotingAcquisitions(true);
			
			PollFoggWithContext(FogginatorContext.AfterStory);
			RefreshJourneyAvailability();
		}
		
		/// <summary>
		/// Shared by normal arrivals and teleports. It resets the per-city market, bank and story
		/// state and the per-journey state, including activeJourney, before announcing the arrival.
		/// </summary>
		void MarkArrivalIntoCity( GameResources.MapData.ICityInfo city ) {
			currentCity = city;
			state = PlayerState.City;
			_visitedCities.Add ( city );
			ResetMarketInfo ();
			ResetBank ();
			ResetCityStoryFlags ();
			ResetJourneyInfo ();
		
			DynamicEvent.Raise("PlayerArrivedAtCity", new Dictionary<string, object> () { { "city", city }, {"time", clock.currentTime} });
			audioscapeNameOverride = null;
			
			ParseAnalytics.TrackEventAsync("ArrivedInCity", new Dictionary<string, string>() { { "City name", city.name }, });
		}

		bool foggGivenSalesAdvice {
			get {
				return _foggGivenSalesAdvice;
			}
		}
	
		/// <summary>
		/// Clears the per-city flags. It also sets the story's midjourney flag to false so content
		/// sees the player as no longer travelling.
		/// </summary>
		void ResetCityStoryFlags() {
			_storyContentSeenForOvernight = false;
			storyContentSeenForExplore = false;
			_cityBankDisabled = false;
			_foggGivenSalesAdvice = false;
			EditInkFlag("midjourney", false);
		}
		
		void ResetMarketInfo() {
			_purchasesFromCurrentCity = new List<GameResources.Items.IItem>();
		}
		
		/// <summary>
		/// Bribes and extra luggage apply only to the stay in which they were bought. Fogg's
		/// conversation history is dropped so his topics can be used again. PlayerPlannedRoute is
		/// raised with a null routeFinder so views drop the old plan.
		/// </summary>
		void ResetJourneyInfo() {
			activeJourney = null;
			_bribes = new Dictionary<string, int>();
			_extraLuggageForTransports = new Dictionary<string, int>();
			RemoveConversationHistoryForFogg();
			routeFinder = null;
			DynamicEvent.Raise("PlayerPlannedRoute");
		}

		#endregion
		
		#region Current description
	
		/// <summary>
		/// The current city's location, otherwise the active journey's position, otherwise zero.
		/// </summary>
		public Vector2 coordinates {
			get {
				var currentCity = this.currentCity;
				if (currentCity != null) {
					return currentCity.location;
				} else if (activeJourney != null) {
					return activeJourney.coordinates;
				} else {
					return Vector2.zero;
				}
			}
		}
		
		/// <summary>
		/// While travelling, the journey's own heading. After at least two city visits, the heading
		/// at the far end of the last recorded leg. Otherwise a fixed diagonal.
		/// </summary>
		public float headingAngle {
			get {
				if (activeJourney != null) {
					return activeJourney.headingDirection;
				} else {
					if (_visitedCities.Count >= 2) {
						var journey = routeHistory.lastHistoryItem.journey;
						return journey.HeadingDirectionAtDistance(journey.surfaceDistance);
					} else {
						return kPlayerTransportVisualHeading;
					}
				}
			}
		}
		
		public IActiveJourneyMutable activeJourney {
			get { return _activeJourney; }
			set {
				_activeJourney = value;
			}
		}
		
		#endregion
		
		#region Journey availability
		
		/// <summary>
		/// Splits the currently available journeys into those sailing today after 6:00 and all
		/// others. For example, at 05:30 a journey sailing today is listed for later until the
		/// first minute tick at or after 06:00 moves it. Runs every clock minute, but raises its
		/// event only when a set changes.
		/// </summary>
		void RefreshJourneyAvailability() {
			HashSet<GameResources.MapData.IJourneyInfo> leaveNowJourneys = new HashSet<GameResources.MapData.IJourneyInfo>();
			HashSet<GameResources.MapData.IJourneyInfo> leaveLaterJourneys = new HashSet<GameResources.MapData.IJourneyInfo>();
			foreach (GameResources.MapData.IJourneyInfo journey in currentAvailableJourneys) {
				if (DaysUntilNextSailingOf(journey) == 0 && clock.currentTimeOfDay >= kPlayerMorningHour) {		// Don't offer journeys until the morning is a bit advanced.
					leaveNowJourneys.Add(journey);
				} else {
					leaveLaterJourneys.Add(journey);
				}
			}
		
			if (!leaveNowJourneys.SetEquals(journeysAvailableToLeaveNow) || !leaveLaterJourneys.SetEquals(journeysAvailableToLeaveLater)) {
				_journeysAvailableToLeaveLater = leaveLaterJourneys;
				_journeysAvailableToLeaveNow = leaveNowJourneys;
				DynamicEvent.Raise("PlayerJourneyAvailabilityChanged");
			}
		}

		#endregion
	
		#region Status
		
		/// <summary>
		/// Moves the player straight into a city, arriving without a journey. Money is raised to at
		/// least £4000 but never lowered. The tutorial layers are cancelled, and the clock view and
		/// story view are closed through the game controller before arrival.
		/// </summary>
		public void TeleportPlayerTo(GameResources.MapData.ICityInfo city) {
			SetWithoutFoggTo(false);		// Must happen before StartClock, as new journeys must be more visible due to Fogg in order to appear in globe view, requiring PlayerJourneyAvailabilityChanged, which depends on withoutFogg being false.
			
			if (!clock.IsLayerActive(ClockLayer.SlowTick)) {		// We don't start the clock at game startup.
				StartClock();
			}
		
			clock.CancelTimeCommandForLayer(ClockLayer.TutorialTick);
			clock.CancelTimeCommandForLayer(ClockLayer.TutorialPause);
		
			GameController gameController = game.gameController;
			
			MoneyValue desiredCash = MoneyValue.ForPounds(4000);
			if ( money < desiredCash ) {
				money = desiredCash;
			}
			
			gameController.ShowClockView ();
			gameController.StoryViewDidComplete ();
			
			MarkArrivalIntoCity(city);
		}
		
		public bool backInLondon {
			get {
				return currentCity != null && currentCity.isLondon && numberOfCitiesVisited >= 2;		// We visit London twice: once to start the game, and once to escape. Gotta account for that in that counter.
			}
		}

		/// <summary>
		/// Back in London by day 80 on the date-line adjusted count. If the clock says day 81 after
		/// a date line crossing, the adjusted day is 80, so this still counts as a win.
		/// </summary>
		public bool won {
			get {
				return backInLondon && dayNumberAdjustedForDateLine <= 80;
			}
		}
		
		/// <summary>
		/// True once the trip ends either way, by returning to London or by the story's death flag.
		/// </summary>
		public bool completedRunthrough {		// This is used to force a save before showing the credits, which will be unlocked thereafter without the player actually getting back to london.
			get {
				return backInLondon || haveDied;
			}
		}

		/// <summary>
		/// Starts exploring the current city. The story is prepared after time passes on the
		/// PreStorySkip layer. When that layer finishes, StoryTimePassComplete picks the content.
		/// </summary>
		public void ExploreInCity() {
			state = PlayerState.ExploreCityStory;
			
			// Back in London the story starts at once, with no time passing.
			if (backInLondon) {
				GameResources.MapData.ICityInfo currentCity = this.currentCity;
				string knot = currentCity.daytimeContentKnot;
				
				if (string.IsNullOrEmpty(knot)) {
					knot = currentCity.allContextKnot;		// This handles the case where the player has gone to London a second time, as in that instance we don't have a daytime story to tell.. but maybe we do have another kind of London-specific content.
				}
				
				DynamicEvent.Raise("PlayerReadyForStory", new Dictionary<string, object> () { {"knot", knot}, {"context", StoryType.Explore} });
				return;
			}
			
			Time timeWhenWeWillHaveExplored;
			if (currentCity.isLondon) {
				timeWhenWeWillHaveExplored = Time.ForDaysHoursAndMinutes(1, 19, 0);		// 7pm on the first day, regardless of current time.
			} else {
				timeWhenWeWillHaveExplored = clock.currentTime + kTimeToPassForExploreContent;
			}
			
			// Only the hour within the target day is capped, at 23:00. For example, exploring from
			// 19:30 targets 23:00 the same day, while from 21:00 the target is 01:00 next day and
			// stays there.
			Time earliestExploreTime = Time.ForHours(23);
			timeWhenWeWillHaveExplored = Time.ForDays(timeWhenWeWillHaveExplored.days) + Time.Min(timeWhenWeWillHaveExplored.hoursPart, earliestExploreTime);
			
			// Never moves time backwards. This matters in London after 19:00 on day 1.
			timeWhenWeWillHaveExplored = Time.Max(timeWhenWeWillHaveExplored, clock.currentTime);
			
			// While the tutorial is paused no time passes, and during the tutorial tick the
			// explore never runs past the tutorial's end.
			if (clock.IsLayerActive(ClockLayer.TutorialPause)) {
				timeWhenWeWillHaveExplored = clock.currentTime;
			}
			else if (clock.IsLayerActive(ClockLayer.TutorialTick)) {
				Time tutorialCompletionTime = clock.LayerCompletionTime(ClockLayer.TutorialTick);
				if (timeWhenWeWillHaveExplored > tutorialCompletionTime) {
					timeWhenWeWillHaveExplored = tutorialCompletionTime;
				}
			}
			
			// Recorded before time passes, so journeys from this city become visible straight
			// away.
			_exploredCities.Add(currentCity);
			clock.PassTimeUntilGameTime(timeWhenWeWillHaveExplored, 0.5f, ClockLayer.PreStorySkip);
			DynamicEvent.Raise("PlayerExploredCurrentCity");
		}
		
		/// <summary>
		/// Falls back in order: the current transport, the previous journey's final transport type,
		/// then the last recorded leg's transport. It is null when none of these exist.
		/// </summary>
		public string mostRecentTransportType {
			get {
				string transportType = currentTransportType;
				if (!string.IsNullOrEmpty(transportType)) {
					return transportType;
				}
				
				if (previousJourney != null) {
					string journeyTransportType = previousJourney.info.finalTransportType;
					if (!string.IsNullOrEmpty(journeyTransportType)) {
						return journeyTransportType;
					}
				}
				
				if (routeHistory.historyItems.Count > 0) {
					return routeHistory.lastHistoryItem.transportType;
				}
				
				return null;
			}
		}

		/// <summary>
		/// Only non-null while travelling: the story override if set, otherwise the journey's own
		/// transport type.
		/// </summary>
		public string currentTransportType {
			get {
				if (activeJourney != null) {
					if (!string.IsNullOrEmpty(_transportOverride)) {
						return _transportOverride;
					}
					return activeJourney.journey.info.transportType;
				} else {
					return null;			// Note that we don't return the mostRecentTransportType here, as this is used to display an avatar, which in turn is used to indicate... the mode of transport we're employing. If we're not in travel, there's no mode. N'est ce-pas?
				}
			}
		}
		
		public void ChangeTransportGraphicTo(string newGraphic) {
			_transportOverride = newGraphic;
			DynamicEvent.Raise("PlayerChangedTransport");
		}
		
		public string audioscapeNameOverride {
			get {
				return _audioscapeNameOverride;
			}
			private set {
				_audioscapeNameOverride = value;
			}
		}
		
		/// <summary>
		/// Looks up the audioscape for the story's current override name.
		/// </summary>
		public GameResources.IAudioscape audioscapeOverride {
			get {
				return assetData.AudioscapeWithName(audioscapeNameOverride);		// Will return null if the name is null or empty.
			}
		}
		
		/// <summary>
		/// Unlike audioscapeNameOverride's private setter, this also raises PlayerChangedAudioScape
		/// so listeners switch sound.
		/// </summary>
		public void ChangeAudioScapeTo(string audioScapeName) {
			_audioscapeNameOverride = audioScapeName;
			DynamicEvent.Raise("PlayerChangedAudioScape");
		}
		
		#endregion
		
		#region Journeys
		
		#region Available journeys
	
		/// <summary>
		/// Read-only views of the sets built by RefreshJourneyAvailability. They are refreshed when
		/// the journey sets are replaced, not on each clock tick.
		/// </summary>
		public ICollection<GameResources.MapData.IJourneyInfo> journeysAvailableToLeaveNow {
			get {
				return _journeysAvailableToLeaveNow.AsReadOnly();
			}
		}

		public ICollection<GameResources.MapData.IJourneyInfo> journeysAvailableToLeaveLater {
			get {
				return _journeysAvailableToLeaveLater.AsReadOnly();
			}
		}
		
		public GameResources.MapData.RouteFinder.RouteFinder routeFinder {
			get { return _routeFinder; }
			set { _routeFinder = value; }
		}
		
		public GameResources.MapData.RouteFinder.RouteFinder hoverRouteFinder {
			get { return _hoverRouteFinder; }
			set { _hoverRouteFinder = value; }
		}
		
		/// <summary>
		/// Rebuilds both route plans from the globe's current selection and hover, for example
		/// after journeys or clues change.
		/// </summary>
		public void RefreshCalculatedRoutes() {
			GameResources.MapData.ICityInfo city = game.globeController.selectedCity != null ? game.globeController.selectedCity.cityInfo : null;
			if (city != null) {
				CreateRouteTo(city);
			}
			
			GameResources.MapData.ICityInfo hoverCity = game.globeController.hoverCity != null ? game.globeController.hoverCity.cityInfo : null;
			if (hoverCity != null) {
				CreateHoverRouteTo(hoverCity);
			}
		}

		/// <summary>
		/// One entry per available journey. A city reachable by two journeys appears twice.
		/// </summary>
		public ICollection<GameResources.MapData.ICityInfo> availableDestinationCities {
			get {
				List<GameResources.MapData.ICityInfo> cities = new List<GameResources.MapData.ICityInfo>();
				foreach (GameResources.MapData.IJourneyInfo journey in currentAvailableJourneys) {
					cities.Add(journey.destinationCity);
				}
				return cities;
			}
		}
		
		/// <summary>
		/// First available journey to the city, in hash set order, or null when none goes there.
		/// </summary>
		public GameResources.MapData.IJourneyInfo CurrentAvailableJourneyFor(GameResources.MapData.ICityInfo city) {
			foreach (GameResources.MapData.IJourneyInfo journey in currentAvailableJourneys) {
				if (journey.destinationCity == city) {
					return journey;
				}
			}
			return null;
		}

		/// <summary>
		/// Empty while travelling, since journeys are only offered from a city.
		/// </summary>
		public ICollection<GameResources.MapData.IJourneyInfo> currentAvailableJourneys {
			get {
				if (currentCity != null) {
					return AvailableJourneysFromCity(currentCity);
				} else {
					return new HashSet<GameResources.MapData.IJourneyInfo>();
				}
			}
		}
		
		/// <summary>
		/// Same as CurrentAvailableJourneyFor, but only among journeys leaving today.
		/// </summary>
		public GameResources.MapData.IJourneyInfo CurrentAvailableJourneyLeavingTodayFor(GameResources.MapData.ICityInfo city) {
			foreach (GameResources.MapData.IJourneyInfo journey in journeysAvailableToLeaveNow) {
				if (journey.destinationCity == city) {
					return journey;
				}
			}
			return null;
		}

		/// <summary>
		/// Outbound journeys from the city that are visible and not used up. When all travel is
		/// disabled, none are returned. Each call rebuilds the worldwide visibility set.
		/// </summary>
		public ICollection<GameResources.MapData.IJourneyInfo> AvailableJourneysFromCity(GameResources.MapData.ICityInfo city) {
			HashSet<GameResources.MapData.IJourneyInfo> journeys = new HashSet<GameResources.MapData.IJourneyInfo>();
			
			if (allTravelDisabled == false) {
				var visibleJourneys = visibleJourneysWorldwide;
				var cityJourneys = city.outboundJourneys;

				foreach (GameResources.MapData.IJourneyInfo journey in cityJourneys) {
					if (visibleJourneys.Contains(journey) && !JourneyHasBeenUsedUp(journey)) {
						journeys.Add(journey);
					}
				}
			}
			
			return journeys;
		}
		
		/// <summary>
		/// Every visible, not used-up journey anywhere, given to the route finder as the journeys
		/// it may plan with.
		/// </summary>
		ICollection<GameResources.MapData.IJourneyInfo> availableJourneysWorldwide {
			get {
				HashSet<GameResources.MapData.IJourneyInfo> journeys = new HashSet<GameResources.MapData.IJourneyInfo>();
				
				if (allTravelDisabled == false) {
					foreach (GameResources.MapData.IJourneyInfo journey in visibleJourneysWorldwide) {
						if (!JourneyHasBeenUsedUp(journey)) {
							journeys.Add(journey);
						}
					}
				}
				
				return journeys;
			}
		}

		/// <summary>
		/// A journey counts as used up if any city it reaches after its start has already been
		/// visited, if its story lock flag is set, or once the player is back in London. For
		/// example, a journey A to B to C is used up once B has been visited.
		/// </summary>
		public bool JourneyHasBeenUsedUp(GameResources.MapData.IJourneyInfo journey) {
			if (GlobalDefines.debugDontUseUpJourneys) {
				return false;
			}
			
			List<GameResources.MapData.ICityInfo> cities = new List<GameResources.MapData.ICityInfo>(journey.citiesOnJourney);
			// The start city is dropped, so a journey that leaves a visited city, or loops back to
			// it, is not ruled out for that reason alone.
			cities.RemoveAt(0);		// We don't care about the city that we've already left. Even if it's a loop back to that city.
			foreach (GameResources.MapData.ICityInfo city in cities) {
				if (HaveVisitedCity(city)) {
					return true;
				}
			}
			
			string journeyLockVariable = journey.lockVariable;
			if (journeyLockVariable != null) {
				if (ValueOfInkFlag(journeyLockVariable)) {
					return true;
				}
			}

			if (backInLondon) {
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Outbound journeys from the city that are also visible worldwide, copied into a new list.
		/// </summary>
		public ICollection<GameResources.MapData.IJourneyInfo> VisibleJourneysFromCity(GameResources.MapData.ICityInfo city) {
			HashSet<GameResources.MapData.IJourneyInfo> journeys = new HashSet<GameResources.MapData.IJourneyInfo>(city.outboundJourneys);
			journeys.IntersectWith(visibleJourneysWorldwide);
			return new List<GameResources.MapData.IJourneyInfo>(journeys);
		}
		
		/// <summary>
		/// Two passes over all journeys. First it takes every journey that is visible in its own
		/// right and collects their journey sets. Then it adds every journey sharing one of those
		/// sets that no story flag locks. The same cached set is returned on every call and is
		/// rewritten each time.
		/// </summary>
		public ICollection<GameResources.MapData.IJourneyInfo> visibleJourneysWorldwide {
			get {
				ReadOnlyCollection<GameResources.MapData.IJourneyInfo> allJourneys = mapData.allJourneys;
				HashSet<GameResources.MapData.IJourneyInfo> journeys = _cachedVisibleJourneysWorldwide;
				journeys.Clear();
				
				HashSet<string> journeySets = _knownJourneySets;
				journeySets.Clear();
				
				foreach (GameResources.MapData.IJourneyInfo journey in allJourneys) {
					if (JourneyisSpecificallyVisible(journey)) {
						journeys.Add(journey);
						if (!string.IsNullOrEmpty(journey.info.journeySet)) {
							journeySets.Add(journey.info.journeySet);
						}
					}
				}
				
				var sharedJourneys = mapData.journeysForJourneySets;
				foreach (string journeySet in journeySets) {
					ReadOnlyCollection<GameResources.MapData.IJourneyInfo> sharingJourneys;
					if (sharedJourneys.TryGetValue(journeySet, out sharingJourneys)) {
						foreach (GameResources.MapData.IJourneyInfo journey in sharingJourneys) {
							if (!journeys.Contains(journey) && !JourneyIsLockedByStoryFlag(journey)) {
								journeys.Add(journey);
							}
						}
					}
				}
				
				return journeys.AsReadOnly();
			}
		}
		
		/// <summary>
		/// Checks run in order. A story lock always hides the journey. Having an unlock variable
		/// (which must be set, since the lock check passed), an explored start city, a clue or a
		/// timetable listing each make it visible.
		/// </summary>
		bool JourneyisSpecificallyVisible(GameResources.MapData.IJourneyInfo journey) {
			if (JourneyIsLockedByStoryFlag(journey)) {
				return false;
			}
			
			if (journey.unlockVariable != null) {		// Leaving this in even though we now check the opposite of it in JourneyIsLocked, because it adds semantic value. "Why is this visible" is a very different question from "Why is this not hidden."
				return true;
			}
			
			if (_exploredCities.Contains(journey.startCity)) {
				return true;
			}
			
			if (HaveClueAboutJourney(journey) || JourneyIsInTimetable(journey)) {
				return true;
			}
		
			return false;
		}
		
		/// <summary>
		/// Listed when the journey names a timetable variable and that story flag is true.
		/// </summary>
		public bool JourneyIsInTimetable(GameResources.MapData.IJourneyInfo journey) {
			string timetableVariable = journey.listedInTimetableVariable;
			if (timetableVariable != null) {
				if (ValueOfInkFlag(timetableVariable)) {
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Hidden when its unlock flag is unset, when it is not part of this playthrough, or when
		/// the player is back in London and the game's completion count equals the count the
		/// journey needs.
		/// </summary>
		bool JourneyIsLockedByStoryFlag(GameResources.MapData.IJourneyInfo journey) {		// NOTE: Don't start using this result for anything that could conceivably change during the game.
			string unlockVariable = journey.unlockVariable;
			if (unlockVariable != null) {
				if (!ValueOfInkFlag(unlockVariable)) {
					return true;
				}
			}
			
			if (journey.existsInPlaythrough == false) {
				return true;
			}

			if (journey.numCompletionsNeededToUnlock == Static.game.numberOfCompletions && backInLondon) {
				// Weirdly, this means that we only make a return journey available once we leave London, and prevents it from returning us to London when we try to leave.
				return true;
			}

			return false;
		}
		
		#endregion
		
		#region Cities
		
		/// <summary>
		/// Linear search through the visited list.
		/// </summary>
		public bool HaveVisitedCity(GameResources.MapData.ICityInfo city) {
			return visitedCities.Contains(city); 
		}
		
		public ICollection<GameResources.MapData.ICityInfo> visitedCities {
			get {
				return _visitedCities.AsReadOnly();
			}
		}
		
		public int numberOfCitiesVisited {
			get {
				return _visitedCities.Count; 
			}
		}

		#endregion
		
		#region History
		
		public IRouteHistory routeHistory {
			get {
				return _routeHistory;
			}
		}

		public IList<IIncident> historyOfIncidents {
			get {
				return _historyOfIncidents.AsReadOnly();
			}
		}
		
		public IDictionary<GameResources.Items.IItem, GameData.MoneyValue> pricesAtWhichItemsWerePurchased {
			get {
				return _pricesAtWhichItemsWerePurchased.AsReadOnly();
			}
		}
		
		/// <summary>
		/// Returns the default MoneyValue for an item never bought.
		/// </summary>
		public MoneyValue PriceAtWhichItemWasPurchased(GameResources.Items.IItem item) {
			return pricesAtWhichItemsWerePurchased.GetOrDefault(item);
		}
		#endregion
		
		#region Characters
		
		public string currentCharacter {
			get {
				return _currentCharacter;
			}
			private set {
				_currentCharacter = value;
			}
		}

		#endregion
		
		#region Story opportunities
		
		public bool firstMarketVisit {
			get { return _firstMarketVisit; }
		}
		
		public bool storyContentSeenForExplore {
			get {
				return _storyContentSeenForExplore;
			}
			set {
				_storyContentSeenForExplore = value;
			}
		}
		
		/// <summary>
		/// Shortest wait until a journey that sails today departs, capped at one day. Sailing today
		/// is judged from the journey data's own day count, without the player's bribe adjustment.
		/// For example, with departures at 14:00 and 18:00 and the time 11:00, this gives 3 hours.
		/// </summary>
		Time timeUntilNextDeparture {		// For use in Fogg's prating when you're not about to depart
			get {
				ICollection<GameResources.MapData.IJourneyInfo> journeys = AvailableJourneysFromCity(currentCity);
				
				Time shortestTime = Time.ForDays(1);
				IJourneyData journeyData = gameData.journeyData;
				foreach (GameResources.MapData.IJourneyInfo journey in journeys) {
					if (journeyData.DaysUntilNextSailingOf(journey) == 0) {
						Time timeUntilThisDeparture = DepartureTimeIfLeavingNowForJourney(journey, ignoreFlexibleTimings: false) - clock.currentTime;
						if (timeUntilThisDeparture < shortestTime) {
							shortestTime = timeUntilThisDeparture;
						}
					}
				}
				return shortestTime;
			}
		}
		
		/// <summary>
		/// Clears the story flag at the start of each journey, so the UI is allowed unless the
		/// story disallows it again.
		/// </summary>
		void EnableJourneyUIAtInkLevel() {
			EditInkFlag(kDisallowJourneyUI, false);
		}
		
		/// <summary>
		/// Journey UI is withheld when the story disallows it, when there is no journey, before the
		/// first content or after the last, after the day's pass-day activity, and between 2:00 and
		/// 6:00. It is also withheld when the next story chunk is due today at or before the 10
		/// o'clock hour. Otherwise it needs at least one thing to do: converse, read a newspaper or
		/// attend to Fogg.
		/// </summary>
		public bool allowJourneyUI {
			get {
				if (ValueOfInkFlag(kDisallowJourneyUI)) {
					return false;
				}
				if (activeJourney == null) {
					return false;
				}
				if (!activeJourney.firstContentShown || activeJourney.lastContentShown) {
					return false;
				}
				if (activeJourney.performedPassDayActivity) {
					return false;
				}
				
				Time currentTime = clock.currentTime;
				Time timeOfDay = currentTime.hoursPart;
				if (timeOfDay < kPlayerMorningHour && timeOfDay >= kTimeToForceRoughSleeping) {
					return false;
				}
				
				Time nextStoryChunkTime = activeJourney.timeOfNextStoryChunk;
				if (nextStoryChunkTime.hoursPart.hours <= 10 && nextStoryChunkTime.days == currentTime.days) {
					return false;
				}
				
				return canConverseToday || activeJourney.journey.providesNewspaper || canAttendToFogg;
			}
		}

		public bool journeyTimePaused { get; set; }
		
		/// <summary>
		/// Talking to Fogg clears every character's spoken-to mark, so those characters can be
		/// spoken to again. Conversation time then ticks at speed 45 on its own layer until
		/// ConversationExit cancels it.
		/// </summary>
		public void ConversationEnterWithFogg(bool talkingToFogg) {
			if (talkingToFogg) {
				ConversationHistorySpokenToResetRequested();
				activeJourney.haveTalkedToFogg = true;
			} else {
				activeJourney.haveTalkedToFogg = false;
			}
			state = PlayerState.Conversation;
			clock.PassTimeAtSpeed(45.0f, ClockLayer.ConversationTick);
		}
		
		/// <summary>
		/// Ends conversation time, disables the travel menu unless a global define keeps
		/// conversation always available, and puts the journey clock back on schedule. The state is
		/// restored only if nothing else changed it during the conversation.
		/// </summary>
		public void ConversationExit() {
			clock.CancelTimeCommandForLayer(ClockLayer.ConversationTick);
			if (GlobalDefines.forceConverseAlwaysAvailable == false) {
				activeJourney.DisableTravelMenu(true);
			}
			RefreshJourneyClock();

			if (state == PlayerState.Conversation) {
				state = PlayerState.Travelling;
			}
			DynamicEvent.Raise("PlayerFinishedConversation");
		}
		
		/// <summary>
		/// Creates the entry on first use. The read-only queries below check
		/// HasConversationHistoryWith first so a simple question does not create an entry.
		/// </summary>
		ConversationHistory ConversationHistoryForCharacter(ICastMember character) {
			ConversationHistory history = _conversationHistories.GetOrDefault(character);
			if (history == null) {
				history = new ConversationHistory();
				_conversationHistories[character] = history;
			}
			return history;
		}
		
		bool HasConversationHistoryWith(ICastMember character) {
			return _conversationHistories.ContainsKey(character);
		}

		public ICollection<ConversationTopic> ConversationTopicsUsedWithCharacter(ICastMember character) {
			if (HasConversationHistoryWith(character)) {
				return ConversationHistoryForCharacter(character).usedTopics;
			} else {
				return new List<ConversationTopic>();
			}
		}
		
		ICollection<string> ConversationFactsUsedWithCharacter(ICastMember character) {
			if (HasConversationHistoryWith(character)) {
				return ConversationHistoryForCharacter(character).usedFacts;
			} else {
				return new List<string>();
			}
		}
		
		public void ConversationPlayedTopicWithCharacter(ConversationTopic topic, ICastMember character) {
			ConversationHistoryForCharacter(character).AddUsedTopic(topic);
		}
		
		public bool ConversationHasPlayedTopicWithCharacter(ConversationTopic topic, ICastMember character) {
			return ConversationTopicsUsedWithCharacter(character).Contains(topic);
		}
		
		public void ConversationPlayedFactWithCharacter(string fact, ICastMember character) {
			ConversationHistoryForCharacter(character).AddUsedFact(fact);
		}
		
		public bool ConversationHasPlayedFactWithCharacter(string fact, ICastMember character) {
			return ConversationFactsUsedWithCharacter(character).Contains(fact);
		}
	
		/// <summary>
		/// Removes the topic from the used list, so ConversationHasPlayedTopicWithCharacter reports
		/// it as unplayed again.
		/// </summary>
		public void ReenableConversationTopicForCharacter(ConversationTopic topic, ICastMember character) {
			ConversationHistoryForCharacter(character).RemoveUsedTopic(topic);
		}
		
		bool HasSpokenToCharacterAlready(ICastMember character) {
			if (HasConversationHistoryWith(character)) {
				return ConversationHistoryForCharacter(character).hasSpokenTo;
			} else {
				return false;
			}
		}
		
		public void RecordHaveSpokenToCharacter(ICastMember character) {
			ConversationHistoryForCharacter(character).hasSpokenTo = true;
		}
		
		/// <summary>
		/// Resets the spoken-to mark on every stored history; each one stays in the dictionary.
		/// </summary>
		void ConversationHistorySpokenToResetRequested() {
			foreach (ConversationHistory history in _conversationHistories.Values) {
				history.hasSpokenTo = false;
			}
		}
		
		public ICollection<ConverseLink> ConversationLinksNotToUse() {
			return _conversationLinksNotToBeReused.AsReadOnly();
		}
		
		public void RecordConversationLinkDoesNotHaveJourney(ConverseLink link) {
			_conversationLinksNotToBeReused.Add(link);
		}

		/// <summary>
		/// An item is available to a character until ItemUsedByNPC records it for that character. A
		/// character with no history can use any item.
		/// </summary>
		public bool ItemIsAvailableForUseByNPC(GameResources.Items.IItem item, ICastMember character) {
			if (HasConversationHistoryWith(character)) {
				return ConversationHistoryForCharacter(character).usedItems.Contains(item) == false;
			} else {
				return true;
			}
		}
		
		public void ItemUsedByNPC(GameResources.Items.IItem item, ICastMember character) {
			ConversationHistoryForCharacter(character).AddUsedItem(item);
		}
		
		void RemoveConversationHistoryForCharacter(ICastMember character) {
			_conversationHistories.Remove(character);
		}
		
		void RemoveConversationHistoryForFogg() {
			_conversationHistories.Remove(conversationData.fogg);
		}
		
		/// <summary>
		/// On journeys with more than two story sections, conversation is barred on days divisible
		/// by exactly one of 3 and 4. Days 3, 4, 6, 8 and 9 are barred; days 5 and 12 are not.
		/// Otherwise it needs an unspoken-to character or, with Fogg present, Fogg not yet talked
		/// to. converseCharacterData is null without a journey, so this expects an active journey.
		/// </summary>
		public bool canConverseToday {
			get {
				if (activeJourney != null) {
					if (activeJourney.numberOfStorySections > 2) {
						if (((dayNumber % 3) == 0) != ((dayNumber % 4) == 0)) {
							return false;
						}
					}
				}
				return converseCharacterData.Count > 0 || (!withoutFogg && !activeJourney.haveTalkedToFogg);
			}
		}

		/// <summary>
		/// Characters the journey offers for today, keyed by name, leaving out anyone already
		/// spoken to on this journey. A new dictionary is built on each read.
		/// </summary>
		public IDictionary<string, ICastMember> converseCharacterData {
			get {
				if (activeJourney == null) {
					return null;
				}
				Dictionary<string, ICastMember> characterData = new Dictionary<string, ICastMember> ();
				IDictionary<string, ICastMember> journeyData = activeJourney.ConverseCharacterDataOnDay ( ( int ) clock.currentTime.days );
				if ( journeyData != null ) {
					foreach ( ICastMember character in journeyData.Values ) {
						if ( HasSpokenToCharacterAlready ( character ) == false ) {		// We can speak to any given character once per journey.
							characterData [ character.name ] = character;
						}
					}
				}
				return characterData;
			}
		}

		#endregion
	
		#region Cash
		
		public bool cityBankDisabled {
			get {
				return _cityBankDisabled;
			}
		}
		
		/// <summary>
		/// lastMoneyObserved and amountSpentOnTrip are kept up to date by OnVariableChanged and
		/// saved with the player.
		/// </summary>
		public MoneyValue lastMoneyObserved { get; set; }
		
		public MoneyValue amountSpentOnTrip { get; set; }
		
		public void DisableBankInCurrentCity() {
			_cityBankDisabled = true;
		}
		
		/// <summary>
		/// Begging is possible only where there is no usable bank and begging is allowed. With no
		/// journeys out, it needs less than £500. Otherwise it needs every ticket to cost at least
		/// the money held. For example, with £300 and a £300 ticket the comparison is strict, so
		/// the ticket is not affordable and begging is allowed.
		/// </summary>
		public bool canBeg {
			get {
				if ((currentCity.hasBank && !_cityBankDisabled) || currentCity.cantBeg) {		// Go to the bank first.
					return false;
				}
				ICollection<GameResources.MapData.IJourneyInfo> journeys = AvailableJourneysFromCity(currentCity);
				if (journeys.Count == 0) {		// Can't move cities without more cash? Only in this case is begging an option.
					return money < MoneyValue.ForPounds(500);
				} else {
					bool enoughCashForAtLeastOneJourney = false;
					foreach (GameResources.MapData.IJourneyInfo journey in journeys) {
						if (gameData.journeyData.CostOfTicketForJourney(journey) < money) {
							enoughCashForAtLeastOneJourney = true;
							break;
						}
					}
					return !enoughCashForAtLeastOneJourney;
				}
			}
		}
		
		/// <summary>
		/// Enters the bank story state and then passes 8 hours if begging applies, or 2 hours
		/// otherwise. When the PreStorySkip layer finishes, StoryTimePassComplete picks the bank
		/// content.
		/// </summary>
		public void VisitBank() {
			state = PlayerState.BankStory;
			if (canBeg) {
				clock.PassTimeForPeriod(kTimeToPassForBegging, 0.5f, ClockLayer.PreStorySkip);
			} else {
				clock.PassTimeForPeriod(kTimeToPassForBanking, 0.5f, ClockLayer.PreStorySkip);
			}
		}

		/// <summary>
		/// Called on arrival and departure, so a transfer started in one city can never be
		/// collected in another.
		/// </summary>
		void ResetBank() {
			_bankTimer = kBankReadyForTransfer;
			EditInkFlag("used_bank_at_least_once", false);
		}

		/// <summary>
		/// Sets the timer to the start of the day that is daysToWait ahead. On day 5 with a wait of
		/// 2, funds are ready from the start of day 7.
		/// </summary>
		public void BeginBankTimer(int daysToWait) {
			_bankTimer = Time.ForDays(clock.currentTime.days + daysToWait);
		}
		
		public bool bankUnused {		// "Unused" means the bank timer has never been set.
			get {
				return _bankTimer == kBankReadyForTransfer;
			}
		}

		/// <summary>
		/// Ready from the start of the target day. The zero check excludes the sentinel.
		/// </summary>
		public bool bankFundsReady {
			get {
				return _bankTimer.days <= clock.currentTime.days && _bankTimer >= Time.zero;
			}
		}

		/// <summary>
		/// The hint applies before the bank opens on a weekday after 6:00, when either no transfer
		/// has been made and money is under £250, or funds are ready.
		/// </summary>
		bool bankYouMightWantToVisit {
			get {
				return (((bankUnused && money < MoneyValue.ForPounds(250)) || bankFundsReady) && bankIsAboutToOpen);
			}
		}

		bool isWeekend {
			get {
				return dayOfWeek == GameData.Constants.Weekday.Saturday || dayOfWeek == GameData.Constants.Weekday.Sunday;
			}
		}
	
		/// <summary>
		/// Weekday, at or after 6:00, and before the city's opening time.
		/// </summary>
		bool bankIsAboutToOpen {
			get {
				Time currentTime = clock.currentTimeOfDay;
				return !isWeekend && currentTime <= GameData.Constants.kBankClosingTime && currentTime < gameData.cities.BankOpeningTimeForCity(currentCity) && currentTime >= kPlayerMorningHour;
			}
		}

		/// <summary>
		/// Shut at weekends, after closing time, and before the city's opening time.
		/// </summary>
		public bool bankIsShut {
			get {
				Time currentTime = clock.currentTimeOfDay;
				return isWeekend || currentTime > GameData.Constants.kBankClosingTime || currentTime < gameData.cities.BankOpeningTimeForCity(currentCity);
			}
		}
		
		public bool bankIsAvailable {		// ...to take a transfer from.
			get {
				return !bankIsShut && !_cityBankDisabled && (bankFundsReady || bankUnused);
			}
		}
		
		public bool bankTransferInProgress {		// Bank timer active, but not yet ready for collection.
			get {
				return _bankTimer > Time.zero && bankFundsReady == false;
			}
		}

		/// <summary>
		/// Raises the event with the story's funds counter, returns the timer to its idle sentinel
		/// and records the bank as used in the story.
		/// </summary>
		public void BankFundsCollected() {
			DynamicEvent.Raise("PlayerGotFundsFromBank", new Dictionary<string, object>() { {"city", currentCity}, {"amount", ValueOfInkCounter("funds")} });
			_bankTimer = kBankReadyForTransfer;
			EditInkFlag("used_bank_at_least_once", true);
		}
		
		/// <summary>
		/// Whole days between the timer day and today while a transfer is pending. For example, a
		/// timer on day 7 seen on day 5 gives 2; otherwise 0.
		/// </summary>
		public int bankDaysToWait {
			get {
				if (bankTransferInProgress) {
					return (int)(_bankTimer.days - clock.currentTime.days);
				}
				
				return 0;
			}
		}
		
		public bool usedAHotel { get; set; } = false;

		/// <summary>
		/// Needs no forced rough sleep, a hotel in the city, and enough money for it.
		/// </summary>
		public bool canStayInHotel {
			get {
				return _forcedToSleepRough == false && currentCity.hasHotel && gameData.journeyData.CostOfHotelInCity(currentCity) <= money;
			}
		}
		
		public void PassNightInHotel() {
			usedAHotel = true;
			PassNight(true);
		}
		
		void PassNightSleepingRough() {
			_forcedToSleepRough = true;
			PassNight(false);
		}
		
		/// <summary>
		/// Only moves into the overnight state and starts the night on the clock. The hotel payment
		/// or rough-sleeping cost is applied in StoryTimePassComplete when the Night layer
		/// finishes.
		/// </summary>
		void PassNight(bool inHotel) {
			state = PlayerState.OvernightCityStory;		// Which is more accurately named PreOvernightCityStory. Like PreMarketStory etc, these are basically transition states.
			if (!withoutFogg && !_allTravelDisabled) {
				if (inHotel) {
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string,object> () { { "string", "We'll pass the night here." } });
				} else {
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string,object> () { { "string", "Looks like we'll be sleeping with the rats tonight." } });
				}
			}
			PassNightOnClock();
		}
		
		#endregion
		
		#region Transport
		
		/// <summary>
		/// Adds the journey's extra capacity to any already bought for the same route. Two
		/// purchases of capacity 2 give 4.
		/// </summary>
		public void AddExtraLuggageToJourney(GameResources.MapData.IJourneyInfo journey) {
			int extraLuggage = _extraLuggageForTransports.GetOrDefault(journey.routeName, 0);
			_extraLuggageForTransports [ journey.routeName ] = extraLuggage + journey.info.luggage.extraLuggage.extraCapacity;
		}
		
		public int ExtraLuggageForJourney(GameResources.MapData.IJourneyInfo journey) {
			return _extraLuggageForTransports.GetOrDefault(journey.routeName, 0);		// Defaults to 0.
		}
		#endregion
	
		#region Events
		/// <summary>
		/// Pauses on the globe-route layer, or cancels that pause, so the globe can hold time
		/// without disturbing other layers.
		/// </summary>
		public void SetClockPaused(bool paused) {
			if (paused) {
				clock.PauseTime(ClockLayer.GlobeRoutePause);
			} else {
				clock.CancelTimeCommandForLayer(ClockLayer.GlobeRoutePause);
			}
		}

		/// <summary>
		/// The reaction depends on which layer finished. Night and PreStorySkip hand over to story
		/// content. A Journey layer finishing before arrival marks the end of a segment.
		/// TutorialTick cancels skips and pauses for the tutorial. A clock tap skip raises its own
		/// event. The market tick ends in a market pause.
		/// </summary>
		void OnFinishedPassedTimeOnLayer(ClockLayer layer) {
			if (layer == ClockLayer.Night) {		// This is "night" in the sense that it's the time passing before an Inky sequence of content that deals with a night that has just gone by, not that it's a real night.
				StoryTimePassComplete();
				DynamicEvent.Raise("PlayerFinishedNightInCity");
			} else if (layer == ClockLayer.Journey) {
				if (activeJourney != null && clock.currentTime < activeJourney.arrivalTime) {		// i.e., not journeyArrivalDayEndTime... in order to require ArrivedAtCity to handle the end-of-day bit
					DynamicEvent.Raise("PlayerFinishedIntermediateJourneyTimeSegment");
				}
			} else if (layer == ClockLayer.PreStorySkip) {
				StoryTimePassComplete();
			} else if (layer == ClockLayer.TutorialTick) {
				clock.CancelTimeCommandForLayer(ClockLayer.ClockTapSkip);
				clock.CancelTimeCommandForLayer(ClockLayer.Skip);
				clock.PauseTime(ClockLayer.TutorialPause);
			} else if (layer == ClockLayer.ClockTapSkip) {
				DynamicEvent.Raise("PlayerSkippedClock");
			} else if (layer == ClockLayer.MarketTick) {
				clock.PauseTime(ClockLayer.MarketPause);
			}
		}
		
		/// <summary>
		/// Runs every game minute, so journeys move between the now and later lists as soon as the
		/// clock crosses a boundary.
		/// </summary>
		void OnClockMinuteChanged(Time time) {
			RefreshJourneyAvailability();
		}
		
		/// <summary>
		/// In a city, and unless days are being skipped or the player is back in London, Fogg warns
		/// at 1:00 when a hotel is affordable. From 2:00 to 6:00 with no night running, rough sleep
		/// is forced. On a journey in the same window, a night passes on the clock once the day's
		/// content has been seen.
		/// </summary>
		void OnClockHourChanged(Time time) {
			Time currentTime = clock.currentTimeOfDay;
			bool roughSleep = currentTime >= kTimeToForceRoughSleeping && currentTime < kPlayerMorningHour && clock.IsLayerActive(ClockLayer.Night) == false;
			if (state == PlayerState.City && clock.currentDominantLayer != ClockLayer.SkipEntireDays && !backInLondon) {	// Second part: on clock jump back to start of day while in a city before passing night
				// kTimeToForceRoughSleeping.hours - 1 is 1, so the warning comes an hour before
				// rough sleep is forced.
				if (currentTime.hours == kTimeToForceRoughSleeping.hours - 1 && canStayInHotel) {
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string,object> () { { "string", "It'll be a rotten night if you don't find a hotel soon, Passepartout." } });
				}
				if (roughSleep) {
					PassNightSleepingRough();
				}
			} else if (activeJourney != null && roughSleep) {
				if (activeJourney.dayOfContentLastSeen < dayNumber) {
					PassNightOnClock();
				}
			}
			
			// At midnight in a city, the route history's end time moves to now.
			if (currentTime.hours == 0 && currentCity != null) {
				_routeHistory.endTime = clock.currentTime;
			}
		}
		
		/// <summary>
		/// Picks the content once the wait before a story ends and asks for it through
		/// PlayerReadyForStory. Banking collects ready funds first, then tries begging, then the
		/// city's bank content. Explore prefers daytime content, then the all-context story if the
		/// overnight one has not been seen, then generic content. States that are not story states
		/// return without raising.
		/// </summary>
		void StoryTimePassComplete() {
			string knot = null;
			StoryType storyType = StoryType.Explore;
			
			switch (state) {
			case PlayerState.BankStory:
				if (bankFundsReady) {
					BankFundsCollected();
					knot = "bank_earned_out";
				} else if (canBeg) {
					knot = "begging";
					DynamicEvent.Raise("PlayerWentBegging", new Dictionary<string, object>() { {"city", currentCity} });
				} else {
					knot = currentCity.bankKnot;
				}
				
				storyType = StoryType.Bank;
				break;
			case PlayerState.ExploreCityStory: {
				GameResources.MapData.ICityInfo city = currentCity;
				knot = city?.daytimeContentKnot;
				string allContextKnot = city?.allContextKnot;
				
				if (string.IsNullOrEmpty(knot) && !string.IsNullOrEmpty(allContextKnot) && !_storyContentSeenForOvernight) {
					knot = city.allContextKnot;
				}
				
				if (string.IsNullOrEmpty(knot)) {
					knot = "generic_explore_content";
				}
				
				storyType = StoryType.Explore;
				break;
			}
			case PlayerState.OvernightCityStory: {
				GameResources.MapData.ICityInfo currentCity = this.currentCity;
				knot = currentCity.overnightContentKnot;
				
				bool hasntSeenOvernightContent = !_storyContentSeenForOvernight;
				
				bool hotelAvailable = canStayInHotel;
				
				// A hotel night heals and charges the hotel price. The city's overnight story, or
				// its all-context story if explore has not used it, is shown only the first time.
				// Later nights, or cities with no such story, use the generic hotel content.
				if (hotelAvailable) {
					AlterHealthBy(kHealthBoostOfHotel);
					SpendMoney(gameData.journeyData.CostOfHotelInCity(currentCity));
					
					if (hasntSeenOvernightContent) {
						if (string.IsNullOrEmpty(knot) && !string.IsNullOrEmpty(currentCity.allContextKnot) && !storyContentSeenForExplore) {
							knot = currentCity.allContextKnot;
						}
						storyType = StoryType.Overnight;
					}
					
					if (string.IsNullOrEmpty(knot) || !hasntSeenOvernightContent) {
						knot = currentCity.genericOvernightKnot;
						storyType = StoryType.OvernightGenericHotel;
					}
				} else {
					AlterHealthBy (-kHealthCostOfRoughNight);
					_forcedToSleepRough = true;
					if (string.IsNullOrEmpty(knot) || currentCity.hasHotel) {
						knot = currentCity.sleepingRoughKnot;
					}
					storyType = StoryType.SleepingRough;
					DynamicEvent.Raise("PlayerSleptRough", new Dictionary<string, object>() { {"city", currentCity} });
				}
				break;
			}
			// The newspaper passes through with a null knot and the Explore type set at the start.
			case PlayerState.JourneyReadNewspaper:
				break;
			
			case PlayerState.City:
			case PlayerState.Travelling:
			case PlayerState.Conversation:
			case PlayerState.JourneyStory:
				// These should not happen.
				return;
			}
			
			DynamicEvent.Raise("PlayerReadyForStory", new Dictionary<string, object> () { {"knot", knot}, {"context", storyType} });
		}

		/// <summary>
		/// True in a story state once neither the night nor the pre-story skip is still running.
		/// </summary>
		public bool readyForStory {
			get {
				return inAStoryState && !clock.IsLayerActive(ClockLayer.Night) && !clock.IsLayerActive(ClockLayer.PreStorySkip);
			}
		}
		
		/// <summary>
		/// Needs the dominant clock layer's numeric value to be at least 11, and no tutorial tick,
		/// no night and no pause.
		/// </summary>
		public bool canSkipHour {
			get {
				return 11 <= (int)clock.currentDominantLayer &&
					!clock.IsLayerActive(ClockLayer.TutorialTick) &&
					!clock.IsLayerActive(ClockLayer.Night) &&
					!clock.isPaused;
			}
		}
		
		/// <summary>
		/// Each tap adds an hour to any skip already running instead of to the current time.
		/// Tapping while a skip to 15:00 is under way moves the target to 16:00.
		/// </summary>
		public bool TrySkipHour() {
			if (canSkipHour == false) {
				return false;
			}

			Time oneHour = Time.ForHours(1);
			Time targetTime;
			if (clock.IsLayerActive(ClockLayer.ClockTapSkip)) {
				targetTime = clock.LayerCompletionTime(ClockLayer.ClockTapSkip);
				targetTime = targetTime + oneHour;
			}
			else {
				targetTime = clock.currentTime + oneHour;
			}

			DynamicEvent.Raise("TappedClockAndSkipped");

			clock.PassTimeUntilGameTime(targetTime, 0.15f, ClockLayer.ClockTapSkip);
			
			return true;
		}
		
		/// <summary>
		/// Before 6:00 the night runs to today's sunrise; otherwise to tomorrow's. During a journey
		/// it stops early at the next story chunk. The real time the night takes shrinks from the
		/// maximum to the minimum over the first 80 days.
		/// </summary>
		void PassNightOnClock() {
			int dayToTravelTo;
			if (clock.currentTimeOfDay < kPlayerMorningHour) {
				dayToTravelTo = (int)clock.currentTime.days;
			} else {
				dayToTravelTo = (int)clock.currentTime.days + 1;
			}
			
			UpdateHealthOnJourney ();
			
			Time targetTime = Time.ForDays(dayToTravelTo) + GameData.Constants.kSunriseTime;
			
			if (activeJourney != null) {
				targetTime = Time.Min(targetTime, activeJourney.timeOfNextStoryChunk);
				activeJourney.DisableTravelMenu ( false );
			}
			
			Time minimumTimeForPass = Time.Lerp(GameData.Constants.Time.kMaximumRealTimeWhenPassingOneNight, GameData.Constants.Time.kMinimumRealTimeWhenPassingOneNight, Mathf.Min((float)dayNumber / 80.0f, 1.0f));
			clock.PassTimeUntilGameTime(targetTime, 0.35f, minimumTimeForPass, minimumTimeForPass, ClockLayer.Night);
		
			// If the night layer would run above 4x and more than twice the Journey layer's speed,
			// the night is cancelled and the journey keeps its pace.
			if (clock.IsLayerActive(ClockLayer.Journey)) {		// Don't let the night run much faster than the journey already in progress.
				float journeySpeedMultilier = clock.SpeedOnLayer(ClockLayer.Journey);
				float nightSpeedMultiplier = clock.SpeedOnLayer(ClockLayer.Night);
				if (nightSpeedMultiplier > 4.0f && nightSpeedMultiplier > journeySpeedMultilier * 2.0f) {
					clock.CancelTimeCommandForLayer(ClockLayer.Night);
				}
			}
		}
		#endregion
		
		public bool nightActive {
			get {
			 	return clock.IsLayerActive(ClockLayer.Night);
			}
		}

		public int dayNumber {
			get {
				return (int)clock.currentTime.days;
			}
		}
		
		/// <summary>
		/// Jumps to 6:30 on the day numberOfDays ahead. From day 4, losing 2 days lands at day 6,
		/// 6:30.
		/// </summary>
		public void LoseDaysInCity(int numberOfDays) {
			Time time = clock.currentTime;
			clock.PassTimeUntilGameTime(Time.ForDaysHoursAndMinutes((int)time.days + numberOfDays, 6, 30), 0.03f, ClockLayer.SkipEntireDays);		// 6:30, not 8
		}
		
		/// <summary>
		/// True after any recorded leg crossed the date line, or while on a crossing journey whose
		/// position's x coordinate is below 0.5.
		/// </summary>
		public bool dateLineCrossed {		// Or, rather, will the date system be wrong by one day were we to compare our current location with the current time?
			get {
				if (_routeHistory.crossesDateLine) {
					return true;
				}
				
				if (activeJourney != null && activeJourney.journey.crossesDateLine) {
					float longitude = activeJourney.coordinates.x;
					if (longitude < 0.5f) {
						return true;
					}
				}
				return false;
			}
		}
		
		public bool dateLineCrossedAndReported {
			get {
				return ValueOfInkFlag("date_line_reported");
			}
		}
		
		/// <summary>
		/// One less than the clock day once the date line has been crossed. won and dayOfWeek use
		/// this count.
		/// </summary>
		public int dayNumberAdjustedForDateLine {
			get {
				int day = (int)clock.currentTime.days;
				if (dateLineCrossed) {
					day--;
				}
				return day;
			}
		}
		
		public bool allTravelDisabled {
			get {
				return _allTravelDisabled;
			}
			private set {
				_allTravelDisabled = value;
			}
		}
		
		/// <summary>
		/// The weekday follows the date-line adjusted day.
		/// </summary>
		public GameData.Constants.Weekday dayOfWeek {
			get {
				return gameData.DayOfWeekFromDayNumber(dayNumberAdjustedForDateLine);
			}
		}
		
		public string dayOfWeekName {
			get {
				return dayOfWeek.ToString();
			}
		}
	
		#endregion
		
		#region Markets
		
		public bool currentCityHasMarket {
			get { return currentCity != null ? currentCity.hasMarket : false; }
		}
		
		public IMarket marketForCurrentCity {
			get {
				return currentCity != null ? gameData.markets.MarketForCity(currentCity) : null;
			}
		}

		/// <summary>
		/// Markets are closed to the player once back in London.
		/// </summary>
		public bool marketIsAvailableInCurrentCity {
			get {
				if (currentCity != null) {
					return currentCity.hasMarket && !backInLondon;
				} else {
					return false;
				}
			}
		}
		
		/// <summary>
		/// Cash must be strictly more than the price. If a new case is needed, cash must cover
		/// price plus case, and cases must be on sale. With £100 and a £100 item the answer is no.
		/// </summary>
		public bool CanBuyItemAtPrice(GameResources.Items.IItem item, MoneyValue price) {
			MoneyValue cash = money;
			bool canAffordItem = cash > price;
			bool canAffordItemAndSuitcase = cash >= gameData.markets.PriceOfSuitcaseInMarket ( currentCity ) + price;
			bool suitcaseRequired = RequireExtraSuitcaseWhenBuyingItem(item);
			bool suitcasesForSale = gameData.markets.SuitcasesForSaleInMarket(currentCity);
		
			return canAffordItem && (!suitcaseRequired || canAffordItemAndSuitcase && suitcasesForSale);
		}
		
		/// <summary>
		/// Buys into the given case. A case the player does not own yet is bought too, if cases are
		/// on sale and cash covers both. The item price is charged first, then the case. ObtainItem
		/// adds the case and updates the story counter.
		/// </summary>
		public bool BuyItemFromMarket(GameResources.Items.IItem item, MoneyValue price, Suitcase suitcase, SuitcasePosition suitcasePosition) {
			bool suitcaseWillBeNeeded = !suitcases.Contains(suitcase);
			if ( suitcaseWillBeNeeded ) {
				if (!gameData.markets.SuitcasesForSaleInMarket(currentCity)) {
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object> () { { "string", "We have no more room in our cases." } });
					Debug.Log("We have no more room in our cases. Num suitcases: " + suitcases.Count);
					return false;
				}
				
				if (money < price + gameData.markets.PriceOfSuitcaseInMarket(currentCity)) {
					Debug.Log("We cannot afford the extra suitcase");
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object> () { { "string", "We cannot afford the extra suitcase we'd need to carry the " + item.displayName } });
					return false;
				}
			}
			
			if (money >= price) {
				SpendMoney(price);
				
				if (suitcaseWillBeNeeded) {
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object> () { { "string", "We'll need another case as well." } });
					SpendMoney(gameData.markets.PriceOfSuitcaseInMarket(currentCity));
				}
				
				ObtainItem(item, item.stats.baseQuantity, suitcase, suitcasePosition);
				
				if ( item.type == ItemType.Precious ) {
					DynamicEvent.Raise("PlayerBoughtPreciousItem", new Dictionary<string, object>() {{ "item", item }, {"price", price }});
				}
				
				_purchasesFromCurrentCity.Add(item);
				
				// A free first purchase records the item's base price. A repeat purchase records
				// the average of the new and old prices, so £40 then £60 records £50.
				MoneyValue priceToRecord = price == MoneyValue.zero ? item.stats.basePrice : price;
				if ( pricesAtWhichItemsWerePurchased.ContainsKey ( item ) ) {
					priceToRecord = ( price + pricesAtWhichItemsWerePurchased[ item ] ) / 2;
				}
				
				_pricesAtWhichItemsWerePurchased[ item ] = priceToRecord;
				return true;
			} else {
				DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object> () { { "string", string.Format("The {0} is too expensive.", item.displayName) } });
				Debug.Log("The item is too expensive");
				return false;
			}
		}
		
		public bool HaveBoughtItemInCurrentCity(GameResources.Items.IItem item) {
			return _purchasesFromCurrentCity.Contains(item);
		}
		
		public void ReturnItemToMarket(GameResources.Items.IItem item) {
			_purchasesFromCurrentCity.Remove(item);
		}
	
		/// <summary>
		/// Outside London, market time runs at 15x until closing on the MarketTick layer. When that
		/// finishes, OnFinishedPassedTimeOnLayer holds the clock on MarketPause.
		/// </summary>
		public void MarketEnter() {
			if (currentCity.name != "London") {
				clock.PassTimeUntilGameTime(Time.ForDays(clock.currentTime.days) + GameData.Constants.kMarketClosingTime, 15f, ClockLayer.MarketTick);
			}
			
			DynamicEvent.Raise("PlayerEnteredMarket");
		}
		
		/// <summary>
		/// Records the first market visit once, then cancels the market tick outside London and any
		/// market pause.
		/// </summary>
		public void MarketExit() {
			if (_firstMarketVisit == false) {
				_firstMarketVisit = true;
				DynamicEvent.Raise("VisitedFirstMarket");
			}
			
			if (currentCity != null && currentCity.name != "London") {
				clock.CancelTimeCommandForLayer(ClockLayer.MarketTick);
			}
			
			clock.CancelTimeCommandForLayer(ClockLayer.MarketPause);
			
			DynamicEvent.Raise("PlayerLeftMarket");
		}
		
		/// <summary>
		/// Shut from closing time to opening time.
		/// </summary>
		public bool marketIsShut {
			get {
				Time currentTime = clock.currentTimeOfDay;
				return currentTime >= GameData.Constants.kMarketClosingTime || currentTime < GameData.Constants.kMarketOpeningTime;
			}
		}
		
		/// <summary>
		/// For each carried item, the sale value of the whole carried quantity in the city is
		/// compared against the recorded purchase price. The market data decides whether that
		/// counts as profitable under the given criteria.
		/// </summary>
		public ICollection<GameResources.Items.IItem> ItemsWorthSellingIn(GameResources.MapData.ICityInfo city, GenerousCriteria generousCriteria) {
			List<GameResources.Items.IItem> items = new List<GameResources.Items.IItem>();
			IMarkets marketData = gameData.markets;
			foreach (GameResources.Items.IItem item in gameData.resources.itemData.items.Values) {
				int carriedQuantity = CarriedQuantityOfItem(item);
				if (carriedQuantity > 0) {
					MoneyValue salePrice = marketData.SalePriceOfItemInCity(item, city) * carriedQuantity;
					MoneyValue purchasePrice = PriceAtWhichItemWasPurchased(item);
					if (marketData.IsConsideredProfitableBuyingAndSellingItemAtPrice(item, purchasePrice, salePrice, generousCriteria)) {
						items.Add(item);
					}
				}
			}
			return items.AsReadOnly();
		}
		
		/// <summary>
		/// Disabling travel also marks the current city as explored, so its journeys stay visible
		/// once travel is restored.
		/// </summary>
		public void SetTravelDisabledStatus(bool disabled) {
			allTravelDisabled = disabled;
			
			if ( disabled ) {
				_exploredCities.Add ( currentCity );
			}
		}
		
		/// <summary>
		/// The next sailing day plus the journey's departure time. For example, at day 3 14:20 with
		/// a sailing tomorrow at 9:00, this gives day 4 9:00. A flexibly timed journey instead
		/// leaves at the next whole hour if that is sooner, here day 3 15:00.
		/// </summary>
		public Time DepartureTimeIfLeavingNowForJourney(GameResources.MapData.IJourneyInfo journey, bool ignoreFlexibleTimings = false) {
			int dayNumber = (int)clock.currentTime.days + DaysUntilNextSailingOf(journey);
			Time departureTime = Time.ForDays(dayNumber) + journey.info.departureTime;
			
			if ( journey.info.isFlexiblyTimed && ignoreFlexibleTimings == false ) {
				// The departure time may be one hour from now, as an "accelerated" journey.
				return Time.Min( clock.currentTime.wholeHours + Time.ForHours ( 1 ), departureTime );
			} else {
				return departureTime;
			}
		}
		
		public Time TimeUntilNextDepartureOf(GameResources.MapData.IJourneyInfo journey, bool ignoreFlexibleTimings = false) {
			return DepartureTimeIfLeavingNowForJourney(journey, ignoreFlexibleTimings) - clock.currentTime;
		}
		
		/// <summary>
		/// Flexible journeys arrive after their duration, or after 8 hours if none is set. Fixed
		/// journeys arrive on today's day plus numberOfDays - 1, at the set arrival time. For
		/// example, on day 3 a two-day journey arriving at 18:00 arrives at day 4 18:00.
		/// </summary>
		Time ArrivalTimeIfLeavingNowForJourney(GameResources.MapData.IJourneyInfo journey) {
			if (journey.info.isFlexiblyTimed) {
				Time duration = journey.info.duration;
				if (duration <= Time.zero) {
					duration = Time.ForHours(8);
				}
				return DepartureTimeIfLeavingNowForJourney(journey, ignoreFlexibleTimings: false) + duration;
			} else {
				return Time.ForDays(clock.currentTime.days + (journey.info.numberOfDays - 1)) + journey.info.arrivalTime;
			}
		}

		/// <summary>
		/// Bribed days come off the journey data's count, with a floor of 0 if the journey can
		/// still leave today, otherwise 1. Three days to sailing with a bribe of 2 gives 1; a bribe
		/// of 5 gives 0 or 1.
		/// </summary>
		public int DaysUntilNextSailingOf(GameResources.MapData.IJourneyInfo journey) {
			int currentBribe = CurrentBribeForJourney (journey);
			Time clockTime = clock.currentTime;
			int dayToDepartOnJourney = gameData.journeyData.DaysUntilNextSailingOfJourneyAfter(journey, clockTime.wholeHours);
			return Math.Max(dayToDepartOnJourney - currentBribe, gameData.journeyData.CanJourneyStillDepartAfterTime(journey, clockTime.hoursPart) ? 0 : 1);
		}
		
		/// <summary>
		/// Upper-case banner text built from that day count and the departure hour.
		/// </summary>
		public string DescriptionOfDaysUntilNextSailingOf(GameResources.MapData.IJourneyInfo journey) {
			return TextGen.Calendar.DescribeTimeToDeparture(DaysUntilNextSailingOf(journey), (int)journey.info.departureTime.hours, journey.info.isFlexiblyTimed, false).ToUpper();		// Banner text should be upper case
		}
		
		/// <summary>
		/// Created on first read. The private setter copies the given sequence into a new list.
		/// </summary>
		public IList<Suitcase> suitcases {
			get {
				if (_suitcases == null) {
					_suitcases = new List<Suitcase>();
				}
				return _suitcases;
			}
			private set {
				_suitcases = new List<Suitcase>(value);
			}
		}

		#endregion
	
		#region Clues
	
		/// <summary>
		/// A fresh copy of the dictionary with read-only clue lists on each read.
		/// </summary>
		public IDictionary<GameResources.MapData.ICityInfo, IList<Clue>> cluesByCity {
			get {
				Dictionary<GameResources.MapData.ICityInfo, IList<Clue>> clues = new Dictionary<GameResources.MapData.ICityInfo, IList<Clue>> ();
				foreach (var pair in _cluesByCity) {
					clues [pair.Key] = pair.Value.AsReadOnly();
				}
				return clues.AsReadOnly();
			}
		}
		
		public IList<Clue> freshClues {
			get {
				return _freshClues.AsReadOnly();
			}
		}

		/// <summary>
		/// Marks the clue new and files it under its city and in the fresh list. Callers must not
		/// add the same clue twice, as neither list checks.
		/// </summary>
		public void AddClue(Clue clue) {
			clue.isNew = true;
			
			_freshClues.Add ( clue );
			
			GameResources.MapData.ICityInfo city = clue.city;
			IList<Clue> cluesForCity = _cluesByCity.GetOrDefault(city);
			if (cluesForCity == null) {
				cluesForCity = new List<Clue>();
				_cluesByCity[city] = cluesForCity;
			}
			cluesForCity.Add(clue);
			
			DynamicEvent.Raise("PlayerReceivedClue", new Dictionary<string, object>() { { "clue", clue } });
		}
		
		public void RemoveClueFromFreshList(Clue clue) {
			_freshClues.Remove(clue);
		}
		
		/// <summary>
		/// Returns null for a city with no clues. Otherwise returns a sorted copy, so callers can
		/// test for null rather than empty.
		/// </summary>
		public IList<Clue> CluesForCity(GameResources.MapData.ICityInfo city) {
			IList<Clue> clues = _cluesByCity.GetOrDefault(city);
			if (!clues.IsNullOrEmpty()) {
				List<Clue> list = clues.CopyShallow();
				
				// Story clues sort first. The rest sort by clue type. A shallow copy is sorted,
				// so the stored order is untouched.
				list.Sort(delegate(Clue clue1, Clue clue2) {
					if (clue1.clueType == clue2.clueType) {
						return 0;
					}
					else if (clue1.clueType == Clue.ClueType.Story) {
						return -1;
					}
					else if (clue2.clueType == Clue.ClueType.Story) {
						return 1;
					}
					return clue1.clueType.CompareTo(clue2.clueType);
				});
				
				return list;
			}
			return null;
		}
		
		public bool HaveClueAboutCity(GameResources.MapData.ICityInfo city) {
			IList<Clue> clues = _cluesByCity.GetOrDefault(city);
			return clues != null && clues.Count > 0;
		}
		
		public bool HaveClueAboutJourney(GameResources.MapData.IJourneyInfo journey) {
			return ClueAboutJourney(journey) != null;
		}
		
		/// <summary>
		/// First checks the start city's clues for one that applies to the journey, in sorted order
		/// so story clues come first. Then checks the destination's clues for one naming the
		/// journey as its incoming journey. Returns null if neither finds one.
		/// </summary>
		public Clue ClueAboutJourney(GameResources.MapData.IJourneyInfo journey) {
			IList<Clue> cluesForStartCity = CluesForCity(journey.startCity);
			if (cluesForStartCity != null) {
				foreach (Clue clue in cluesForStartCity) {
					if (clue.AppliesToJourney(journey)) {
						return clue;
					}
				}
			}
			
			IList<Clue> cluesForEndCity = CluesForCity(journey.destinationCity);
			if (cluesForEndCity != null) {
				foreach (Clue clue in cluesForEndCity) {
					if (clue.incomingJourney == journey) {
						return clue;
					}
				}
			}

			return null;
		}
	
		/// <summary>
		/// A journey can be clued unless it is marked never clued, is timetabled when timetabled
		/// journeys are excluded, is used up, or goes to where the player is already bound.
		/// </summary>
		public bool JourneySuitableForCluingGivenState(GameResources.MapData.IJourneyInfo journey, bool excludeTimetabled) {
			if (journey.notClued) {
				return false;
			}
			
			if (excludeTimetabled && JourneyIsInTimetable(journey)) {
				return false;
			}
			
			if (JourneyHasBeenUsedUp(journey)) {
				return false;
			}
		
			if (nextScheduledCity == journey.destinationCity) {
				return false;
			}
			
			return true;
		}
		#endregion
		
		#region Foggination
		
		/// <summary>
		/// PlayerIncident event is raised only after day 2.
		/// </summary>
		public void ChangeLostFoggStatusTo(bool loseFogg) {
			SetWithoutFoggTo(loseFogg);
			DynamicEvent.Raise("StoryRequestedFoggPresenceChanged");
			if (dayNumber > 2) {
				DynamicEvent.Raise("IncidentWorthyFoggPresenceChanged", new Dictionary<string, object>() { {"withoutFogg", loseFogg} });
			}
		}
		
		/// <summary>
		/// Only with Fogg present and not back in London. After a market visit he comments on each
		/// item bought here. On arrival he gives sales and set advice, then a hint about exploring
		/// or departure times. Otherwise he reminds about ready bank funds. If nothing applies, the
		/// story's ticker text is used.
		/// </summary>
		public void PollFoggWithContext(FogginatorContext context) {
			if (!withoutFogg && !backInLondon) {
				string text = null;

				if (currentCity != null && context == FogginatorContext.FromMarket) {
					foreach (GameResources.Items.IItem item in _purchasesFromCurrentCity) {
						NoteGainOfItem(item);
					}
				} else if (currentCity != null && context == FogginatorContext.ArrivingInCity) {
					if (currentCity.hasMarket) {
						_foggGivenSalesAdvice = true;
						string salesAdvice = TextGen.FoggSalesAdviceForItems(ItemsWorthSellingIn(currentCity, GenerousCriteria.Generous));
						if (!string.IsNullOrEmpty(salesAdvice)) {
							DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object>() { { "string", salesAdvice } });
						}
						string set = FoggRecommendsPurchaseOfSetItem();
						if (!string.IsNullOrEmpty(set)) {
							DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object>() { { "string", set } });
						}
					}
					
					if (AvailableJourneysFromCity(currentCity).Count == 0) {
						Time time = clock.currentTimeOfDay;
						if (time < GameData.Constants.kHotelOpeningTime && time >= kTimeToForceRoughSleeping) {
							text = string.Format("We will have to <t>explore</t> {0} to find an onward journey.", currentCity.displayName);
						} else {
							text = "We will have to sleep here and <t>explore</t> in the morning.";
						}
					} else {
						// For example, arriving at 10:00 with the next departure at 15:00 gives 5
						// hours, which is enough for the explore hint, provided 10:00 is before
						// hotel opening time and explore has not been seen.
						Time time = timeUntilNextDeparture;
						if (time >= Time.ForHours (5) && clock.currentTimeOfDay < GameData.Constants.kHotelOpeningTime && !storyContentSeenForExplore && availableDestinationCities.Count > 0) {
							if (time >= Time.ForDays(1)) {
								text = "There seem to be no departures today. We should <t>explore</t> a little.";
							} else {
								text = string.Format("We have {0} hours until the next departure: enough time to <t>explore</t> a little.", time.hours);
							}
						}
					}
				} else if (bankFundsReady) {
					if (bankIsAboutToOpen) {
						text = "Our funds will be ready to collect when the bank opens. Tapping the clock will skip time fowards.";
					} else if (!bankIsShut) {
						text = "We must visit the bank to collect our funds, and then we must depart!";
					} else {
						text = "Our funds will be ready once the bank opens.";
					}
				}
				
				if (string.IsNullOrEmpty(text)) {
					text = game.TextFromInkAt("fogg_ticker");
				}
				
				if (text != null) {
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object>() { { "string", text } });
				}
			}
		}
		
		/// <summary>
		/// Story items with a price get one sale hint, and only when their best market pays over
		/// £100. An attire item brings a completed-set remark once per set, when it is the first
		/// one carried and the set's available power is at least 1.
		/// </summary>
		public void NoteGainOfItem(GameResources.Items.IItem item) {
			if (item.type == ItemType.Story && item.stats.basePrice > MoneyValue.zero && !_foggNotedGainOfItem.Contains(item)) {
				_foggNotedGainOfItem.Add(item);
				string plural = item.isPlural ? "them" : "it";
				GameResources.MapData.ICityInfo preferableMarket = gameData.markets.PremiumMarketForItemFromCity(item, null);
				if (preferableMarket != null && gameData.markets.SalePriceOfItemInCity(item, preferableMarket) > MoneyValue.ForPounds(100)) {
					string sellingAdvice = string.Format("The {0} should fetch a good price in {1}{2} {3}.",
						item.displayName,
						preferableMarket.displayName,
						ifWeDontFindAUseForTextOptions.GetRandomItem(),
						plural);
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object>() { { "string", sellingAdvice } });
				}
			}
			
			GameResources.Items.IItemSet itemSet = item.set;
			if (item.type == ItemType.Attire && CarriedQuantityOfItem(item) == 1 && !_foggNotedGainOfItemSet.Contains(itemSet) && gameData.items.AvailablePowerOfItemSet(itemSet) >= 1) {
				_foggNotedGainOfItemSet.Add(itemSet);
				string completedSetText = TextGen.DescribeCompletedWardrobeSet(itemSet);
				DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object>() { { "string", completedSetText } });
			}
		}
		
		/// <summary>
		/// Recommends the first attire item on sale that is not carried and is the one piece
		/// missing from its set. For a set of four with three held, the fourth qualifies.
		/// </summary>
		string FoggRecommendsPurchaseOfSetItem() {
			string text = null;
			foreach (GameData.MarketItem marketItem in marketForCurrentCity.items) {
				GameResources.Items.IItem candidateItem = marketItem.item;
				if (candidateItem.type == ItemType.Attire && CarriedQuantityOfItem(candidateItem) == 0 && candidateItem.set != null && HeldItemsInItemSet(candidateItem.set).Count + 1 == candidateItem.set.items.Count) {
					text = TextGen.FoggAdvisesCompletingOfSetByBuying(candidateItem);
					break;
				}
			}
			return text;
		}
		
		/// <summary>
		/// Needs Fogg present and displayed health below 100. On days where dayNumber % 5 is 3
		/// (days 3, 8, 13, ...) health must also be at or below 25. On day 8, health 60 gives
		/// false; health 20 gives true.
		/// </summary>
		public bool canAttendToFogg {
			get {
				return !withoutFogg && health < 100 && !(health > 25 && dayNumber % 5 == 3);
			}
		}
		
		/// <summary>
		/// Disables the travel menu and reschedules the journey clock, since allowJourneyUI may
		/// have changed.
		/// </summary>
		public void AttendToFogg() {
			string thanksText = game.TextFromInkAt("attend_to_fogg");
			if (string.IsNullOrEmpty(thanksText)) {
				thanksText = "Thank you, Passepartout.";
			}
			
			DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object>() { { "string", thanksText } });
			activeJourney.DisableTravelMenu ( true );
			RefreshJourneyClock();
		}
		
		/// <summary>
		/// Shown once, after 6:00, while waiting for the market to open or when the bank is worth
		/// visiting.
		/// </summary>
		public void TutorialiseTimeSkip() {
			if (!_tutorialisedTimeSkip && clock.currentTimeOfDay >= kPlayerMorningHour) {
				if ( clock.currentTimeOfDay < GameData.Constants.kMarketOpeningTime || bankYouMightWantToVisit ) {
					_tutorialisedTimeSkip = true;
					DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object>() { { "string", "Click the clock to skip an hour if you're waiting for the market or bank to open." } });
				}
			}
		}
		
		#endregion
		
		#region Bribe
		
		/// <summary>
		/// Charges the bribe cost for the given days and adds the days to the journey set's total.
		/// DaysUntilNextSailingOf subtracts that total, so the refresh can move journeys into the
		/// leave-now list.
		/// </summary>
		public void BribeJourneyNumberOfDays(GameResources.MapData.IJourneyInfo journey, int days) {
			MoneyValue price = gameData.journeyData.BribeCostAfterItemsForJourney(journey, days);
			SpendMoney(price);
			int numberOfDaysUntilNextSailing = gameData.journeyData.DaysUntilNextSailingOf(journey);		
			// Bribes are tracked per journey set.
			if (_bribes.ContainsKey( journey.info.journeySet ) ) {
				int combinedBribeDays = _bribes[ journey.info.journeySet ];
				combinedBribeDays += days;
				_bribes[ journey.info.journeySet ] = combinedBribeDays;
			}
			else {
				_bribes.Add( journey.info.journeySet, days );
			}
			
			DynamicEvent.Raise("PlayerDidBribe", new Dictionary<string,object>() {{"journey", journey}});
			RefreshJourneyAvailability();
		}
		
		/// <summary>
		/// Bribe days for the journey's set, or 0 when none are recorded.
		/// </summary>
		int CurrentBribeForJourney(GameResources.MapData.IJourneyInfo journey) {
			
			foreach (string journeySet in _bribes.Keys) {
				if ( journeySet == journey.info.journeySet) {
					return _bribes [ journeySet ];
				}
			}
			
			return 0;
		}
		
		/// <summary>
		/// Offers bribes for one and two days earlier. A choice landing on day 0 is offered only
		/// before today's departure time. The first choice is kept even if unaffordable; the second
		/// only if affordable. For example, with 3 days to sailing the targets are 2 and 1 days.
		/// Returns null, not an empty list, when nothing is offered.
		/// </summary>
		public IList<BribeChoice> BribeChoicesForJourney(GameResources.MapData.IJourneyInfo journey) {
			IGameData gameData = Player.gameData;
			int daysUntilNextSailing = DaysUntilNextSailingOf(journey);
			List<BribeChoice> bribes = new List<BribeChoice>();
			foreach (int eachDay in Enumerable.Range(1, 2)) {
				int targetDay = daysUntilNextSailing - eachDay;
				if ((targetDay == 0 && clock.currentTimeOfDay < journey.info.departureTime) || (targetDay >= 1)) {
					BribeChoice bribe = new BribeChoice();
					bribe.price = gameData.journeyData.BribeCostAfterItemsForJourney(journey, eachDay);
					
					bribe.departureDayString = TextGen.Calendar.DescribeTimeToDeparture ( targetDay, ( int ) journey.info.departureTime.hours, journey.info.isFlexiblyTimed, false );

					if(CheckFreeBribesFor ( journey )){
						bribe.price = MoneyValue.zero;
					}

					if (bribes.Count == 0 || bribe.price <= money) {
						bribe.labelText = TextGen.SpeechDescribingBribeChoice(bribe.price);
						bribes.Add(bribe);
					}
				}
			}
			if (bribes.Count > 0) {			// NO else.
				return bribes;
			}
			return null;
		}
		
		// A journey's bribes are free while the story variable it names is set.
		public bool CheckFreeBribesFor( GameResources.MapData.IJourneyInfo journey ) {
			string bribeFreeVariable = journey.bribeFreeVariable;
			return !string.IsNullOrEmpty(bribeFreeVariable) && ValueOfInkFlag(bribeFreeVariable);
		}

		#endregion
		
		#region Route finding
		
		/// <summary>
		/// Raises PlayerPlannedRoute only when a plan was made, so a plan to the player's own city
		/// leaves views unchanged.
		/// </summary>
		public void CreateRouteTo(GameResources.MapData.ICityInfo city) {
			routeFinder = CreateRouteFinderTo(city);
			
			if (routeFinder != null) {
				DynamicEvent.Raise("PlayerPlannedRoute");
			}
		}
		
		public void CreateHoverRouteTo(GameResources.MapData.ICityInfo city) {
			hoverRouteFinder = CreateRouteFinderTo(city);
		}		
		
		/// <summary>
		/// Plans from the current city on today's day number. While travelling it plans from the
		/// destination, starting the day after arrival. The callbacks let the planner query
		/// sailings, visits and timetable knowledge. Returns null when the target is the start
		/// city.
		/// </summary>
		GameResources.MapData.RouteFinder.RouteFinder CreateRouteFinderTo(GameResources.MapData.ICityInfo city) {
			GameResources.MapData.ICityInfo startCity = currentCity;
			int startDayNumber = (int)clock.currentTime.days;

			if (startCity == null) {
				startCity = activeJourney.journey.destinationCity;
				startDayNumber = activeJourney.arrivalDayNumber + 1;
			}

			if (startCity != city) {
				return new RouteFinder(new RouteFinder.InitData() {
					startCity = startCity,
					endCity = city,
					knownClues = cluesByCity,
					startDayNumber = startDayNumber,
					visibleJourneys = availableJourneysWorldwide,
					daysUntilNextSailingAboardStartJourneyCallback =		delegate(GameResources.MapData.IJourneyInfo journey) { return GetDaysUntilNextSailingAboardStartJourney(journey); },
					daysUntilNextSailingAfterCallback = 					delegate(Time clockTime, GameResources.MapData.IJourneyInfo journey) { return GetDaysUntilNextSailingAfter(clockTime, journey); },
					haveVisitedCityCallback = 								delegate(GameResources.MapData.ICityInfo checkCity) { return HaveVisitedCity(checkCity); },
					isSpecificInformationAvailableForJourneyCallback = 		delegate(GameResources.MapData.IJourneyInfo journey) { return IsThereSpecificInformationAvailableForJourney(journey); },
				});
			}
			
			return null;
		}
		
		IList<GameResources.Items.IItem> TimetablesOwned() {
			IList<GameResources.Items.IItem> heldTimetables = new List<GameResources.Items.IItem>();
			foreach (GameResources.Items.IItem heldItem in gameData.items.heldItems) {
				if (heldItem.type == ItemType.Timetable) {
					heldTimetables.Add(heldItem);
				}
			}
			return heldTimetables;
		}
		
		/// <summary>
		/// True for a timetabled journey, or for one with a specific name.
		/// </summary>
		bool IsThereSpecificInformationAvailableForJourney(GameResources.MapData.IJourneyInfo journey) {
			if (JourneyIsInTimetable(journey)) {
				return true;
			}

			if (!journey.unspecificallyNamed) {
				return true;
			}
			
			return false;
		}
		
		int GetDaysUntilNextSailingAboardStartJourney(GameResources.MapData.IJourneyInfo journey) {
			return DaysUntilNextSailingOf( journey );
		}
		
		int GetDaysUntilNextSailingAfter(Time afterTime, GameResources.MapData.IJourneyInfo journey) {
			return GameData.Static.journeyData.DaysUntilNextSailingOfJourneyAfter( journey, afterTime );
		}
		#endregion
		
		#region Saving
		
		/// <summary>
		/// Fields with plain values save and load symmetrically through DoSaveOrLoadFor. Values
		/// holding object references go through name-based properties in separate save and load
		/// branches. After loading, the journey clock and availability are rebuilt, and clock
		/// layers tied to open views such as the market or a conversation are cancelled.
		/// </summary>
		public void OnSaveOrLoad(ref JToken saveData, Operation operation)
		{
			DoSaveOrLoadFor(ref _firstMarketVisit, saveData, "firstMarketVisit", operation);
			DoSaveOrLoadFor(ref _state, saveData, "_state", operation);
			DoSaveOrLoadFor(ref _travellingActive, saveData, "travellingActive", operation);
			DoSaveOrLoadFor(ref _foggGivenSalesAdvice, saveData, "foggGivenSalesAdvice", operation);
			DoSaveOrLoadFor(ref _tutorialisedTimeSkip, saveData, "tutorialisedTimeSkip", operation);
			DoSaveOrLoadFor(ref _storyContentSeenForOvernight, saveData, "storyContentSeenForOvernight", operation);
			DoSaveOrLoadFor(ref _bankTimer, saveData, "bankTimer", operation);
			DoSaveOrLoadFor(ref _transportOverride, saveData, "transportOverride", operation);
			DoSaveOrLoadFor(ref _cityBankDisabled, saveData, "cityBankDisabled", operation);
			DoSaveOrLoadFor(ref _allTravelDisabled, saveData, "_allTravelDisabled", operation);
			DoSaveOrLoadFor(ref _audioscapeNameOverride, saveData, "_audioScapeOverride", operation);
			DoSaveOrLoadFor(ref _conversationLinksNotToBeReused, saveData, "_conversationLinksNotToBeReused", operation);
			DoSaveOrLoadFor(ref _suitcases, saveData, "suitcases", operation);
			
			DoSaveOrLoadFor(ref _routeHistory, saveData, "_routeHistory", operation);
			DoSaveOrLoadFor(ref _historyOfIncidents, saveData, "_historyOfIncidents", operation);
			
			DoSaveOrLoadFor(ref _bribes, saveData, "bribes", operation);
			
			// The clock is saved in the player's data and restored before the journey fields that
			// depend on it.
			DoSaveOrLoadFor(clock, saveData, "clock", operation);
			
			DoSaveOrLoadFor(ref _activeJourney, saveData, "activeJourney", operation);

			DoSaveOrLoadFor(ref _forcedToSleepRough, saveData, "_forcedToSleepRough", operation);
			
			if (operation == Operation.Save) {
				DoSaveFor(currentCityName, saveData, "currentCityName");
				DoSaveFor(usedAHotel, saveData, "usedAHotel");
				DoSaveFor(storyContentSeenForExplore, saveData, "storyContentSeenForExplore");
				saveData["allClues"] = allCluesToken;
				DoSaveFor(purchaseItemNamesFromCurrentCity, saveData, "purchasesFromCurrentCity");
				DoSaveFor(money, saveData, "money");
				DoSaveFor(lastMoneyObserved, saveData, "lastMoneyObserved");
				DoSaveFor(amountSpentOnTrip, saveData, "amountSpentOnTrip");
				DoSaveFor(visitedCityNames, saveData, "visitedCities");
				DoSaveFor(purchasePriceForItemNames, saveData, "pricesAtWhichItemsWerePurchased");
				DoSaveFor(purcaseNamesFromCurrentCity, saveData, "purchasesFromCurrentCity");
				DoSaveFor(_extraLuggageForTransports, saveData, "extraLuggageForTransports");
				DoSaveFor(previousJourneyName, saveData, "previousJourneyName");
				DoSaveFor(conversationHistoryData, saveData, "_conversationHistories");
				DoSaveFor(exploredCityNames, saveData, "exploredCityNames");
				DoSaveFor(foggNotedGainOfItemNames, saveData, "foggNotedGainOfItems");
				DoSaveFor(foggNotedGainOfItemSetNames, saveData, "foggNotedGainOfItemSets");
				
			} else {				// NOT an else if.
				currentCityName = DoLoadFor<string>(saveData, "currentCityName");
				usedAHotel = DoLoadFor<bool>(saveData, "usedAHotel");
				storyContentSeenForExplore = DoLoadFor<bool>(saveData, "storyContentSeenForExplore");
				allCluesToken = saveData["allClues"];
				purchaseItemNamesFromCurrentCity = DoLoadFor<IList<string>>(saveData, "purchasesFromCurrentCity");
				money = DoLoadFor<MoneyValue>(saveData, "money");
				lastMoneyObserved = DoLoadFor<MoneyValue>(saveData, "lastMoneyObserved");
				amountSpentOnTrip = DoLoadFor<MoneyValue>(saveData, "amountSpentOnTrip");
				visitedCityNames = DoLoadFor<IList<string>>(saveData, "visitedCities");
				purchasePriceForItemNames = DoLoadFor<IDictionary<string, MoneyValue>>(saveData, "pricesAtWhichItemsWerePurchased");
				purcaseNamesFromCurrentCity = DoLoadFor<IList<string>>(saveData, "purchasesFromCurrentCity");
				// Older saves hold purchase names under this key, which read as no extra luggage.
				_extraLuggageForTransports = saveData.TryChildAsObject("extraLuggageForTransports", new Dictionary<string, int>());
				previousJourneyName = DoLoadFor<string>(saveData, "previousJourneyName");
				conversationHistoryData = DoLoadFor<IDictionary<string, ConversationHistory>>(saveData, "_conversationHistories");
				exploredCityNames = DoLoadFor<ICollection<string>>(saveData, "exploredCityNames");
				foggNotedGainOfItemNames = DoLoadFor<ICollection<string>>(saveData, "foggNotedGainOfItems");
				foggNotedGainOfItemSetNames = DoLoadFor<ICollection<string>>(saveData, "foggNotedGainOfItemSets");
				
				// Each state fix-up runs after every field has been restored, since they read the
				// clock, the journey and the current city together.
				if (activeJourney != null) {
					RefreshJourneyClock();
				}
				// A newspaper state cannot continue into a night that is already running, so play
				// resumes as travelling.
				if (nightActive && state == PlayerState.JourneyReadNewspaper) {
					state = PlayerState.Travelling;
				}
				if (state == PlayerState.City) {
					RefreshJourneyAvailability();
				}
				
				clock.CancelTimeCommandForLayer(ClockLayer.MarketTick);
				clock.CancelTimeCommandForLayer(ClockLayer.ConversationTick);
				clock.CancelTimeCommandForLayer(ClockLayer.JourneyPause);
				clock.CancelTimeCommandForLayer(ClockLayer.GlobeRoutePause);
				clock.CancelTimeCommandForLayer(ClockLayer.MarketPause);
			}
		}
		
		/// <summary>
		/// Maps the current city to its name for saving, and back through mapData.cities on load.
		/// </summary>
		string currentCityName {
			get {
				return currentCity != null ? currentCity.name : null;
			}
			set {
				if (value != null) {
					currentCity = mapData.cities[value];
				} else {
					currentCity = null;
				}
			}
		}
		
		/// <summary>
		/// Item names for saving. The setter looks each name up in the item data.
		/// </summary>
		IList<string> purchaseItemNamesFromCurrentCity {
			get {
				List<string> itemNames = new List<string>();
				foreach (GameResources.Items.IItem item in _purchasesFromCurrentCity) {
					itemNames.Add(item.name);
				}
				return itemNames;
			}
			set {
				_purchasesFromCurrentCity.Clear();
				foreach (string name in value) {
					GameResources.Items.IItem item = itemData.items [ name ];
					_purchasesFromCurrentCity.Add(item);
				}
			}
		}

		/// <summary>
		/// Keeps duplicate visits, so numberOfCitiesVisited and backInLondon match after loading.
		/// </summary>
		IList<string> visitedCityNames {
			get {
				List<string> names = new List<string>();
				foreach (GameResources.MapData.ICityInfo city in visitedCities) {
					names.Add(city.name);
				}
				return names;
			}
			set {
				_visitedCities.Clear();
				foreach (string name in value) {
					GameResources.MapData.ICityInfo city = mapData.cities[name];
					_visitedCities.Add(city);
				}
			}
		}
    	// Item prices are saved keyed by item name, as the items themselves don't serialise to JSON.
		IDictionary<string, MoneyValue> purchasePriceForItemNames {
			get {
				Dictionary<string, MoneyValue> purchasePriceForItemNames = new Dictionary<string, MoneyValue> ();
				foreach ( KeyValuePair<GameResources.Items.IItem, MoneyValue> kv in _pricesAtWhichItemsWerePurchased ) {
					GameResources.Items.IItem item = kv.Key;
					MoneyValue price = kv.Value;
					purchasePriceForItemNames [ item.name ] = price;
				}
				return purchasePriceForItemNames;
			}
			set {
				_pricesAtWhichItemsWerePurchased.Clear();
				foreach (KeyValuePair<string, MoneyValue> kv in value) {
					string itemName = kv.Key;
					MoneyValue price = kv.Value;
					GameResources.Items.IItem item = itemData.items[itemName];
					_pricesAtWhichItemsWerePurchased [ item ] = price;
				}
			}
		}

		IList<string> purcaseNamesFromCurrentCity {
			get {
				List<string> names = new List<string>();
				foreach (GameResources.Items.IItem item in _purchasesFromCurrentCity) {
					names.Add(item.name);
				}
				return names;
			}
			set {
				_purchasesFromCurrentCity.Clear();
				foreach (string name in value) {
					GameResources.Items.IItem item = itemData.items[name];
					_purchasesFromCurrentCity.Add(item);
				}
			}
		}

		/// <summary>
		/// A saved name is looked up among the map's journeys first, then among custom journeys.
		/// </summary>
		string previousJourneyName {
			get {
				return previousJourney != null ? previousJourney.name : null;
			}
			set {
				if (value != null) {
					previousJourney = mapData.journeys.GetOrDefault(value);
					if (previousJourney == null) {
						previousJourney = customJourneys.GetJourneyWithName(value);
					}
				} else {
					previousJourney = null;
				}
			}
		}

		/// <summary>
		/// Histories are saved keyed by cast member name and restored through the conversation
		/// data.
		/// </summary>
		IDictionary<string, ConversationHistory> conversationHistoryData {
			get {
				Dictionary<string, ConversationHistory> data = new Dictionary<string, ConversationHistory> ();
				foreach (var pair in _conversationHistories) {
					data [pair.Key.name] = pair.Value;
				}
				return data;
			}
			set {
				_conversationHistories.Clear();
				foreach (var kvSaveData in value) {
					ICastMember castMember = conversationData.GetCastMember (kvSaveData.Key);
					_conversationHistories[castMember] = kvSaveData.Value;
				}
			}
		}
	
		/// <summary>
		/// Names of explored cities, used for saving.
		/// </summary>
		public ICollection<string> exploredCityNames {
			get {
				HashSet<string> citiesByName = new HashSet<string>();
				foreach ( GameResources.MapData.ICityInfo city in _exploredCities ) {
					citiesByName.Add ( city.name );
				}
				return citiesByName;
			}
			set {
				_exploredCities.Clear();
				foreach ( string cityName in value ) {
					GameResources.MapData.ICityInfo city = mapData.cities [ cityName ];
					_exploredCities.Add ( city );
				}
			}
		}
		
		ICollection<string> foggNotedGainOfItemNames {
			get {
				HashSet<string> items = new HashSet<string>();
				foreach ( GameResources.Items.IItem item in _foggNotedGainOfItem ) {
					items.Add ( item.name );
				}
				return items;
			}
			set {
				_foggNotedGainOfItem.Clear();
				foreach ( string itemName in value ) {
					GameResources.Items.IItem item = itemData.items [ itemName ];
					_foggNotedGainOfItem.Add ( item );
				}
			}
		}
		
		ICollection<string> foggNotedGainOfItemSetNames {
			get {
				HashSet<string> items = new HashSet<string>();
				foreach ( GameResources.Items.IItemSet itemSet in _foggNotedGainOfItemSet ) {
					items.Add ( itemSet.name );
				}
				return items;
			}
			set {
				_foggNotedGainOfItemSet.Clear();
				foreach ( string itemSetName in value ) {
					GameResources.Items.IItemSet itemSet = itemData.itemSets [ itemSetName ];
					_foggNotedGainOfItemSet.Add ( itemSet );
				}
			}
		}
		
		/// <summary>
		/// All clues are flattened into one array. Loading rebuilds both the per-city lists and the
		/// fresh list from each clue's new flag.
		/// </summary>
		JToken allCluesToken {
			get {
				JArray clueArray = new JArray();
				foreach ( var kv in _cluesByCity ) {
					IList<Clue> clues = kv.Value;
					foreach ( Clue clue in clues ) {
						clueArray.Add ( clue.tokenOfData );
					}
				}
				return clueArray;
			}
			set {
				_cluesByCity.Clear();
				_freshClues.Clear();
				foreach (JToken token in value) {
					Clue clue = new Clue(token);
					IList<Clue> cluesForCity = _cluesByCity.GetOrDefault(clue.city);
					if (cluesForCity == null) {
						cluesForCity = new List<Clue> ();
						_cluesByCity[clue.city] = cluesForCity;
					}
					cluesForCity.Add(clue);
					if (clue.isNew) {
						_freshClues.Add(clue);
					}
				}
			}
		}
		
		public IJourneyInfo previousJourney { get; set; }
		#endregion
	
		#region Inventory
		
		/// <summary>
		/// Updates the story counter, then places the quantity in existing cases, adding new cases
		/// as needed.
		/// </summary>
		public void ObtainItem ( GameResources.Items.IItem item, int quantity ) {
			AlterInventory ( item, quantity );
			AddItemToNextAvailableSuitcase( item, quantity );
		}
	
		/// <summary>
		/// Adds the case to the player first if it is new, then places the items at the given
		/// position. A shortfall is only logged; the story count has already been raised by the
		/// full quantity.
		/// </summary>
		public void ObtainItem ( GameResources.Items.IItem item, int quantity, Suitcase suitcase, SuitcasePosition position ) {
			if ( suitcases.Contains ( suitcase ) == false ) {
				AddSuitcase ( suitcase );
			}
			AlterInventory ( item, quantity );
	
			int quantityPlaced = suitcase.AddItem ( item, quantity, position );
			if ( quantityPlaced != quantity ) {
				Debug.LogError ( "Intended to add " + quantity + " items, but could only fit " + quantityPlaced + ". Position was " + position );
			}
		}
	
		/// <summary>
		/// Takes one off the story count and one from the cases, last case first.
		/// </summary>
		public void DropItem(GameResources.Items.IItem item) {
			AlterInventory(item, -1);
			RemoveItemFromSuitcase(item, 1);
			DynamicEvent.Raise("PlayerDroppedItem");
		}

		/// <summary>
		/// Takes the quantity off the story count and the inventory entry. When nothing remains,
		/// the entry is removed from every case and from this city's purchase list.
		/// </summary>
		public void DropInventoryItem(InventoryItem inventoryItem, int quantity) {
			AlterInventory(inventoryItem.item, -1 * quantity);
			inventoryItem.DecreaseQuantity(quantity);
			if (inventoryItem.quantity <= 0) {
				RemoveInventoryItemCompletely(inventoryItem);
			}
			DynamicEvent.Raise("PlayerDroppedItem");
		}
		
		/// <summary>
		/// A unique item is a story flag: true on gain, false on loss. Otherwise the story counter
		/// is set to the carried count plus the change. For example, 3 carried with -1 gives 2. A
		/// zero change does nothing, so no inventory event is raised.
		/// </summary>
		void AlterInventory(GameResources.Items.IItem item, int quantity) {
			if (quantity == 0) {
				return;
			}
				
			int carriedQuantity = CarriedQuantityOfItem(item);
			if (item.uniqueItem) {
				bool add = (quantity > 0);
				EditInkFlag(item.name, add);
			} else { 
				EditInkCounter(item.name, carriedQuantity + quantity);
			}
			DynamicEvent.Raise("PlayerInventoryModified");
		}

		public ICollection<GameResources.Items.IItem> HeldItemsInItemSet(GameResources.Items.IItemSet itemSet) {
			List<GameResources.Items.IItem> heldItems = new List<GameResources.Items.IItem>();
			foreach (GameResources.Items.IItem item in itemSet.items) {
				if (CarriedQuantityOfItem(item) > 0) {
					heldItems.Add(item);
				}
			}
			return heldItems;
		}

		/// <summary>
		/// Reads the story flag (0 or 1) or counter, so the story's variables are the source of
		/// truth for what is carried.
		/// </summary>
		public int CarriedQuantityOfItem(GameResources.Items.IItem item) {
			if (item.uniqueItem) {
				if (ValueOfInkFlag(item.name)) {
					return 1;
				} else {
					return 0;
				}
			} else { 
				return ValueOfInkCounter(item.name);
			}
		}
		
		/// <summary>
		/// Raises the profit event only for items with a recorded purchase price that pass the
		/// strict profit test.
		/// </summary>
		public void NoteProfitIfProfitableSelling(GameResources.Items.IItem item, MoneyValue salePrice) {
			MoneyValue costPrice;
			if (pricesAtWhichItemsWerePurchased.TryGetValue(item, out costPrice) && gameData.markets.IsConsideredProfitableBuyingAndSellingItemAtPrice(item, costPrice, salePrice, GenerousCriteria.Strict)) {
				DynamicEvent.Raise("PlayerDidSellForProfit", new Dictionary<string, object> () { { "city", currentCity }, { "price", salePrice }, { "item", item } });
			}
		}

		public int numberOfSuitcases {
			get {
				return suitcases.Count;
			}
		}
		
		public int numberOfNonEmptySuitcases {
			get {
				int count = 0;
				foreach (Suitcase suitcase in suitcases) {
					if (suitcase.contents.Count > 0) {
						count++;
					}
				}
				return count;
			}
		}
		
		/// <summary>
		/// Each case has 8 slots. Items holding sizes 3 and 2 leave 3 free.
		/// </summary>
		public int SlotsAvailableInSuitcaseAtIndex(int suitcaseIndex) {
			IList<InventoryItem> suitcaseContents = ContentsOfSuitcaseAtIndex ( suitcaseIndex );

			int slotsUsed = 0;
			foreach ( InventoryItem item in suitcaseContents ) {
				GameResources.Items.IItem realItem = item.item;
				slotsUsed += realItem.stats.size;
			}
			
			int slotsAvailable = 8 - slotsUsed;
			return slotsAvailable;
		}
		
		public void RemoveInventoryItemCompletely(InventoryItem invItem) {
			ReturnItemToMarket(invItem.item);
			foreach (Suitcase suitcase in suitcases) {
				suitcase.RemoveInventoryItem(invItem);
			}
		}
		
		void RemoveItemAtPositionFromSuitcase(SuitcasePosition position, int suitcaseIndex) {
			suitcases[suitcaseIndex].RemoveItemAtPosition(position);
		}
		
		public IList<InventoryItem> ContentsOfSuitcaseAtIndex(int index) {
			Suitcase suitcase = suitcases [ index ];
			return suitcase.contents;
		}
		
		Suitcase AddEmptySuitcase() {
			Suitcase suitcase = new Suitcase();
			AddSuitcase(suitcase);
			return suitcase;
		}
		
		public void AddSuitcase(Suitcase suitcase) {
			suitcases.Add(suitcase);
		}

		public bool BuyAndAddSuitcase(Suitcase suitcase) {
			MoneyValue price = gameData.markets.PriceOfSuitcaseInMarket(currentCity);
			if (money >= price) {
				AddSuitcase(suitcase);
				SpendMoney(price);
				return true;
			} else {
				return false;
			}
		}
		
		void RemoveSuitcaseAtIndex(int suitcaseIndex) {
			suitcases.RemoveAt(suitcaseIndex);
		}
		
		void RemoveSuitcase(Suitcase suitcase) {
			suitcases.Remove(suitcase);
		}
		
		int QuantityOfItemInSuitcases(GameResources.Items.IItem item) {
			int quantityInSuitcases = 0;
			foreach (Suitcase suitcase in suitcases) {
				foreach (InventoryItem inventoryItem in suitcase.contents) {
					if (inventoryItem.item == item) {
						quantityInSuitcases += inventoryItem.quantity;
					}
				}
			}
			return quantityInSuitcases;
		}
		
		/// <summary>
		/// No extra case is needed if any owned case has room for one unit of the item's size.
		/// </summary>
		public bool RequireExtraSuitcaseWhenBuyingItem(GameResources.Items.IItem item) {
			for ( int i = 0; i < numberOfSuitcases; i++ ) {
				while ( item.stats.size <= SlotsAvailableInSuitcaseAtIndex ( i ) ) {
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Fills existing cases in order. Whatever is left goes into new cases, each given at most
		/// the item's base quantity.
		/// </summary>
		void AddItemToNextAvailableSuitcase(GameResources.Items.IItem item, int quantity) {
			foreach (Suitcase suitcase in suitcases) {
				int quantityPlaced = suitcase.AddItem(item, quantity);
				quantity -= quantityPlaced;
			}
			
			while (quantity > 0) {
				Suitcase newSuitcase = AddEmptySuitcase();
				int quantityPlaced = newSuitcase.AddItem(item, Mathf.Min(quantity, item.stats.baseQuantity));
				quantity -= quantityPlaced;
			}
		}
		
		/// <summary>
		/// Removes from the last case backwards until the quantity is gone. Cases left empty are
		/// removed only after the loop, so indices stay valid while it runs.
		/// </summary>
		void RemoveItemFromSuitcase(GameResources.Items.IItem item, int quantity) {
			IList<Suitcase> emptySuitcases = new List<Suitcase>();
			for (int i = numberOfSuitcases - 1; quantity > 0 && i >= 0; i--) {
				Suitcase suitcase = suitcases[i];
				int removed = suitcase.RemoveItem(item, quantity);
				quantity -= removed;
				if (suitcase.isEmpty) {
					emptySuitcases.Add(suitcase);
				}
			}
			
			foreach (Suitcase suitcase in emptySuitcases) {
				RemoveSuitcase(suitcase);
			}
		}
		
		/// <summary>
		/// Picks among all cases, empty ones included, but only when at least one case has
		/// something in it.
		/// </summary>
		public void LoseRandomSuitcase() {
			if (numberOfNonEmptySuitcases > 0) {
				int suitcaseChosen = Utils.Random.RandomInt(numberOfSuitcases);
				LoseSuitcaseAtIndex(suitcaseChosen);
				DynamicEvent.Raise("PlayerDidLoseSuitcase");
			}
		}
	
		/// <summary>
		/// Drops the last case repeatedly until every case is empty, then raises the event once.
		/// </summary>
		public void LoseAllSuitcases() {
			while (numberOfNonEmptySuitcases >= 1) {
				LoseSuitcaseAtIndex(numberOfSuitcases - 1);		// Lose the last suitcase first. Immaterial
			}
			
			DynamicEvent.Raise("PlayerDidLoseAllSuitcases");
		}
	
		/// <summary>
		/// Takes each item's quantity off the story counters before the case goes, so the counters
		/// and cases still agree.
		/// </summary>
		void LoseSuitcaseAtIndex(int index) {
			IList<InventoryItem> inventoryItems = ContentsOfSuitcaseAtIndex(index);
			foreach (InventoryItem inventoryItem in inventoryItems) {
				AlterInventory(inventoryItem.item, -inventoryItem.quantity);
			}
			RemoveSuitcaseAtIndex(index);
		}
		
		/// <summary>
		/// Removes empty cases, but keeps one if that would leave none.
		/// </summary>
		public void RemoveEmptySuitcases() {
			IList<Suitcase> emptySuitcases = suitcases.Where(suitcase => suitcase.isEmpty).ToList();
			
			suitcases = suitcases.Except(emptySuitcases).ToList();
			
			if (suitcases.Count == 0 && emptySuitcases.Count > 0) {
				suitcases.Add(emptySuitcases.First());
			}
		}

		/// <summary>
		/// Compares the story count of each item with what the cases hold. Surplus is removed from
		/// the cases and shortfall added to them, optionally with Fogg noting the gain. Stories
		/// change counters directly, so this runs after each story section.
		/// </summary>
		public void RefreshSuitcasesNotingAcquisitions(bool reportAcquisitions) {
			ICollection<GameResources.Items.IItem> items = GameData.Static.items.allItems;
			
			foreach (GameResources.Items.IItem item in items) {
				int carriedQuantity = CarriedQuantityOfItem(item);
				int quantityInSuitcases = QuantityOfItemInSuitcases(item);
				if (quantityInSuitcases > carriedQuantity) {
					RemoveItemFromSuitcase(item, quantityInSuitcases - carriedQuantity);
				} else if (quantityInSuitcases < carriedQuantity) {
					if (reportAcquisitions) {
						NoteGainOfItem(item);
					}
					AddItemToNextAvailableSuitcase(item, carriedQuantity - quantityInSuitcases);
				}
			}
		}
		
		#endregion
	
		#region Ink

		/// <summary>
		/// Clamps the result to 0 to 4000. 3900 plus 150 gives 4000; 300 minus 400 gives 0.
		/// </summary>
		public void AlterHealthBy(int delta) {
			
			int exactHealth = Math.Max(Math.Min(delta + ValueOfInkCounter("health"), kMaxExactHealth), 0);
			EditInkCounter("health", exactHealth);
		}

		/// <summary>
		/// Exact health 1234 gives round(30.85) = 31. The result is capped at 100.
		/// </summary>
		public int HealthFromInkHealth(int health) {
			return (int)Mathf.Min(Mathf.Round(100 * health / (float)kMaxExactHealth), 100);
		}

		/// <summary>
		/// The inverse scale: 75 gives 3000, capped at 4000.
		/// </summary>
		public int InkHealthFromHealth(int health) {
			return (int)Mathf.Min(Mathf.Round(kMaxExactHealth * health / 100.0f), (float)kMaxExactHealth);
		}

		public int healthInInk {
			get {
				return ValueOfInkCounter("health");
			}
			set {
				EditInkCounter("health", value);
			}
		}

		public int health {
			get {
				return HealthFromInkHealth(healthInInk);
			}
			set {
				healthInInk = InkHealthFromHealth(value);
			}
		}
		
		public bool withoutFogg {
			get {
				return ValueOfInkFlag("withoutfogg");
			}
		}

		public void SetWithoutFoggTo(bool foggLost) {
			EditInkFlag("withoutfogg", foggLost);
		}
		
		public bool haveDied {
			get {
				return ValueOfInkFlag("youre_dead");
			}
		}
		
		/// <summary>
		/// Held in the story as whole pence. The setter stores a negative value as zero and also
		/// passes the value to the game's money data.
		/// </summary>
		public MoneyValue money {
			get {
				int pennies = ValueOfInkCounter("money");
				return MoneyValue.ForPence(pennies);
			}
			private set {
				int clampedPence = Math.Max((int)value.pence, 0);
				EditInkCounter("money", clampedPence);
				gameData.money.SetCurrentAvailableCash(value);
			}
		}
		
		/// <summary>
		/// All changes go through the money setter, so the story counter is updated and
		/// OnVariableChanged sees the change.
		/// </summary>
		public void SpendMoney(MoneyValue money) {
			this.money -= money;
		}
		
		public void GainMoney(MoneyValue money) {
			this.money += money;
		}
		
		public void SetMoney(MoneyValue money) {
			this.money = money;
		}

		public float tensionAsFraction {
			get {
				// The tension counter stores two parts in one int: the last three
				// digits and the thousands.
				int t = ValueOfInkCounter("tension");
				// For a counter of 3005, the parts are 5 and 3, giving 5 / 8 = 0.625.
				float t1000 = t % 1000;
				float t_t1000 = Mathf.Floor(t / 1000f);
				float t_fraction = t1000 / (t1000 + t_t1000);

				return t_fraction;
			}
		}

		#endregion
		
		#region Story Integration
		
		/// <summary>
		/// A variable missing from the story reads as false.
		/// </summary>
		public bool ValueOfInkFlag(string flagName) {
			object value = story.state.GetVariable(flagName);
			if (value != null) {
				return value.ChangeType<bool>();
			} else {
				return false;
			}
		}
		
		public int ValueOfInkCounter(string counterName) {

            object value = story.state.GetVariable(counterName);
            if (value != null) {
                // The story variable may be boxed as an int or a long; a long is narrowed to int.
                if(value is int)
                    return (int)value;
                long newValue = (long)value;
                return (int)newValue;
			} else {
				return 0;
			}
		}
		
		public void EditInkFlag(string flagName, bool newValue) {
			story.state.SetVariable(flagName, newValue);
		}

		/// <summary>
		/// Adds the offset but never goes below the given minimum.
		/// </summary>
		public void AlterInkCounter(string flagName, int offset, int minimumValue) {
			int value = Math.Max(minimumValue, ValueOfInkCounter(flagName) + offset);
			EditInkCounter(flagName, value);
		}

		public void EditInkCounter(string counterName, int newValue) {
			story.state.SetVariable(counterName, newValue);
		}
		
		/// <summary>
		/// Called when story variables change. A health change is announced on both scales. A money
		/// change updates the cash display in whole pounds, rounded down. Drops in whole pounds
		/// since the last change are added to amountSpentOnTrip, so going from £50 to £42 adds £8
		/// and a rise adds nothing.
		/// </summary>
		public void OnVariableChanged(string variableName, object newValue) {
			if (variableName == "health") {
				int exactHealth = newValue.ChangeType<int>();
				int health = HealthFromInkHealth(exactHealth);
				DynamicEvent.Raise("PlayerHealthChangedTo", new Dictionary<string, object>() { {"health", health }, {"healthExact", exactHealth} });
			} else if (variableName == "money") {
				int pennies = newValue.ChangeType<int>();
				int pounds = (int)Mathf.Floor((float)pennies / MoneyValue.pencePerPound);
				gameData.money.SetCurrentAvailableCash(MoneyValue.ForPounds(pounds));
				DynamicEvent.Raise("PlayerMoneyChangedTo", new Dictionary<string, object>() { {"money", newValue}, {"pounds", pounds} });
				amountSpentOnTrip += MoneyValue.ForPounds(Mathf.Max((int)lastMoneyObserved.pounds - pounds, 0));
				lastMoneyObserved = MoneyValue.ForPounds(pounds);
			}
		}

		/// <summary>
		/// Maps each story action name to its handler. The handlers read their arguments from the
		/// action's userInfo dictionary.
		/// </summary>
		public void SetupInkActionObservers() {
			story.RegisterForAction("Incident", StoryReportedInterestingIncident);
			story.RegisterForAction("ChangeTransportGraphic", StoryRequestedChangeTransportGraphic);
			story.RegisterForAction("ChangeAudioScape", StoryRequestedChangeAudioScape);
			story.RegisterForAction("StartBankTimer", StoryRequestedBeginBankTimerAt);
			story.RegisterForAction("ChangeArrivalTime", StoryRequestedChangeArrivalTime);
			story.RegisterForAction("AbandonJourney", StoryRequestedStopJourneyAt);
			story.RegisterForAction("ForceArrival", StoryRequestedForceArrival);
			story.RegisterForAction("ExtendJourneyLengthBy", StoryRequestedJourneyLengthIncrement);
			story.RegisterForAction("DecreaseJourneyLengthBy", StoryRequestedJourneyLengthDecrement);
			story.RegisterForAction("ChangeJourneyLength", StoryRequestedJourneyLengthChange);
			story.RegisterForAction("ChangeDestination", StoryRequestedJourneyDestinationChange);
			story.RegisterForAction("LoseDaysInCity", StoryRequestedMissDaysInCity);
			story.RegisterForAction("SetClue", StoryProvidedClue);
			story.RegisterForAction("LoseASuitcase", StoryRequestedLoseSuitcase);
			story.RegisterForAction("LoseAllSuitcases", StoryRequestedLoseAllSuitcases);
			story.RegisterForAction("LostFogg", StoryRequestedLossOfFogg);
			story.RegisterForAction("DisableAllTravel", StoryRequestedDisableAllTravel);
			story.RegisterForAction("CrossDateLine", StoryReportedCrossingDateLine);
			story.RegisterForAction("Teleport", StoryRequestedTeleportFromCurrentCityToCity);
			story.RegisterForAction("DisableLocalBank", StoryRequestedDisableLocalBank);
			story.RegisterForAction("ShowClockUI", StoryRequestedShowClockUI);
			story.RegisterForAction("ChangeTransportTitle", StoryRequestedTransportTitleChange);
			story.RegisterForAction("GiveAchievement", StoryRequestedGiveAchievement);
		}
		
		void StoryRequestedTeleportFromCurrentCityToCity(IDictionary<string, object> userInfo) {
			string cityName = (string)userInfo["to"];
			GameResources.MapData.ICityInfo city = mapData.cities[cityName];
			TeleportPlayerTo(city);
		}
			
		void StoryReportedInterestingIncident(IDictionary<string, object> userInfo) {
			DynamicEvent.Raise("StoryReportedIncident", new Dictionary<string,object>() { {"text", userInfo["text"]} });
		}
		
		void StoryRequestedChangeTransportGraphic(IDictionary<string, object> userInfo) {
			ChangeTransportGraphicTo((string)userInfo["to"]);
		}
		
		/// <summary>
		/// An empty name or "DEFAULT" clears the override, going back to the normal audioscape.
		/// </summary>
		void StoryRequestedChangeAudioScape(IDictionary<string, object> userInfo) {
			string name = (string)userInfo["to"];
			if (name.Length == 0 || name == "DEFAULT") {
				name = null;
			}
			ChangeAudioScapeTo(name);
		}
		
		void StoryRequestedTransportTitleChange(IDictionary<string, object> userInfo) {
			string title = (string)userInfo["title"];
			if (activeJourney != null) {
				activeJourney.transportTitle = title;
			}
		}
		
		void StoryRequestedGiveAchievement( IDictionary<string, object> userInfo) {
			string name = userInfo ["name"] as String;
			if ( !String.IsNullOrEmpty ( name ) ) {
				game.store.GiveAchievement ( name );
			}
		}
		
		void StoryRequestedBeginBankTimerAt(IDictionary<string, object> userInfo) {
			BeginBankTimer(System.Convert.ToInt32(userInfo["at"]));
		}
		
		/// <summary>
		/// Shifts the arrival by whole hours from now, then reschedules the clock to the new time.
		/// </summary>
		void StoryRequestedChangeArrivalTime(IDictionary<string, object> userInfo) {
			int hours = userInfo["by"].ChangeType<int>();
			Time hoursChange = Time.ForHours(hours);
			activeJourney.ChangeArrivalTimeBy(hoursChange, clock.currentTime);
			RefreshJourneyClock();
		}
	
		void StoryRequestedForceArrival(IDictionary<string, object> userInfo) {
			ForceArrivalInto(activeJourney.destinationCity);
		}
		
		void StoryRequestedStopJourneyAt(IDictionary<string, object> userInfo) {
			string name = (string)userInfo["at"];
			GameResources.MapData.ICityInfo city = mapData.cities[name];
			ForceArrivalInto(city);
		}
		
		/// <summary>
		/// Records the leg travelled so far, then ends the journey in the given city with no
		/// remaining duration. The clock is rescheduled only if the journey was still under way.
		/// </summary>
		void ForceArrivalInto(GameResources.MapData.ICityInfo cityToArriveIn) {
			AddPartialJourneyToHistory();
			bool changed = activeJourney.overallProgress < 1;
			activeJourney.ChangeJourneyTo(cityToArriveIn, 0, clock.currentTime, null);
			
			if (changed) {
				RefreshJourneyClock();
			}

			DynamicEvent.Raise("PlayerChangedCourse");
		}
		
		void StoryRequestedJourneyLengthIncrement(IDictionary<string, object> userInfo) {
			activeJourney.ChangeJourneyLengthBy(userInfo["by"].ChangeType<int>());
			RefreshJourneyClock();
		}
		
		void StoryRequestedJourneyLengthDecrement(IDictionary<string, object> userInfo) {
			activeJourney.ChangeJourneyLengthBy(-1 * userInfo["by"].ChangeType<int>());
			RefreshJourneyClock();
		}
		
		void StoryRequestedJourneyLengthChange(IDictionary<string, object> userInfo) {
			activeJourney.ChangeJourneyLengthRemainingTo(userInfo["to"].ChangeType<int>());
			RefreshJourneyClock();
		}

		/// <summary>
		/// Records the partial leg, then reroutes to the named city (or none) with a new duration.
		/// It may copy another named journey's details.
		/// </summary>
		void StoryRequestedJourneyDestinationChange(IDictionary<string, object> userInfo) {
			AddPartialJourneyToHistory();
			
			GameResources.MapData.IMapData mapData = GameResources.Static.mapData;
			
			string copyingJourneyName = userInfo.GetOrDefault("copyingJourney") as string;
			GameResources.MapData.IJourneyInfo copyingJourney = string.IsNullOrEmpty(copyingJourneyName) ? null : mapData.journeys [ copyingJourneyName ];
			
			string cityName = (string)userInfo["to"];
			GameResources.MapData.ICityInfo city = string.IsNullOrEmpty(cityName) ? null : mapData.cities[cityName];
			
			activeJourney.ChangeJourneyTo(city, userInfo["duration"].ChangeType<int>(), clock.currentTime, copyingJourney);
			RefreshJourneyClock();
			DynamicEvent.Raise("PlayerChangedCourse");
		}
		
		void StoryRequestedMissDaysInCity(IDictionary<string, object> userInfo) {
			LoseDaysInCity(userInfo["number"].ChangeType<int>());
		}
		
		void StoryRequestedDisableLocalBank(IDictionary<string, object> userInfo) {
			DisableBankInCurrentCity();
		}
		
		void StoryRequestedShowClockUI(IDictionary<string, object> userInfo) {
			DynamicEvent.Raise("StoryRequestedShowClockUI");
		}

		/// <summary>
		/// Adds a story clue for a city and optional journey. When generateSpeaker is set, the
		/// speaker is left null and filled in later by GenerateSpeakersForNewNullSpeakerClues.
		/// </summary>
		void StoryProvidedClue(IDictionary<string, object> userInfo) {
			GameResources.MapData.IMapData mapData = GameResources.Static.mapData;
			
			string cityName = (string)userInfo["city"];
			string journeyName = userInfo.GetOrDefault("journey") as string;
			string text = (string)userInfo["text"];
			
			string retelling = (string)userInfo.GetOrDefault("retelling");
			
			string speaker = null;
			if (!Object.AsOrDefault<bool>(userInfo.GetOrDefault("generateSpeaker"))) {
				speaker = (string)userInfo["speaker"];
			}
			
			GameResources.MapData.ICityInfo city = mapData.cities[cityName];
			GameResources.MapData.IJourneyInfo journey = journeyName != null ? mapData.journeys[journeyName] : null;
			
			Clue clue = Clue.CreateStoryClueWithCityName(city, journey, text, speaker, retelling);
			AddClue(clue);
		}
		
		void StoryRequestedLoseSuitcase(IDictionary<string, object> userInfo) {
			LoseRandomSuitcase();
		}
	
		void StoryRequestedLoseAllSuitcases(IDictionary<string, object> userInfo) {
			LoseAllSuitcases();
		}
		
		void StoryRequestedLossOfFogg(IDictionary<string, object> userInfo) {
			ChangeLostFoggStatusTo((bool)userInfo["now"]);
		}
		
		void StoryRequestedDisableAllTravel(IDictionary<string, object> userInfo) {
			SetTravelDisabledStatus((bool)userInfo["disable"]);
		}

		void StoryReportedCrossingDateLine(IDictionary<string, object> userInfo) {
			DynamicEvent.Raise("PlayerCrossedDateLine", new Dictionary<string, object>() { {"day", dayNumberAdjustedForDateLine} });
		}
		
		#endregion
		
		#region Helpers
		
		/// <summary>
		/// Adds the journey's timing to the route history at its current progress, so a forced end
		/// or course change still shows the distance covered.
		/// </summary>
		void AddPartialJourneyToHistory() {
			if (activeJourney.journeyWithTiming != null) {
				IRouteHistoryItem item = _routeHistory.AddItemWithJourneyWithTimeScale(activeJourney.journeyWithTiming, activeJourney.overallProgress);
				item.transportType = mostRecentTransportType;
				DynamicEvent.Raise("PlayerRouteHistoryChanged");
			}
		}
		
		/// <summary>
		/// Gives each fresh clue with no speaker a generated name from the story. Runs at the end
		/// of each story section.
		/// </summary>
		public void GenerateSpeakersForNewNullSpeakerClues() {
			IList<Clue> clues = freshClues;
			if ( clues.Count > 0 ) {
				foreach (Clue clue in clues ) {
					if ( clue.isNew && clue.sourcePersonName == null) {
						string text = TextMarkup.Parse(GenerateSpeakerUsingAutoGenerationBlocks());
						if (text != null) {
							clue.sourcePersonName = text;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Peeks ahead into a story block to get a name without running it. The passenger block is
		/// used when the generic_opponent flag is set, otherwise the official block.
		/// </summary>
		public string GenerateSpeakerUsingAutoGenerationBlocks() {
			string autoGenBlockName;
			if( ValueOfInkFlag ( "generic_opponent" ) ) {
				autoGenBlockName = "create_passenger_name";
			} else {
				autoGenBlockName = "create_official_name";
			}
			Story story = Static.story;
			
			StoryChunk chunk = story.PeekAheadFrom ( autoGenBlockName );
			string speaker = chunk.Content.FirstOrDefault() as string;
			return speaker;
		}
		
		/// <summary>
		/// Writes the story variables that content reads before a scene is shown. The seed is
		/// random after overnight content, fixed per route during a journey, and fixed per city
		/// otherwise. The day shown is date-line adjusted only once the crossing has been reported.
		/// </summary>
		public void SetInkVariablesForStoryType(StoryType storyType) {
			bool journeyCurrentlyInProgress = storyType == StoryType.JourneyDepart || storyType == StoryType.JourneyEnRoute || storyType == StoryType.EnRouteNewspaper;
			bool lastContentWasOvernight = storyType == StoryType.OvernightGenericHotel || storyType == StoryType.SleepingRough || storyType == StoryType.EnRouteNewspaper;
			
			EditInkCounter("generic_region", valueForContinent);
			EditInkFlag("midjourney", journeyCurrentlyInProgress);
			EditInkCounter("last_money", ValueOfInkCounter("money"));		// Set this before the scene is shown - Fogg should not brag about filthy lucre until he has it again.
			EditInkCounter("dayOfWeek", (int)dayOfWeek);
			
			EditInkCounter("game_number", gameData.random.seedIndex + 1);		// This number drives various random aspects of the game's setup. Important to add 1 here, as the game MUST NEVER CLAIM TO BE GAME NUMBER ZERO.
			EditInkCounter("suitcases", numberOfNonEmptySuitcases);
			EditInkCounter("completions_number", game.numberOfCompletions);
			EditInkCounter("win_number", game.numberOfWins);
		
			if ( lastContentWasOvernight ) {
				EditInkCounter("seednum", Utils.Random.RandomInt(1000, 30000));
			} else if (journeyCurrentlyInProgress) {
				EditInkCounter("seednum", (int)(10000 * gameData.random.TweakValueForString(activeJourney.journey.routeName)));
			} else {
				EditInkCounter("seednum", (int)(10000 * gameData.random.TweakValueForString(currentCity.name)));
			}
			
			if (currentCity != null) {
				EditInkFlag("city_has_hotel", currentCity.hasHotel);
				EditInkCounter("costOfHotel", (int)gameData.journeyData.CostOfHotelInCity(currentCity).pence);
			}
			
			EditInkCounter("time", (int)clock.currentTime.minutes);		// "Time" measured in minutes because it's more accurate than hours and fits into an int.
			
			// During a journey, the overnight flag means an en-route story with sections still
			// left to tell, so the story can show travel carrying on.
			bool isOvernight = state == PlayerState.OvernightCityStory;
			if (journeyCurrentlyInProgress) {
				int segmentsRemainingOnJourney = activeJourney != null ? activeJourney.numberOfStorySections - activeJourney.journeyStorySectionsTold : 0;
				isOvernight = storyType == StoryType.JourneyEnRoute && segmentsRemainingOnJourney > 0;		// Show continuation of travel at end of day if story segments remain on this journey.
			}
			EditInkFlag("overnight", isOvernight);
			
			if ( dateLineCrossedAndReported ) {
				EditInkCounter("day", dayNumberAdjustedForDateLine);
			} else {
				EditInkCounter("day", dayNumber);
			}
			
			// Don't change the order of the above two lines, because this sets a state variable based on what we just edited.
			EditInkFlag("crossed_date_line", dateLineCrossed);
			EditInkFlag("completed_trip", backInLondon);

			EditInkFlag("suppress_generic_additions", false);
		}
		
		/// <summary>
		/// Maps the continent of the current or next city to the story's region number. Unlisted
		/// continents give 0.
		/// </summary>
		int valueForContinent {
			get
			{
				switch(nextScheduledCity.continent) {
				case "Europe":
				case "Austro-Hungary":
				case "the Ottoman Empire":
				case "Arctic":
					return 10;
				case "the Middle East":
					return 2;
				case "Russia":
					return 3;
				case "India":
					return 4;
				case "the Orient":
				case "Australia":
					return 5;
				case "North America":
					return 6;
				case "South America":
					return 7;
				case "the Zulu Federation":
				case "Africa":
					return 11;
				default:
					return 0;
				}
			}
		}
		
		/// <summary>
		/// Compiled in only when DEBUG is defined. It logs a warning when the active journey's
		/// arrival time is already past.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		void DebugVerifyActiveJourneyArrivesInFuture() {
			Time arrivalTime = activeJourney.arrivalTime;
			Time time = clock.currentTime;
			if (arrivalTime < time) {
				Utils.Debug.LogWarningWithCallerDetails("Journey arrives " + arrivalTime + " but we're currently " + time);
			}
		}
		
		Teltedor.Story story {
			get {
				return Static.game.story;
			}
		}
		
		#endregion
		
		#region Shared objects
		
		/// <summary>
		/// Static accessors to the game's shared singletons. Each reads through on every access,
		/// and clock and customJourneys give null when their parent object is absent.
		/// </summary>
		static GameData.IGameData gameData {
			get {
				return GameData.Static.gameData;
			}
		}
		
		static GameData.IMutableClock clock {
			get {
				return gameData != null ? gameData.clock : null;
			}
		}
		
		static GameResources.MapData.IMapData mapData {
			get {
				return GameResources.Static.mapData;
			}
		}

		static GameResources.Items.IItemData itemData {
			get {
				return GameResources.Static.itemData;
			}
		}
		
		static GameResources.Conversation.IConversationData conversationData {
			get {
				return GameResources.Static.conversationData;
			}
		}

		static GameResources.IAssetData assetData {
			get {
				return GameResources.Static.assetData;
			}
		}
		
		static IGame game {
			get { 
				return Static.game; 
			}
		}
		
		static GameData.Journeys.IJourneyData journeyData {
			get {
				return GameData.Static.journeyData;
			}
		}
		
		static GameData.Journeys.ICustomJourneyInfos customJourneys {
			get {
				return journeyData != null ? journeyData.customJourneys : null;
			}
		}
		
		static GameViews.Globe.IJourneyManager journeyManager {
			get {
				return GameViews.Static.globeView.journeyManager;
			}
		}
		#endregion
	}
		
}
