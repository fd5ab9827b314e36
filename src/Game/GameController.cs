/*
 * Coordinates the game's top-level flow as a single MonoBehaviour. On the first Update after the
 * scene loads, it loads a save or sets up a new trip and subscribes to named DynamicEvent
 * messages. From then on it routes each event to methods that show, hide or refresh views and that
 * advance the player, story, prologue and epilogue. Each frame it first ticks a list of delayed
 * actions, which several methods use to retry themselves once per frame until a conversation or
 * story view closes. Reload options outlive a scene reload in a static flags field, which
 * SetupGame and BeginPrologue read and clear flag by flag.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Store = Utils.Store;
using static Utils.Store;
using GameData;
using GameData.Multiplayer;
using GameData.Clues;
using GameResources;
using GameResources.Conversation;
using GameResources.MapData;
using GameViews;
using GameViews.Cloud;
using GameViews.Converse;
using GameViews.CameraControls;
using GameViews.Departure;
using GameViews.Globe;
using GameViews.InfoCard;
using GameViews.Intro;
using GameViews.LargeTitle;
using GameViews.Overview;
using GameViews.Screenshot;
using GameViews.Settings;
using GameViews.Credits;
using GameViews.Market;
using GameViews.Story;
using GameViews.UIBackground;
using Time = Utils.Time;

namespace Game
{
	/// <summary>
	/// Provides the vast majority of game logic - interaction between all major classes.
	/// </summary>
	public class GameController : MonoBehaviour
	{
		/// <summary>
		/// Starts true so the first Update runs SetupGame, and SetupGame clears it at once, so
		/// setup runs once per controller instance. Only this class can set it.
		/// </summary>
		public bool gameRequiresInitialisation
		{
			get
			{
				return _gameRequiresInitialisation;
			}
			private set
			{
				_gameRequiresInitialisation = value;
			}
		}

		/// <summary>
		/// Deletes the save and then reloads the scene with the same flags. Game menu resets and
		/// post-death restarts both come through here.
		/// </summary>
		public void RestartGame(ReloadFlags reloadFlags = 0)
		{
			game.DeleteSave ();
			ReloadGame (reloadFlags);
		}

		/// <summary>
		/// Reloads the game by queueing up a reload in Awake() - and loading the scene 'Game'.
		/// </summary>
		public void ReloadGame(ReloadFlags reloadFlags = 0)
		{
			// The two seed flags are acted on now and stripped before storing, so only flags meant
			// for the next scene, such as SkipPrologue or DisableMultiplayerUploads, reach
			// s_reloadFlags. With both set, a new seed is started first and then seedIndex is set
			// back to 0.
			if (reloadFlags.HasFlags (ReloadFlags.IncrementRandomSeed)) {
				reloadFlags = reloadFlags.ClearFlags (ReloadFlags.IncrementRandomSeed);
				gameData.random.StartNewSeed ();
			}

			if (reloadFlags.HasFlags (ReloadFlags.ResetRandomSeed)) {
				reloadFlags = reloadFlags.ClearFlags (ReloadFlags.ResetRandomSeed);
				gameData.random.seedIndex = 0;
			}
				
			// Stored in a static field so the value outlives this instance when LoadScene replaces
			// the scene, and the new controller reads it during its own SetupGame.
			s_reloadFlags = reloadFlags;

			SceneManager.LoadScene ("Game");
		}

		/// <summary>
		/// Exits the game.
		/// </summary>
		public void ExitGame()
		{
			Application.Quit();
		}

		/// <summary>
		/// Only the story view listeners are registered this early; all other listeners wait until
		/// SetupGame calls SetUpGameEvents.
		/// </summary>
		private void Awake()
		{
			Awake_Views ();
		}

		/// <summary>
		/// Removes both listener sets and drops any timers still queued.
		/// </summary>
		private void OnDestroy()
		{
			OnDestroy_Views ();
			OnDestroy_EventResponses ();
			ClearTimers ();
		}

		private void Start()
		{
		}

		private void Update()
		{
			// Timers are ticked before setup, so actions queued in the previous frame run first;
			// on the very first frame the list is empty. Update_Views runs last so visibility and
			// analytics see this frame's changes.
			UpdateTimersAndPendingActions ();

			if (gameRequiresInitialisation == true)
				SetupGame ();

			Update_Views ();
		}

		private void ShowSettingsCog()
		{
			settingsView.showSettingsCog = true;
		}

		private void HideSettingsCog()
		{
			settingsView.showSettingsCog = false;
		}

		private void ShowOverviewButton()
		{
			// Acts as a refresh rather than a plain show: the button is hidden while the player is
			// in London or the clock is under 60 hours, and shown otherwise. For example, outside
			// London at 59 hours it stays hidden, and at 60 it appears. In transit currentCity is
			// null, so only the hours test applies.
			if ((player.currentCity != null && player.currentCity.isLondon == true)
				|| clock.currentTime.hours < 60)
			{
				if (overviewView.showOverviewButton == true)
					HideOverviewButton ();
			}
			else
				overviewView.showOverviewButton = true;
		}

		private void HideOverviewButton()
		{
			overviewView.showOverviewButton = false;
		}

		private void ShowScreenshotButton()
		{
			screenshotView.showScreenshotButton = true;
		}

		private void HideScreenshotButton()
		{
			screenshotView.showScreenshotButton = false;
		}

		/// <summary>
		/// Performs game preparation logic - load, etc.
		/// </summary>
		private void SetupGame()
		{
			// Cleared before any work, so the repeated Update calls never run setup twice, even if
			// a later step throws.
			gameRequiresInitialisation = false;

			// Loading is tried only when Constants.kSkipLoad is off; a skipped or failed load
			// falls through to SetupNewTrip.
			bool hasSave = true;
			bool hasLoaded = false;

			if (Constants.kSkipLoad == true)
				hasSave = false;

			var g = game;
			// The store is initialised on every setup, before Load is attempted.
			g.store.InitAndBeginValidation ();
			if (hasSave == true && g.Load () == true)
				hasLoaded = true;

			if (hasLoaded == false)
				g.SetupNewTrip ();
				
			// The flag is consumed once, so a later reload without it does not disable uploads
			// again through this path.
			if (s_reloadFlags.HasFlags (ReloadFlags.DisableMultiplayerUploads))
			{
				g.DisableMultiplayerUploads ();
				s_reloadFlags = s_reloadFlags.ClearFlags (ReloadFlags.DisableMultiplayerUploads);
			}
				
			// Listeners are added after the load or new-trip setup and before GameSetupComplete is
			// raised, so events raised during loading are not handled by these listeners.
			SetUpGameEvents ();

			DynamicEvent.Raise ("GameSetupComplete");

			// A saved game may still be in its prologue; BeginPrologue then either plays it or,
			// with SkipPrologue, goes straight to the normal HUD.
			if (g.prologueActive == true) {
				BeginPrologue ();
			}

			// Only a resumed save gets its HUD and music here; otherwise these come from the
			// prologue path (IntroSequenceComplete or BeginPrologue's skip branch).
			if (hasLoaded == true) {
				ShowClockView ();
				ShowSettingsCog ();
				ShowCameraControls ();
				ShowBottomNavView ();
				ShowOverviewButton ();
				ShowScreenshotButton ();

				var theGame = game;
				theGame.gameAudio.musicController.StartMusic ();
				theGame.gameAudio.musicController.RandomisePlayhead();

				// Journeys are only highlighted from a city; while the player is travelling
				// currentCity is null.
				if (player.currentCity != null)
					globeController.HighlightAvailableJourneysAndDestinations ();
			}

			if (Constants.kSkipLondonInto == true) {
				ShowClockView ();
			}
		}

		private void ChooseCity(GameResources.MapData.ICityInfo city)
		{
			// Both views work out what to show from the globe's current selection and camera
			// target rather than from the argument.
			RefreshCloudView ();
			RefreshInfoCardView ();
		}

		/// <summary>
		/// Adds a timer - after the supplied delay the specified method will be called.
		/// Note that the action will be executed on the main thread.
		/// </summary>
		private void AddTimer(Action action, Time delay)
		{
			// Entries keep insertion order, and the delay counts down by Time.deltaTime in
			// UpdateTimersAndPendingActions.
			_pendingActions.Add (new PendingAction(action, delay));
		}

		private void AddPendingAction(Action action)
		{
			// A zero delay runs the action on the next tick, not now. The retry loops below rely
			// on this to re-check their condition once per frame instead of recursing.
			AddTimer (action, Time.zero);
		}

		private void ClearTimers()
		{
			_pendingActions.Clear ();
		}

		private void UpdateTimersAndPendingActions()
		{
			// Works in three passes. First every delay is reduced by the frame time and clamped at
			// zero. Then due entries are collected and removed in descending index order, so each
			// removal leaves the remaining indices valid. Only after that are the actions invoked,
			// so an action can queue a new timer, even itself, without disturbing this frame's
			// loops. The new entry is first counted down next frame. For example, a 1.5 s timer at
			// 0.5 s per frame drops to 1.0, then 0.5, then 0, and fires on the third frame.
			for( int i = 0; i < _pendingActions.Count; ++i)
			{
				var pendingAction = _pendingActions[i];
				// PendingAction is a struct, so the list entry is replaced with a new value rather
				// than changed in place.
				_pendingActions[i] = new PendingAction(pendingAction.action, Time.Max(pendingAction.delay - Time.deltaTime, Time.zero));
			}

			var actionsToInvoke = new List<Action>();
			var indicesToRemove = new List<int>();
			for (int i = 0; i < _pendingActions.Count; ++i)
			{
				var pendingAction = _pendingActions[i];
				if( pendingAction.delay <= Time.zero )
				{
					actionsToInvoke.Add(pendingAction.action);
					indicesToRemove.Add(i);
				}
			}

			for (int i = indicesToRemove.Count - 1; i >= 0; --i)
			{
				_pendingActions.RemoveAt(indicesToRemove[i]);
			}

			foreach( var action in actionsToInvoke )
			{
				action();
			}
		}
			
		/// <summary>
		/// Queue shared by AddTimer, AddPendingAction and the per-frame tick; ClearTimers empties
		/// it in OnDestroy.
		/// </summary>
		private readonly IList<PendingAction> _pendingActions = new List<PendingAction>();
		private bool _gameRequiresInitialisation = true;
		/// <summary>
		/// Holds every listener added in SetUpGameEvents, so OnDestroy can remove them all with one
		/// call.
		/// </summary>
		private DynamicEventHelper _eventHelper = new DynamicEventHelper ();

		private struct PendingAction
		{
			public Action action;
			public Time delay;

			public PendingAction(Action action, Time delay)
			{
				this.action = action;
				this.delay = delay;
			}
		}

		/// <summary>
		/// These accessors read the shared static instances on each use rather than caching them.
		/// </summary>
		private IGameData gameData
		{
			get
			{
				return GameData.Static.gameData;
			}
		}

		private IGame game
		{
			get
			{
				return Static.game;
			}
		}

		private Player.IPlayer player
		{
			get
			{
				return Static.player;
			}
		}

		/// <summary>
		/// Hook up any Game events which are best handled in the Game layer - control flow events type things.
		/// Try to put these in order of "reality" :) - i.e. most fundamental events at the top.
		/// </summary>
		public void SetUpGameEvents()
		{
			// Journey events:

			_eventHelper.AddListener ("PlayerReadyForStory", (source, args) => {
				// args.data carries the 'knot' and 'context' entries that PlayerReadyForStory
				// casts.
				PlayerReadyForStory(args.data);
			});
			_eventHelper.AddListener ("PlayerJourneyStoryPoint", (source, args) => {
				PlayerJourneyStoryPoint();
			});
			_eventHelper.AddListener ("PlayerFinishedIntermediateJourneyTimeSegment", (source, args) => {
				// Routed to the method that pauses journey time while a conversation or story view
				// is open.
				PlayerFinishedJourneyTimeSegment();
			});
			_eventHelper.AddListener ("PlayerArrivedAtCity", (source, args) => {
				PlayerArrivedAtCity();
			});
			_eventHelper.AddListener ("PlayerJourneyAvailabilityChanged", (source, args) => {
				PlayerJourneyAvailabilityChanged();
			});
			_eventHelper.AddListener ("PlayerDidBribe", (source, args) => {
				PlayerDidBribe();
			});
			_eventHelper.AddListener ("StoryRequestedShowClockUI", (source, args) => {
				StoryRequestedShowClockUI();
			});

			// UI events (non-story):

			_eventHelper.AddListener ("InfoCardChoseEmbarkOnJourney", (source, args) => {
				InfoCardChoseEmbarkOnJourney(args.data);
			});
			_eventHelper.AddListener ("DepartureViewControllerRequestedOpenLuggage", (source, args) => {
				// Opens luggage on top of the departure view, which stays shown.
				DepartureViewControllerRequestedOpenLuggage();
			});
			_eventHelper.AddListener ("DepartureViewControllerRequestedClose", (source, args) => {
				DepartureViewControllerRequestedClose();
			});
			_eventHelper.AddListener ("PlayerChangedTransport", (source, args) => {
				PlayerChangedTransport();
			});
			_eventHelper.AddListener ("CameraDidZoomInOnObject", (source, args) => {
				CameraDidZoomInOnObject(args.data);
			});
			_eventHelper.AddListener ("CameraDidZoomOutFromObject", (source, args) => {
				CameraDidZoomOutFromObject(args.data);
			});
			_eventHelper.AddListener ("CameraWillZoomInOnObject", (source, args) => {
				CameraWillZoomInOnObject(args.data);
			});
			_eventHelper.AddListener ("CameraWillZoomOutFromObject", (source, args) => {
				CameraWillZoomOutFromObject(args.data);
			});
			_eventHelper.AddListener ("CameraWillTravelTrackObject", (source, args) => {
				CameraWillTravelTrackObject(args.data);
			});
			_eventHelper.AddListener ("CameraLostTravelTracking", (source, args) => {
				CameraLostTravelTracking(args.data);
			});
			_eventHelper.AddListener ("GlobeSelectedCity", (source, args) => {
				GlobeSelectedCity(args.data);
			});
			_eventHelper.AddListener ("GlobeRouteDemonstrationDidBegin", (source, args) => {
				GlobeRouteDemonstrationDidBegin();
			});
			_eventHelper.AddListener ("GlobeRouteDemonstrationDidComplete", (source, args) => {
				GlobeRouteDemonstrationDidComplete();
			});
			_eventHelper.AddListener ("MarketRequestedClose", (source, args) => {
				MarketRequestedClose();
			});
			_eventHelper.AddListener ("BottomNavLuggageChosen", (source, args) => {
				BottomNavLuggageChosen();
			});
			_eventHelper.AddListener ("LuggageViewControllerRequestedClose", (source, args) => {
				LuggageRequestedClose();
			});

			// UI events (story-related):

			_eventHelper.AddListener ("CityMenuMarketChosen", (source, args) => {
				CityMenuMarketChosen();
			});
			_eventHelper.AddListener ("CityMenuHotelChosen", (source, args) => {
				CityMenuHotelChosen();
			});
			_eventHelper.AddListener ("CityMenuExploreChosen", (source, args) => {
				CityMenuExploreChosen();
			});
			_eventHelper.AddListener ("CityMenuBankChosen", (source, args) => {
				CityMenuBankChosen();
			});

			_eventHelper.AddListener ("TravelMenuNewspaperChosen", (source, args) => {
				TravelMenuNewspaperChosen();
			});
			_eventHelper.AddListener ("TravelMenuAttendToFoggChosen", (source, args) => {
		
				TravelMenuAttendToFoggChosen();
			});
			_eventHelper.AddListener ("TravelMenuConverseChosen", (source, args) => {
				TravelMenuConverseChosen();
			});
			_eventHelper.AddListener ("ConverseViewControllerRequestedExit", (source, args) => {
				ConverseRequestedExit();
			});
			_eventHelper.AddListener ("TravelMenuRequestedPostDeathRestart", (source, args) => {
				// Restarting after death goes through RestartGame, so the save is deleted first.
				StoryIndicatedPlayerDiedAndRequestedRestart();
			});

			// UI events (non-story):

			_eventHelper.AddListener ("OverviewViewControllerRequestsClose", (source, args) => {
				OverviewViewControllerRequestsClose();
			});
			_eventHelper.AddListener ("GameMenuRequestedClose", (source, args) => {
				GameMenuRequestedClose();
			});
			_eventHelper.AddListener ("GameMenuRequestedGameReset", (source, args) => {
				GameMenuRequestedGameReset();
			});
			_eventHelper.AddListener ("GameMenuRequestedCredits", (source, args) => {
				GameMenuRequestedCredits();
			});
			_eventHelper.AddListener ("CreditsRequestedClose", (source, args) => {
				CreditsRequestedClose();
			});
			_eventHelper.AddListener ("GlobeMultiplayerGhostSelectionChanged", (source, args) => {
				GlobeMultiplayerGhostSelectionChanged();
			});
			_eventHelper.AddListener ("GlobeMultiplayerPlayerClickedOnGhostView", (source, args) => {
				GlobeMultiplayerPlayerClickedOnGhostView();
			});
			_eventHelper.AddListener ("InfoCardTappedOfflineSavedGhost", (source, args) => {
				InfoCardTappedOfflineSavedGhost(args.data);
			});
		}

		private void OnDestroy_EventResponses()
		{
			_eventHelper.RemoveAllListeners ();
		}

		private void CityMenuMarketChosen()
		{
			ShowMarket ();
		}

		private void MarketRequestedClose()
		{
			HideMarket ();
		}

		private void BottomNavLuggageChosen()
		{
			// Toggles the shared market-and-luggage view: if it is shown in either mode it is
			// closed through HideLuggage, otherwise only the luggage is opened.
			if (marketAndLuggageView.isShown == true) {
				HideLuggage ();
			} else {
				ShowLuggage ();
			}
		}

		private void LuggageRequestedClose()
		{
			HideLuggage ();
		}

		private void PlayerChangedTransport()
		{
			RefreshCloudView ();
		}

		private void CityMenuExploreChosen()
		{
			player.ExploreInCity ();
		}

		private void CityMenuBankChosen()
		{
			player.VisitBank ();
		}

		private void TravelMenuConverseChosen()
		{
			// The overview button is hidden for the whole conversation and re-evaluated by
			// ShowOverviewButton when it closes.
			HideOverviewButton ();
			ShowConverse ();
		}

		private void ConverseRequestedExit()
		{
			HideConverse ();
			ShowOverviewButton ();
		}

		private void TravelMenuNewspaperChosen()
		{
			// Ignored while any story is loaded, so the newspaper never replaces a story in
			// progress.
			if (storyIsInProgress == false)
				OpenStory ("read_newspaper", StoryType.EnRouteNewspaper);
		}

		private void TravelMenuAttendToFoggChosen()
		{
			AttendToFogg ();
		}

		private void StoryIndicatedPlayerDiedAndRequestedRestart()
		{
			RestartGame ();
		}

		private void PlayerReadyForStory (IDictionary<string, object> userData)
		{
			// Expects 'knot' as a string and 'context' as a StoryType. A missing key makes the
			// dictionary indexer throw, and a wrong type makes the cast throw. Explore stories go
			// through ExporeCityWithKnot, which first demonstrates any new journeys.
			var knot = (string) userData ["knot"];
			var storyType = (StoryType) userData["context"];
			if (storyType == StoryType.Explore)
			{
				ExporeCityWithKnot (knot);
			} else
			{
				OpenStory (knot, storyType);
			}
		}

		private void PlayerJourneyStoryPoint ()
		{
			// During travel a story point only opens a story while the camera tracks the player's
			// dot (focussed is set in CameraWillTravelTrackObject). Otherwise it waits until
			// ShowUIForMapObject opens it.
			if( player.focussed == true)
				OpenAnyPendingStory ();
		}

		private void PlayerFinishedJourneyTimeSegment ()
		{
			ContinuePlayerJourneyWhenViewControllersComplete ();
		}

		private void PlayerArrivedAtCity ()
		{
			CityArrivalSequence ();

			// On day 1 the overview button is left as it is; from day 2 it is re-evaluated on each
			// arrival.
			if (player.dayNumber > 1) {
				ShowOverviewButton ();
			}
		}

		private void StoryRequestedShowClockUI ()
		{
			ShowClockView ();
		}

		private void CityMenuHotelChosen()
		{
			player.PassNightInHotel ();
		}

		private void GlobeSelectedCity (IDictionary<string, object> userData)
		{
			var city = (ICityInfo) userData ["city"];
			ChooseCity (city);
		}

		private bool globeRouteDemonstrationInProgress
		{
			get
			{
				return _globeRouteDemonstrationInProgress;
			}
		}

		private bool _globeRouteDemonstrationInProgress = false;

		private void GlobeRouteDemonstrationDidBegin ()
		{
			// Camera controls and the overview button are hidden for the whole demonstration and
			// restored in GlobeRouteDemonstrationDidComplete.
			_globeRouteDemonstrationInProgress = true;

			HideCameraControls ();
			HideOverviewButton ();
		}

		private void GlobeRouteDemonstrationDidComplete ()
		{
			_globeRouteDemonstrationInProgress = false;

			ShowCameraControls ();
			ShowOverviewButton ();

			// Asks the globe to redraw its journey lines once the demonstration has finished.
			globeController.MarkJourneyAppearanceDirty ();
		}

		private void PlayerJourneyAvailabilityChanged()
		{
			// Refreshes the card, redraws globe journeys and recalculates the player's routes, in
			// that order.
			RefreshInfoCardView ();
			globeController.MarkJourneyAppearanceDirty ();
			player.RefreshCalculatedRoutes ();
		}

		private void PlayerDidBribe()
		{
			RefreshInfoCardView ();
		}

		private void InfoCardChoseEmbarkOnJourney(IDictionary<string, object> userData)
		{
			// userData must hold an IJourneyInfo under 'journey'.
			var journey = (IJourneyInfo)userData ["journey"];
			ShowDepartureViewControllerForJourney (journey);
		}

		private void DepartureViewControllerRequestedOpenLuggage()
		{
			ShowLuggage ();
		}

		private void DepartureViewControllerRequestedClose()
		{
			HideDepartureViewController ();
		}

		private void OverviewViewControllerRequestsClose()
		{
			HideOverview ();
		}

		private void GameMenuRequestedClose()
		{
		}

		private void GameMenuRequestedGameReset()
		{
			RestartGame ();
		}

		private void GameMenuRequestedCredits()
		{
			creditsView.isShown = true;
		}

		private void CreditsRequestedClose()
		{
		}

		private void GlobeMultiplayerGhostSelectionChanged()
		{
			RefreshInfoCardView ();
		}

		private void GlobeMultiplayerPlayerClickedOnGhostView()
		{
			globeController.DeselectCity ();
		}

		private void InfoCardTappedOfflineSavedGhost(IDictionary<string, object> userData)
		{
		}
		#region Globe Event Responders

		private void CameraDidZoomInOnObject(IDictionary<string, object> userData)
		{
			// Each camera zoom event carries the map GameObject under 'object'.
			var mapObject = userData ["object"] as GameObject;
			ShowUIForMapObject (mapObject);
		}

		private void CameraDidZoomOutFromObject (IDictionary<string, object> userData)
		{
			var mapObject = userData ["object"] as GameObject;
			var city = mapObject.GetComponentWhichImplements<ICity> ();
			// Zooming out of the player's own city while the player is in the City state and the
			// overview is not visible hands over to the city zoom-out sequence. Zooming out of any
			// other object does nothing more here.
			if (city != null
			    && player.state == Player.PlayerState.City
			    && player.currentCity == city.cityInfo
			    && OverviewIsVisible() == false) {
				game.globeControls.CityZoomOutSequence ();
			}
		}

		private void CameraWillZoomInOnObject(IDictionary<string, object> userData)
		{
		}

		private void CameraWillZoomOutFromObject(IDictionary<string, object> userData)
		{
			// UI is removed as soon as a zoom-out starts, whereas it is added only after a zoom-in
			// has finished (CameraDidZoomInOnObject).
			var mapObject = userData ["object"] as GameObject;
			HideUIForMapObject (mapObject);
		}

		private void CameraWillTravelTrackObject(IDictionary<string, object> userData)
		{
			var mapObject = userData ["object"] as GameObject;
			ShowUIForMapObject (mapObject);

			// Tracking a player dot marks that player as focussed, which PlayerJourneyStoryPoint
			// needs before it opens a story mid-journey; CameraLostTravelTracking clears the mark.
			var playerDot = mapObject.GetComponent<PlayerDot>();
			if (playerDot != null)
				playerDot.player.focussed = true;
		}

		private void CameraLostTravelTracking(IDictionary<string, object> userData)
		{
			var mapObject = userData ["object"] as GameObject;
			HideUIForMapObject (mapObject);

			var playerDot = mapObject.GetComponent<PlayerDot>();
			if (playerDot != null)
				playerDot.player.focussed = false;
		}

		#endregion
			
		#region Arrival sequence

		public void CityArrivalSequence()
		{
			// wait until any conversation has finished before arriving in the new city:
			if (converseView.isShown == true) {
				AddPendingAction (() => {
					CityArrivalSequence ();
				});
				return;
			}

			// Runs only once no conversation is shown, because the check above re-queues this
			// method every frame until converseView.isShown turns false.
			globeControls.CityArrivalSequence ();

			RefreshCloudView ();
		}

		#endregion

		#region Player journey control

		/// <summary>
		/// If the player is at a city or in a journey - conversation is full-screen and story
		/// contains no stitches etc. - this will be called.
		/// Actual player journey will start when there are no open views.
		/// </summary>
		public void ContinuePlayerJourneyWhenViewControllersComplete()
		{
			// Only when a conversation or story is open is journey time paused and then polled
			// each frame by ContinuePlayerJourneyIfPossible until both close. If neither is open,
			// journey time is left as it is.
			if (converseView.isShown == true || storyView.isShown == true) {
				player.SetJourneyTimePaused(true);
				ContinuePlayerJourneyIfPossible ();
			}
		}

		private void ContinuePlayerJourneyIfPossible()
		{
			// Re-queues itself with zero delay, so it checks once per frame; the pause is lifted
			// only when both views are closed.
			if (converseView.isShown == true || storyView.isShown == true)
			{
				AddPendingAction (() => {
					ContinuePlayerJourneyIfPossible ();
				});
			}
			else
			{
				player.SetJourneyTimePaused (false);
			}
		}

		public bool PlayerIsOrIsAtMapObject(GameObject mapObject)
		{
			// A city object counts only if it is the player's current city, while any object with
			// a PlayerDot component counts.
			var city = mapObject.GetComponentWhichImplements<ICity> ();
			if (city != null)
			{
				if (player.currentCity == city.cityInfo)
					return true;
			}
			else if (mapObject.GetComponentWhichImplements<PlayerDot>() != null)
			{
				return true;
			}

			return false;
		}

		public bool focussedOnPlayer
		{
			get
			{
				// True when the camera has a target and either of two cases holds: the player is
				// in a city and the camera's target city is that city, or the player is travelling
				// and the camera targets a player. Without a camera target it is false.
				if (globeCameraControls.targetObject != null)
				{
					// nb: destinationPlayerCity can be null if player is in transport:
			
					var destinationPlayerCity = player.currentCity;
					if (destinationPlayerCity != null)
					{
						var destinationCity = globeCameraControls.targetCity;
						var destinationCityInfo = destinationCity != null ? destinationCity.cityInfo : null;

						if( destinationCityInfo == destinationPlayerCity )
							return true;
					}
					else if (globeCameraControls.targetPlayer != null)
						return true;
				}

				return false;
			}
		}

		#endregion

		public void ShowUIForMapObject (GameObject mapObject)
		{
			// For the player or the player's city, a story already loaded is shown again, and
			// otherwise any pending story is opened. In every case the cloud, info card, title and
			// 2D layer are then refreshed.
			if (PlayerIsOrIsAtMapObject (mapObject) == true) {
				if (storyView.hasStory == true)
					storyView.isShown = true;
				else
					OpenAnyPendingStory ();
			}

			RefreshDueToMapObjectZoomChange ();
		}

		public void HideUIForMapObject (GameObject mapObject)
		{
			if (PlayerIsOrIsAtMapObject (mapObject) == true) {
				// Hides the story without clearing it, so ShowUIForMapObject can show it again
				// later.
				storyView.isShown = false;
			}

			RefreshDueToMapObjectZoomChange ();
		}

		private void Refresh2dMapObjectVisibility()
		{
			// The 2D layer shows only outside the prologue or intro, when the player is not in a
			// city with the cloud shown, and when no story is on screen. For example, a player in
			// a city with the cloud open gets no 2D layer even without a story.
			var prologueInProgress = game.prologueActive || introView.isShown == true;
			var playerIsAtCity = player != null && (player.currentCity != null && cloudView.isShown == true);
			var storyIsShown = storyView.isShown == true;

			globeView.show2DLayer = !prologueInProgress && !playerIsAtCity && !storyIsShown;
			RefreshMultiplayerLayerVisibility ();
		}

		private void RefreshMultiplayerLayerVisibility()
		{
			// The multiplayer layer is hidden while the cloud is shown, and ghosts are hidden
			// while the overview is shown.
			globeView.showMultiplayerLayer = cloudView.isShown == false;
			globeView.showMultiplayerGhosts = overviewView.isShown == false;
		}

		/// <summary>
		/// Called whenever map object zoom state changes.
		/// </summary>
		private void RefreshDueToMapObjectZoomChange ()
		{
			RefreshCloudView ();
			RefreshInfoCardView();

			// Outside the zoomed camera mode, the player's current city has its image turned off.
			if (player.currentCity != null && globeCameraControls.mode != GlobeCameraControls.Mode.Zoomed) {
				var cityView = GameViews.Static.globeView.cityManager.GetCity (player.currentCity);
				cityView.showCityImage = false;
			}

			Refresh2dMapObjectVisibility ();
		}

		public void ShowClockView()
		{
			clockView.isShown = true;
		}

		public void HideClockView()
		{
			clockView.isShown = false;
		}

		public void ShowBottomNavView()
		{
			bottomNavView.isShown = true;
		}

		/// <summary>
		/// Hides the bottom bar with day/luggage/etc. buttons.
		/// </summary>
		public void HideBottomNavView()
		{
			bottomNavView.isShown = false;
		}

		public void OpenStory(string fromKnot, StoryType storyType)
		{
			// This method merely abstracts out StoryType --> PlayerState logic:
			if (storyType == StoryType.Explore) {
				player.state = Player.PlayerState.ExploreCityStory;
			} else if (storyType == StoryType.Overnight ||
			           storyType == StoryType.SleepingRough) {
				player.state = Player.PlayerState.OvernightCityStory;
			} else if (storyType == StoryType.Bank) {
				player.state = Player.PlayerState.BankStory;
			} else if (storyType == StoryType.EnRouteNewspaper) {
				player.state = Player.PlayerState.JourneyReadNewspaper;
			}

			player.SetInkVariablesForStoryType (storyType);
			OpenStoryAtStitch (fromKnot, storyType);
		}

		private void OpenStoryWithEpilogueNewspaperSummary()
		{
			OpenStory ("read_final_newspaper", StoryType.EnRouteNewspaper);
		}

		public void OpenAnyPendingStory ()
		{
			// Does nothing unless player.readyForStory is true. A story with chunks left in its
			// state is resumed first (null stitch, ExistingInProgress). Otherwise an active
			// journey opens its depart knot if no sections have been told yet, and its story knot
			// if some have. For example, 0 sections gives departKnot with JourneyDepart, and 2
			// gives storyKnot with JourneyEnRoute. With neither case, nothing opens.
			if (player.readyForStory == true)
			{
				string knot;
				StoryType storyType;
				var activeJourney = player.activeJourney;
				if (game.story.state.NumberOfChunks > 0)
				{
					OpenStoryAtStitch (null, StoryType.ExistingInProgress);
				}
				else if ( activeJourney != null)
				{
					if (activeJourney.journeyStorySectionsTold > 0) {
						knot = activeJourney.journey.storyKnot;
						storyType = StoryType.JourneyEnRoute;
					} else {
						knot = activeJourney.journey.departKnot;
						storyType = StoryType.JourneyDepart;
					}

					OpenStory (knot, storyType);
				}
			}
		}

		private void OpenStoryAtStitch(string storyStartStitch, StoryType storyType)
		{
			// While a conversation is visible the call is deferred and retried each frame with the
			// same arguments.
			if (converseView.isVisible == true) {
				AddPendingAction (() => {
					OpenStoryAtStitch (storyStartStitch, storyType);
				});
				return;
			}

			// A loaded story is cleared and replaced, except that a repeat newspaper request keeps
			// the one already there.
			if( storyView.hasStory == true ) 
			{
				if (storyType == StoryType.EnRouteNewspaper) {
					// can just ignore - since it'll already be there:
					return;
				}
				storyView.ClearStory ();
			}

			// With all stories disabled, the section is marked finished at once and no view is
			// shown.
			if (Constants.kDisableAllStories == true) {
				player.FinishStorySection ();
				return;
			}

			var prologueActive = game.prologueActive;
			// Skin order is prologue first, then newspaper, then default; the newspaper state is
			// the one OpenStory sets for EnRouteNewspaper.
			var newspaperActive = player.state == Player.PlayerState.JourneyReadNewspaper;
			var skin = StorySkin.Default;
			if (prologueActive == true)
				skin = StorySkin.Prologue;
			else if (newspaperActive == true)
				skin = StorySkin.White;

			HideLuggage ();

			// Only the newspaper uses the rotating entrance.
			storyView.useRotationTransitionIn = newspaperActive;

			storyView.SetupStory (storyStartStitch, skin);
			storyView.isShown = true;
			globeView.show2DLayer = false;

			// The camera moves to the player except during the prologue and epilogue, whose camera
			// is set up in BeginPrologue and StoryViewDidComplete.
			if( game.prologueActive == false && game.epilogueActive == false )
				globeControls.FocusOnPlayer ();

			RefreshInfoCardView ();
			RefreshLargeTitle ();

			// Saving is off while a story is open. StoryViewDidComplete turns it back on outside
			// the prologue and epilogue, and PrologueComplete turns it on after the prologue.
			game.safeToSave = false;
		}

		private void StoryViewDidCompleteHandler (object source, DynamicEvent.Args e)
		{
			StoryViewDidComplete ();
		}

		public void StoryViewDidComplete ()
		{
			// we can now throw the current story away - any state stuff was already
			// serialized as it was going along:
			game.story.state.ResetChunksPreservingLogic();

			if (game.prologueActive == true) {

				globeController.ShowGradientNamed (null, 5f);

				storyView.HideAndThenDoAction (() => {
					storyView.ClearStory ();
					PrologueCameraZoomSequence ();
				});
				
				// Returning here skips the safeToSave line below, so saving stays off until
				// PrologueComplete.
				return;
			}

			if (game.epilogueActive == false) {
				game.safeToSave = true;
			}

			storyView.HideAndThenDoAction (() => {

				storyView.ClearStory ();

				globeController.TransitionIn2dLayer();

				// epilogueActive works as a two-step switch. The first completion after the
				// runthrough sets it and opens the final newspaper. When that newspaper completes,
				// this branch sees the flag set and opens the overview.
				if (player.completedRunthrough) {
					if (game.epilogueActive == false) {
						// Saving stays off for the whole epilogue, and the line above skips
						// re-enabling it while epilogueActive is true.
						game.safeToSave = false;
						game.epilogueActive = true;
						globeController.ShowGradientNamed ("overview", 1f);
						game.globeCameraControls.CancelAutomaticMovement ();
						game.globeCameraControls.autoSpin = false;
						globeView.cityManager.showCities = false;
						OpenStoryWithEpilogueNewspaperSummary ();

					} else {
						ShowOverviewInGameCompleteMode ();
					}
				} else {
					globeController.DemonstrateAnyNewJourneysThen (() => {
						player.FinishStorySection ();
						globeControls.FocusOnPlayer ();
						RefreshLargeTitle ();
					});
				}
			});
		}

		private void StoryViewDidFinishStorySectionHandler (object source, DynamicEvent.Args e)
		{
			StoryViewDidFinishStorySection ();
		}

		private void StoryViewDidFinishStorySection ()
		{
			// When a prologue section finishes, music starts and the background shown instantly in
			// BeginPrologue is hidden. After a completed runthrough, the epilogue music is chosen
			// by player.won.
			if (game.prologueActive) {

				var theGame = game;
				theGame.gameAudio.musicController.StartMusic ();

				uiBackgroundView.isShown = false;

			} else if (player.completedRunthrough) {

				var won = player.won;

				var theGame = game;
				theGame.gameAudio.musicController.StartEpilogueMusic (won);

			}
		}

		public void ExporeCityWithKnot(string knot)
		{
			// The explore story opens only after any new journeys have been demonstrated.
			globeController.DemonstrateAnyNewJourneysThen (() => {
				OpenStory (knot, StoryType.Explore);
			});
		}

		public bool storyIsInProgress
		{
			get
			{
				// True whenever a story is loaded in the view, whether or not it is currently
				// shown.
				return storyView.hasStory;
			}
		}

		public bool storyVisible
		{
			get
			{
				return storyView.isVisible;
			}
		}

		#region Prologue

		private void BeginPrologue()
		{
			// SkipPrologue is consumed here, so only the first setup after the reload that set it
			// skips the prologue.
			bool skipPrologue = s_reloadFlags.HasFlags (ReloadFlags.SkipPrologue);
			if( skipPrologue == true)
				s_reloadFlags = s_reloadFlags.ClearFlags (ReloadFlags.SkipPrologue);
			
			// The prologue path sets up a gradient, a spinning camera, hidden cities and 2D layer,
			// and the prologue story over an instant background, with globe interaction and
			// multiplayer turned off. The skip path ends the prologue state at once, initialises
			// the store, and shows the normal HUD and music.
			if (Constants.kSkipPrologue == false && skipPrologue == false) {
				
				globeController.ShowGradientNamed ("prologue", 0f);


				globeCameraControls.Reset ();
				globeCameraControls.StartPrologueSpin ();
				globeView.cityManager.showCities = false;
				globeView.show2DLayer = false;

				OpenStory ("prologue", StoryType.Prologue);

				uiBackgroundView.SetIsShownInstant (true);

				globeController.globeInteractionEnabled = false;
				multiplayerManager.isShown = false;

				if (Constants.kSkipPrologueStory == true) {
					// so we can call this from within coroutines and get it to run on the main thread:
					AddTimer (() => {
						StoryViewDidComplete ();
					}, Time.ForSeconds (1L));
				}
			} else {
				game.prologueActive = false;
				game.safeToSave = true;

				InitialiseBackendStore ();

				game.globeControls.FocusOnPlayer ();

				ShowSettingsCog ();
				ShowOverviewButton ();
				ShowScreenshotButton ();
				ShowCameraControls ();
				ShowBottomNavView ();

				var theGame = game;
				theGame.gameAudio.musicController.StartMusic ();
			}
		}

		private void InitialiseBackendStore()
		{
			var store = Store.currentStore;

			// Initialise is called only if the store reports it is not yet initialised.
			if (!store.isInitialised) {
				store.Initialise ();
			}

			if (store.displayName != null) {
			}
		}

		private void PrologueCameraZoomSequence()
		{
			introView.isShown = true;
				
			var londonObject = globeView.cityManager.GetCityWithName ("London").GetGameObject ();

			// All three timers count from now and derive from the intro length L. The camera
			// descent lasts L+3 s, cities appear at L-10 s, PrologueComplete fires at L-7 s, and
			// the intro ends at L s. For example, L=20 gives cities at 10 s, completion at 13 s,
			// intro end at 20 s and descent end at 23 s.
			var introSequenceLength = introView.sequenceLength;
			var startCameraZoomTotalSequenceTime = introSequenceLength + 3f;

			var citySelectedDistanceTime = startCameraZoomTotalSequenceTime - 10f; // should end at minimal zoom
			var timeBeforeShowingCities = citySelectedDistanceTime - 3f;

			globeCameraControls.StartPrologueDescentWithDurationTargetObject (startCameraZoomTotalSequenceTime, londonObject);

			AddTimer (() => {
				PrologueShowCities ();
			}, Time.ForSeconds (timeBeforeShowingCities));

			AddTimer (() => {
				PrologueComplete ();
			}, Time.ForSeconds (citySelectedDistanceTime));

			AddTimer (() => {
				IntroSequenceComplete ();
			}, Time.ForSeconds (introSequenceLength));
		}

		void PrologueShowCities()
		{
			globeView.cityManager.showCities = true;
		}

		private void PrologueComplete()
		{
			// Turns saving, globe input and camera input back on partway through the descent,
			// before the intro view ends.
			game.prologueActive = false;
			game.safeToSave = true;
			globeController.globeInteractionEnabled = true;
			globeCameraControls.userInteractionEnabled = true;
		}

		private void IntroSequenceComplete()
		{
			// Ends the intro: shows the 2D layer, selects the player's city, and restores the HUD
			// and multiplayer views that BeginPrologue hid.
			introView.isShown = false;
			globeView.show2DLayer = true;

			globeController.SelectCity (player.currentCity);

			ShowSettingsCog ();
			ShowOverviewButton ();
			ShowScreenshotButton ();
			ShowCameraControls ();
			ShowBottomNavView ();

			multiplayerManager.isShown = true;
		}

		#endregion

		#region Market

		public void ShowMarket()
		{
			marketAndLuggageView.ShowMarketAndLuggageViews ();
			RefreshLargeTitle ();

			// MarketEnter is paired with the MarketExit call in HideMarket.
			player.MarketEnter ();
			HideOverviewButton ();
		}

		public void HideMarket()
		{
			// The guard stops a second close from calling MarketExit again. After the exit, the
			// player is polled in the FromMarket context, and the camera refocus is passed to
			// IfDemonstrateAnyNewJourneysThen.
			if( marketAndLuggageView.isShown == true )
			{
				marketAndLuggageView.Hide ();

				// and in case player is going to depart - update their stats with current luggage choice:
				player.MarketExit ();

				player.PollFoggWithContext (Player.FogginatorContext.FromMarket);

				globeController.IfDemonstrateAnyNewJourneysThen( () => {
					globeControls.FocusOnPlayer ();
				});

				RefreshLargeTitle ();
				ShowOverviewButton ();
			}
		}

		public void ShowLuggage()
		{
			marketAndLuggageView.ShowLuggageView ();
		}

		public void HideLuggage()
		{
			// Luggage closes by raising MarketRequestedClose, which the listener from
			// SetUpGameEvents routes to HideMarket, so luggage-only and market closes share the
			// same exit steps. Nothing is raised if the view is already hidden.
			if ( marketAndLuggageView.isShown == false ) {
				return;
			}

			DynamicEvent.Raise ("MarketRequestedClose");
		}

		#endregion

		#region Departure

		public void ShowDepartureViewControllerForJourney(IJourneyInfo journey)
		{
			// seems cleaner to do things this way:
			HideInfoCardViewController ();

			// While departureView is shown, RefreshInfoCardView keeps the card hidden;
			// HideDepartureViewController refreshes the card again afterwards.
			departureView.journey = journey;
			departureView.isShown = true;
		}

		public void HideDepartureViewController()
		{
			departureView.isShown = false;
			RefreshInfoCardView ();
		}

		#endregion

		#region Info card

		public void RefreshInfoCardView()
		{
			// Cards show only when all of these hold: a city or ghost is selected, the camera is
			// not targeting a city, no story is loaded or a ghost is selected, and neither
			// departure nor overview is open. In every other case, or when no cards result, the
			// card view is hidden. A selected city is used before a ghost.
			var city = globeController.selectedCity;
			var ghost = globeController.selectedGhost;
			var nonCityTargetObject = globeCameraControls.targetCity == null;

			// this all feels quite complicated; might be simpler ways - but...:
			if (city != null || ghost != null) {
				if (nonCityTargetObject == true) {
					if (storyIsInProgress == false || ghost != null) {
						if( departureView.isShown == false && overviewView.isShown == false) {
							IList<InfoCard> cards = null;
							string infoCardText = null;
							var centreInfoCardIndex = -1;

							if (city != null) {
								var cityInfo = city.cityInfo;

								cards = InfoCardsForCity (cityInfo);
								infoCardText = cityInfo.displayName.ToUpper ();
							} else if (ghost != null) {
								cards = InfoCardsForGhost (ghost);

								// Titles for ghosts work as follows. Two or more cards show a
								// count, so 3 ghosts give '3 PLAYERS'. A single card shows 'A
								// PREVIOUS TRIP' for the local player's own ghost, 'ANOTHER
								// PLAYER' when the ghost has no name, and the upper-cased name
								// otherwise.
								if (cards.Count >= 2) {
									infoCardText = cards.Count.ToString () + " PLAYERS";
								} else if (ghost.isLocalPlayer) {
									infoCardText = "A PREVIOUS TRIP";
								} else if (string.IsNullOrEmpty (ghost.playerName)) {
									infoCardText = "ANOTHER PLAYER";
								} else {
									infoCardText = ghost.playerName;
									infoCardText = infoCardText?.ToUpper();
								}

								// iterate to find "current" ghost:
								for (int i = 0; i < cards.Count; ++i) {
									var card = cards [i];
									var cardGhost = (GhostInfoCard)card;

									if (cardGhost.ghost.internalUniqueId == ghost.internalUniqueId) {
										centreInfoCardIndex = i;
									}
								}
							}

							if (cards.IsNullOrEmpty () == false) {
								ShowInfoCardViewControllerWithTitleCards (infoCardText, cards);

								// -1 means no card matched, and the view's centre index is then
								// left as it was.
								if (centreInfoCardIndex >= 0) {
									infoCardView.centreInfoCardIndex = centreInfoCardIndex;
								}

								return;
							}
						}
					}
				}
			}

			HideInfoCardViewController ();
		}

		private IList<InfoCard> InfoCardsForCity(ICityInfo city)
		{

			// remember the clues a town might have for us:
			var clues = player.CluesForCity (city);
			// Returns null when the city has neither clues nor an available journey. Clue cards
			// keep the order from CluesForCity. The departure card goes in the middle when there
			// are at least two clues, and first otherwise. For example, 5 clues put it at index 2,
			// and 1 clue puts it at index 0.
			var hasClues = clues != null ? clues.Count > 0 : false;

			// check to see if town has available journey (...or displays it e.g. if you're
			// currently in one):
			var availableCities = player.availableDestinationCities;
			var hasJourney = availableCities.Contains (city);

			if( hasJourney || hasClues ) {

				// nb: it seems that having at least two cards is good - makes it clear that they're swipeable and
				// somehow invokes the left/right arrows - so if we have a card for departure on journey and also
				// clues - put the departure card bang in the middle:

				var cards = new List<InfoCard> ();

				if (hasClues) {
					foreach (var clue in clues) {
						var card = InfoCard.CreateInfoCardWithClue (clue);
						cards.Add (card);
					}
				}

				if (hasJourney) {
					var journey = player.CurrentAvailableJourneyFor (city);

					var card = InfoCard.CreateInfoCardForDepartureOnJourney (journey);

					if (cards.Count >= 2) {
						cards.Insert (cards.Count / 2, card);
					} else {
						cards.Insert (0, card);
					}
				}

				return cards;
			} else {
				return null;
			}
		}

		private IList<InfoCard> InfoCardsForGhost(Ghost ghost)
		{
			// Shows the selected ghost's whole group, sorted by valueForSorting in ascending
			// order; LINQ OrderBy is stable, so ties keep the group's order.
			var group = multiplayerManager.GetGhostGroupForGhost (ghost);
			var ghostList = group.ghosts.ToList ();
			ghostList = ghostList.OrderBy (currGhost => currGhost.valueForSorting).ToList ();

			var cards = ghostList.Select (InfoCard.CreateInfoCardForGhost).ToList();

			return cards;
		}

		/// <summary>
		/// Supply the title and account cards to display.
		/// </summary>
		private void ShowInfoCardViewControllerWithTitleCards (string title, IList<InfoCard> cards)
		{
			infoCardView.title = title;
			infoCardView.infoCards = cards;
			infoCardView.Show();

			// If the view builds no subviews from the cards, it is hidden again straight after
			// Show.
			if (infoCardView.numInfoCardSubviews == 0) {
				HideInfoCardViewController ();
			}
		}

		private void HideInfoCardViewController()
		{
			infoCardView.Hide ();
		}

		#endregion

		#region Cloud

		public void RefreshCloudView()
		{
			// The cloud shows when the camera targets a city, or targets a player dot while the
			// player has an active journey. For example, targeting the dot while the player sits
			// in a city gives no cloud. The title and globe layers are refreshed afterwards
			// because both read cloudView.isShown.
			var targetObject = game.globeCameraControls.targetObject;
			var targetCity = targetObject.GetComponentWhichImplements<ICity> ();
			var targetPlayer = targetObject.GetComponentWhichImplements<PlayerDot> ();
			var cloudShouldBeVisible = (player.activeJourney != null && targetPlayer != null) || targetCity != null;
			if (cloudShouldBeVisible) {
				ShowCloudView ();
			} else {
				HideCloudView ();
			}

			RefreshLargeTitle ();
			Refresh2dMapObjectVisibility ();
			RefreshMultiplayerLayerVisibility ();
		}

		private void ShowCloudView()
		{
			cloudView.isShown = true;
		}

		private void HideCloudView()
		{
			cloudView.isShown = false;
		}

		#endregion

		#region Conversation

		public void ShowConverse()
		{
			// Does nothing if a conversation is already shown. It picks a random character from
			// converseCharacterData, or conversationData.fogg when that is empty. The player must
			// have an active journey, because its journey is passed to the view.
			if (converseView.isShown == false) {
				var characters = player.converseCharacterData;
				ICastMember characterUsed = null;
				if (characters.Count > 0) {
					var randomKey = characters.Keys.GetRandomItem ();
					characterUsed = characters [randomKey];
				} else {
					characterUsed = conversationData.fogg;
				}

				player.ConversationEnterWithFogg (characterUsed.isFogg);
				converseView.StartConversationWithCharacterOnJourney (characterUsed, player.activeJourney.journey);

				RefreshLargeTitle ();
			}
		}

		public void HideConverse()
		{
			converseView.isShown = false;
			player.ConversationExit ();

			// After closing, any new journeys are demonstrated before the camera refocuses on the
			// player and the title is refreshed.
			globeController.DemonstrateAnyNewJourneysThen (() => {
				globeControls.FocusOnPlayer ();
				RefreshLargeTitle ();
			});
		}

		public void AttendToFogg ()
		{
			// hmm - we might have this anyway - but this ensures that panel is *always* hidden:
			bottomNavView.foggPanelView.ClearFoggBubbles();

			player.AttendToFogg ();
		}

		#endregion

		#region Camera controls

		public void ShowCameraControls()
		{
			// Controls appear only once the game's combined progress flag is set; until then Show
			// calls are ignored, while Hide always applies.
			if (game.hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes == true) {
				cameraControlsView.Show ();
			}
		}

		public void HideCameraControls()
		{
			cameraControlsView.Hide ();
		}

		#endregion

		#region Overview

		public void ShowOverviewInShareMode()
		{
			// don't do these the second time this is called:
			bool alreadyInitialised = overviewView.isShown;

			overviewView.OpenInShareMode ();

			if( alreadyInitialised == false )
			{
				HideCameraControls ();

				HideOverviewButton ();
				HideBottomNavView ();
				HideClockView ();
				HideLuggage ();
				globeController.SelectCity ((ICityInfo) null);
				globeController.selectedGhostGroup = null;
				RefreshMultiplayerLayerVisibility ();
			}

			RefreshInfoCardView ();
		}

		public void ShowOverviewInGameCompleteMode()
		{
			// don't do these the second time this is called:
			bool alreadyInitialised = overviewView.isShown;

			// Same first-call-only teardown as share mode, but the overview opens in game-complete
			// mode, which StoryViewDidComplete reaches at the end of the epilogue.
			overviewView.OpenInGameCompleteMode ();

			if( alreadyInitialised == false )
			{	
				HideOverviewButton ();
				HideCameraControls ();

				HideOverviewButton ();
				HideBottomNavView();
				HideClockView ();
				HideLuggage ();
				globeController.SelectCity ((ICityInfo) null);
				globeController.selectedGhostGroup = null;
				RefreshMultiplayerLayerVisibility ();
			}

			RefreshInfoCardView ();
		}

		public void HideOverview()
		{
			// Restores the HUD that the overview modes hid. In the epilogue, closing the overview
			// stops the epilogue music, adds the saved player ghost to multiplayer data and calls
			// game.Restart with SkipPrologue and IncrementRandomSeed. Otherwise the camera returns
			// to the player.
			overviewView.Hide ();
			ShowBottomNavView ();
			ShowOverviewButton ();
			ShowCameraControls ();
			ShowScreenshotButton ();
			ShowClockView ();
			clockView.isShown = true;

			if (game.epilogueActive == true) {
				var theGame = game;
				theGame.gameAudio.musicController.StopEpilogueMusic ();

				var ghost = game.SavePlayerGhost ();
				multiplayerData.AddGhost (ghost);

				game.Restart(ReloadFlags.SkipPrologue | ReloadFlags.IncrementRandomSeed);
			} else {
				globeControls.FocusOnPlayer ();
			}

			RefreshMultiplayerLayerVisibility ();
			RefreshInfoCardView ();
		}

		public bool OverviewIsVisible()
		{
			return overviewView.isVisible;
		}

		#endregion

		#region Settings

		public void ShowSettingsView()
		{
			settingsView.isShown = true;
			RefreshLargeTitle ();
		}

		public void HideSettingsView()
		{
			settingsView.isShown = false;
			RefreshLargeTitle ();
		}

		#endregion

		#region Credits

		public bool creditsVisible
		{
			get
			{
				return creditsView.isVisible;
			}
		}

		#endregion

		#region Title

		public void RefreshLargeTitle()
		{
			// The screen counts as clear when no story, market or luggage, or conversation is
			// shown, and the camera is not heading to a city it has not physically zoomed onto
			// yet. On a clear screen the first match wins: route demonstration text at scale 0.4,
			// then the target city's name at 1, then the journey's transport title at 0.5 while
			// the cloud is shown. Anything else hides the title.
			var cameraTargetCity = globeCameraControls.targetCity;
			var someRoutesAreDemonstrating = globeControls.routeDemonstrationIsActive;

			var screenIsClear = true;
			if (storyView.isShown == true
			    || marketAndLuggageView.isShown == true
			    || converseView.isShown == true
			    || (globeCameraControls.targetCity != null && !globeCameraControls.physicallyZoomed))
			    screenIsClear = false;

			if (screenIsClear == true)
			{
				if (someRoutesAreDemonstrating) {
					ShowLargeTitleWithTextScale ("New routes discovered!", 0.4f);
					return;
				}
				if (cameraTargetCity != null) {
					ShowLargeTitleForCity (cameraTargetCity);
					return;
				}
				if (cloudView.isShown == true && player.activeJourney != null) {
					string activeJourneyTransportTitle = player.activeJourney.transportTitle.ToUpper ();
					ShowLargeTitleWithTextScale (activeJourneyTransportTitle, 0.5f);
					return;
				}
			} 

			TransitionLargeTitleOut ();
		}

		private void ShowLargeTitleForCity (ICity city)
		{
			var name = city.cityInfo.displayName.ToUpper ();
			if (!string.IsNullOrEmpty (name)) {
				ShowLargeTitleWithTextScale (name, 1f);
			} else {
				TransitionLargeTitleOut ();
			}
		}

		private void ShowLargeTitleWithTextScale (string displayText, float scale)
		{
			if (!string.IsNullOrEmpty (displayText)) {
				// The view is hidden and reshown only when it is hidden or its text or scale
				// differ, so repeated calls with the same values leave the shown title untouched.
				if (!largeTitleView.isShown || displayText != largeTitleView.titleText || scale != largeTitleView.scale) {
					largeTitleView.Hide ();
					largeTitleView.scale = scale;
					largeTitleView.titleText = displayText;
					largeTitleView.Show ();
				}
			} else {
				TransitionLargeTitleOut ();
			}
		}

		private void TransitionLargeTitleOut ()
		{
			largeTitleView.Hide ();

			// Text and scale go back to their defaults once the title is hidden.
			largeTitleView.scale = 1f;
			largeTitleView.titleText = null;
		}

		#endregion

		#region Analytics

		private void RefreshAnalyticsScreenName ()
		{
			// Picks one screen name by priority, from credits down to the bare globe. It is called
			// every frame from Update_Views but reports only when the name changes and an
			// analytics instance exists. The cached name updates even with no instance, so that
			// change is not reported later.
			string screenName;

			if (creditsView.isShown == true) {
				screenName = "Credits";
			} else if (settingsView.isShown == true) {
				screenName = "Game menu";
			} else if (overviewView.isShown == true) {
				if (game.epilogueActive == true) {
					screenName = "Epilogue";
				} else {
					screenName = "Share screen";
				}
			} else if (converseView.isShown == true) {
				screenName = "Converse";
			} else if (departureView.isShown == true) {
				screenName = "Departure dialog";
			} else if (marketAndLuggageView.isShown == true) {
				if (marketAndLuggageView.mode == MarketAndLuggageViewMode.MarketAndLuggage) {
					screenName = "Market";
				} else {
					screenName = "Luggage";
				}
			} else if (storyView.isShown == true) {
				if (game.prologueActive == true) {
					screenName = "Prologue";
				} else if (player.activeJourney != null) {
					screenName = "Journey story";
				} else {
					screenName = "City story";
				}
			} else if (cloudView.isShown == true) {
				if (player.currentCity != null) {
					screenName = "City menu";
				} else {
					screenName = "Travel menu";
				}
			} else {
				screenName = "Globe";
			}

			if ( _currAnalyticsScreenName == null || screenName != _currAnalyticsScreenName ) {
				_currAnalyticsScreenName = screenName;

				if (Strobotnik.GUA.Analytics.Instance != null) {
					Strobotnik.GUA.Analytics.changeScreen(screenName);
				}
			}
		}

		#endregion

		#region Views

		/// <summary>
		/// Static accessors into the shared view and game instances, read on every use.
		/// </summary>
		private static GameData.IClock clock
		{
			get
			{
				return GameData.Static.clock;
			}
		}

		private static GameViews.BottomNav.IBottomNavView bottomNavView
		{
			get
			{
				return GameViews.Static.bottomNavView;
			}
		}

		private static IShowHideView clockView
		{
			get
			{
				return GameViews.Static.clockView;
			}
		}

		private static ICloudView cloudView
		{
			get
			{
				return GameViews.Static.cloudView;
			}
		}

		private static IConversationView converseView
		{
			get
			{
				return GameViews.Static.converseView;
			}
		}

		private static IGlobeView globeView
		{
			get
			{
				return GameViews.Static.globeView;
			}
		}

		private static IMultiplayerManager multiplayerManager
		{
			get
			{
				return GameViews.Static.globeView.multiplayerManager;
			}
		}

		private static IMarketAndLuggageView marketAndLuggageView
		{
			get
			{
				return GameViews.Static.marketAndLuggageView;
			}
		}

		private static IInfoCardsView infoCardView
		{
			get
			{
				return GameViews.Static.infoCardView;
			}
		}

		private static IIntroView introView
		{
			get
			{
				return GameViews.Static.introView;
			}
		}

		private static IDepartureView departureView
		{
			get
			{
				return GameViews.Static.departureView;
			}
		}

		private static ILargeTitleView largeTitleView
		{
			get
			{
				return GameViews.Static.largeTitleView;
			}
		}

		private static IOverviewView overviewView
		{
			get
			{
				return GameViews.Static.overviewView;
			}
		}

		private static ISettingsView settingsView
		{
			get
			{
				return GameViews.Static.settingsView;
			}
		}

		private static ICreditsView creditsView
		{
			get
			{
				return GameViews.Static.creditsView;
			}
		}

		private static IStoryView storyView
		{
			get
			{
				return GameViews.Static.storyView;
			}
		}

		private static IUIBackgroundView uiBackgroundView
		{
			get
			{
				return GameViews.Static.uiBackgroundView;
			}
		}

		private static ICameraControlsView cameraControlsView
		{
			get
			{
				return GameViews.Static.cameraControlsView;
			}
		}

		private static IScreenshotView screenshotView
		{
			get
			{
				return GameViews.Static.screenshotView;
			}
		}

		private static GlobeController globeController
		{
			get
			{
				return Static.game.globeController;
			}
		}

		private static GlobeControls globeControls
		{
			get
			{
				return Static.game.globeControls;
			}
		}

		private static GlobeCameraControls globeCameraControls
		{
			get
			{
				return Static.game.globeCameraControls;
			}
		}

		private static GameData.Multiplayer.IMultiplayerData multiplayerData
		{
			get
			{
				return GameData.Static.multiplayerData;
			}
		}

		private static GameResources.Conversation.IConversationData conversationData
		{
			get
			{
				return GameResources.Static.conversationData;
			}
		}

		private void Awake_Views()
		{
			// The returned handlers are kept so that OnDestroy_Views can remove exactly these
			// listeners.
			_storyViewDidCompleteHandler = DynamicEvent.AddListener ("StoryViewDidComplete", StoryViewDidCompleteHandler);
			_storyViewDidFinishStorySectionHandler = DynamicEvent.AddListener ("StoryViewDidFinishStorySection", StoryViewDidFinishStorySectionHandler);
		}

		private void OnDestroy_Views()
		{
			DynamicEvent.RemoveListener ("StoryViewDidComplete", _storyViewDidCompleteHandler);
			DynamicEvent.RemoveListener ("StoryViewDidFinishStorySection", _storyViewDidFinishStorySectionHandler);
		}

		private void Update_Views()
		{
			// Each frame, the cloud animation slows while the clock is paused. The 2D and
			// multiplayer layers and the analytics screen name are then recomputed, so they follow
			// view changes even without a matching event.
			if (cloudView != null && cloudView.isVisible)
			{
				var paused = clock.isPaused;
				cloudView.slowDownAnimation = paused;
			}

			Refresh2dMapObjectVisibility ();
			RefreshAnalyticsScreenName ();
		}

		private EventHandler<DynamicEvent.Args> _storyViewDidCompleteHandler;
		private EventHandler<DynamicEvent.Args> _storyViewDidFinishStorySectionHandler;
		private string _currAnalyticsScreenName;
		#endregion

		/// <summary>
		/// Static so it survives SceneManager.LoadScene; ReloadGame writes it, and SetupGame and
		/// BeginPrologue clear each flag as they act on it.
		/// </summary>
		private static ReloadFlags s_reloadFlags = 0;
	}
}
