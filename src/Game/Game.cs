/*
 * Acts as the scene's central game object. Awake caches sibling components, Start adds event
 * listeners, and Update applies focus, onboarding and pending-save state each frame. Save events
 * only set a needs-save flag; Update then runs Save, which writes numbered UserData entries and
 * prunes old ones. Load reads the highest-numbered entry through OnSaveOrLoad; on an unexpected
 * failure it deletes that entry and retries with the next older one. Multiplayer work goes through
 * the shared multiplayerData, and a ParseSaveUploadTrigger component is added lazily once setup is
 * complete and a login exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UserData = Utils.UserData;
using U3D.Threading.Tasks;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Price = System.Decimal;
using Parse;

using Hours = System.Int64;
using Minutes = System.Int64;
using Miles = System.Decimal;
using GameData;
using GameViews.Globe;
using Game.Multiplayer;
using Game.Multiplayer.Parse;

namespace Game {
	using GameData.Journeys;
	using GameData.Multiplayer;
	using GameData.Multiplayer.Parse;
	using Teltedor;
	using U3D.Threading.Tasks;
	using global::Game.Player;
	using global::Game.Audio;
	using Task = System.Threading.Tasks.Task;

	/// <summary>
	/// Implementing ICustomSave lets Utils.Save call OnSaveOrLoad both when writing a save and when
	/// filling this instance from one.
	/// </summary>
	public class Game : MonoBehaviour, IGame, Utils.Save.ICustomSave {
		public Transform playerPrefab;

		public bool		isGameSetupComplete		{ get; private set; }

		private bool		_hasBegunGame			= false;

		private Story							_story;
		private global::Game.Player.Player		_player;
		private GlobeController					_globeController;
		private GlobeCameraControls				_globeCameraControls;
		private GlobeControls					_globeControls;
		private GameAudio						_gameAudio;
		private GameController					_gameController;
		private StoreWrapper					_storeWrapper;

		public Story			story					{ get { return _story; } }
		public IPlayer			player					{ get { return _player; } }
		public IVersionNumber	appVersion				{ get { return GameData.Static.appVersionNumber; } }

		/// <summary>
		/// Pairs each listener from SetSaveEvents with its event name, so that ClearEvents can
		/// remove every one of them on destroy.
		/// </summary>
		private HashSet< Utils.Pair<string, EventHandler<DynamicEvent.Args>> > 	_eventHandlers			= new HashSet<Utils.Pair<string, EventHandler<DynamicEvent.Args>>>();
		
		private EventHandler<DynamicEvent.Args>								_gameSetupCompleteHandler;
		private EventHandler<DynamicEvent.Args>								_playerArrivedAtCityHandler;
		
		/// <summary>
		/// A value of -1 means the index is not known yet. latestSaveIndex fills it by scanning
		/// stored entries, and it stays -1 while no save exists.
		/// </summary>
		private int				_lasestSaveIndex		= -1;

		private bool _applicationHasFocus = true;
		public bool applicationHasFocus { 
			get { return _applicationHasFocus; } 
			private set {
				var hasJourney = player != null
					&& player.activeJourney != null;
				// Focus counts as present before the game has begun and while a journey is active.
				// Losing focus mid-journey therefore leaves the clock running, and only an idle,
				// started game is paused. The clock is touched only when this derived value
				// changes.
				bool isCurrentlyFocussed = value || !hasBegunGame || hasJourney;
				if (_applicationHasFocus != isCurrentlyFocussed) {
					_applicationHasFocus = isCurrentlyFocussed;
					if (isCurrentlyFocussed) {
						clock.CancelTimeCommandForLayer (GameData.ClockLayer.ApplicationFocusPause);
					} else {
						clock.PauseTime (GameData.ClockLayer.ApplicationFocusPause);
					}
				}
			} 
		}
		/// <summary>
		/// OnApplicationFocus writes this value and Update copies it into applicationHasFocus, so
		/// the clock pause is applied only from Update.
		/// </summary>
		private bool _backendApplicationHasFocus = true;

		public GameController			gameController					{ get { return _gameController; } }
		public StoreWrapper				store							{ get { return _storeWrapper; } }
		public GlobeController			globeController					{ get { return _globeController; } }
		public GlobeCameraControls		globeCameraControls				{ get { return _globeCameraControls; } }
		public GlobeControls			globeControls					{ get { return _globeControls; } }
		public GameAudio				gameAudio						{ get { return _gameAudio; } }


		/// <summary>
		/// The &amp;&amp; short-circuits, so multiplayerData is not read at all when multiplayer is
		/// off.
		/// </summary>
		public bool						isMultiplayerLoggedIn			{ get { return Constants.kEnableMultiplayer && multiplayerData.isLoggedIn; } }
		private bool					_multiplayerUploadsDisabled		= false;
		public bool						areMultiplayerUploadsDisabled	{ get { return _multiplayerUploadsDisabled; } }
		/// <summary>
		/// The flag is saved and loaded in OnSaveOrLoad. CreateParseSaveUploadTrigger applies it to
		/// any trigger made later, so disabled uploads persist across reloads.
		/// </summary>
		public void DisableMultiplayerUploads() {
			_multiplayerUploadsDisabled = true;
			if (_parseSaveUploadTrigger != null)
				_parseSaveUploadTrigger.DisableUploads();
		}
		public ParseObject				currentPlaythrough				{ get { return multiplayerData != null ? multiplayerData.currentPlaythrough : null; } }
		public string					currentPlaythroughId			{ get { return multiplayerData != null ? multiplayerData.currentPlaythroughId : null; } }
		
		public bool						prologueActive					{ get; set; }

		public bool						hasBegunGame {
			get {
				if (!_hasBegunGame) {
					// This latches: nothing in this class sets _hasBegunGame back to false, Reset
					// included. The last clause treats the game as begun once the clock leaves
					// hour 36, the player is outside London, or the explore story content has been
					// seen. For example, hour 36 in London with that content unseen stays false.
					_hasBegunGame = player != null
					                && clock != null
					                && clock.currentTime != null
					                && !prologueActive
					                && (clock.currentTime.hours != 36 || player.currentCity == null || !player.currentCity.isLondon || player.storyContentSeenForExplore);
				}
				return _hasBegunGame;
			}
		}
		public bool						hasBegunGameAndVisitedMarketAndZoomedOut{ get; set; }
		public bool						hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes{ get; set; }
		public bool						epilogueActive					{ get; set; }

		/// <summary>
		/// Goes through globeView directly, so it needs GameViews.Static.globeView to exist. Reset
		/// depends on this.
		/// </summary>
		public ICustomJourneyManagerMutable		customJourneys				{
			get { return globeView.journeyManager.customJourneyManagerMutable; }
			set { globeView.journeyManager.customJourneyManagerMutable = value; }
		}

		public int						numberOfCompletions				{ get; set; }
		public int						numberOfWins					{ get; set; }
		public string					playerName						{ get { return _player.playerName; } }
		public bool						safeToSave						{ get; set; }
		/// <summary>
		/// The order matters. Shared data, story and journeys are reset first, the player is
		/// recreated next, and GameDidReset is raised last so listeners see the new player. In
		/// non-debug builds the story's DEBUG variable is forced false after ResetAll.
		/// </summary>
		public void Reset() {
			gameData.Reset();

			prologueActive = false;
			epilogueActive = false;
			hasBegunGameAndVisitedMarketAndZoomedOut = false;
			story.ResetAll ();
			if (!Debug.isDebugBuild) {
				story.state.SetVariable ("DEBUG", false);
			}
			customJourneys.Reset ();

			if (Constants.kEnableMultiplayer && isMultiplayerLoggedIn) {
				// Reading parseSaveUploadTrigger may create the trigger here. It is told of the
				// new playthrough before multiplayerData resets and starts its own.
				if (parseSaveUploadTrigger != null)
					parseSaveUploadTrigger.StartNewPlaythrough();
				
				multiplayerData.Reset ();
				multiplayerData.StartNewPlaythrough ();
				multiplayerData.Refresh ();
			}
			
			RecreatePlayer ();

			DynamicEvent.Raise ("GameDidReset");
		}

		public void SetupNewTrip() {
			Reset ();
			
			// After the reset, save events are ignored: SaveEventFired requires the prologue to be
			// inactive and safeToSave true.
			prologueActive = true;
			safeToSave = false;
			player.SetupInLondon ();
		}
	
		/////////////////////////////////////////
		#region Monobehaviour Interface Implementation
		
		private static Game _instance;
		public static IGame instance {
			get { return _instance; }
		}

		private void Awake() {
			_instance = this;

			// These lifetime counters live outside the save files and default to 0. They survive
			// DeleteSave and Reset.
			numberOfCompletions = UserData.ReadInt(numberOfCompletionsUserDataLocation, 0);
			numberOfWins = UserData.ReadInt(numberOfWinsUserDataLocation, 0);
			_story = GetComponent<Story>();
			_globeController = GetComponent<GlobeController>();
			var globeCamera = gameObject.FindChildWithName("GlobeCamera");
			_globeCameraControls = globeCamera.GetComponent<GlobeCameraControls>();
			_globeControls = GetComponent<GlobeControls>();
			_gameAudio = gameObject.FindChildWithName("Audio").GetComponent<GameAudio>();
			_gameController = GetComponent<GameController>();
			_storeWrapper = GetComponent <StoreWrapper>();

			// The two save events are registered here in Awake. Start adds the remaining listeners
			// later.
			SetSaveEvents(new List<string>() { "PlayerChangedState", "PlayerInventoryModified" });
		}
		
		private void Start() {
			SetUpGameEvents();

			if (Constants.kEnableMultiplayer && !Utils.Test.isRunningTests) { // the intiated login causes problems to tests beyond the 1st one
				multiplayerData.InitiateLogin();
			}
		}

		private void OnDestroy() {
			// Removes every listener this object added, so DynamicEvent holds no handlers for a
			// destroyed Game.
			ClearEvents();
			_instance = null;
		}

		private bool _needsSave;
		private bool _tryMultiplayerRefresh;
		private void Update() {
			// GameSetupComplete sets this flag, and the refresh then waits here until a login
			// exists. It runs once.
			if (isMultiplayerLoggedIn && _tryMultiplayerRefresh) {
				multiplayerData.Refresh();
				_tryMultiplayerRefresh = false;
			}

			if (_needsSave) {
				// The flag is cleared before Save, so a save event raised during Save stays
				// pending for the next frame instead of being lost.
				_needsSave = false;
				Save ();
			}

			// Pause the game if we lose application focus
			// Note that OnApplicationFocus events are not processed on the main thread
			if (applicationHasFocus != _backendApplicationHasFocus) {
				applicationHasFocus = _backendApplicationHasFocus;
			}

			// Create ParseSaveUploadTrigger when the conditions are right
			if (isGameSetupComplete && isMultiplayerLoggedIn && _parseSaveUploadTrigger == null) {
				// Checked every frame, so a login that completes after setup still gets its
				// trigger.
				CreateParseSaveUploadTrigger();
			}

			// Boost speed of user interactions after progressing partially through onboarding
			if (!hasBegunGameAndVisitedMarketAndZoomedOut && CheckIfHasBegunGameAndVisitedMarketAndZoomedOut()) {
				hasBegunGameAndVisitedMarketAndZoomedOut = true;
			}
			if (!hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes // It hasn't happened already
				&& hasBegunGameAndVisitedMarketAndZoomedOut // It can only happen after the preceding check
				&& !globeController.journeyRevealController.routeDemonstrationIsActive) { // Just in case the user ignores the UI for some reason
				hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes = true;
				// The delayed callback sets resetSpeedOnFullyShown before ShowCameraControls. The
				// 0.25 speed is already in place when the view starts to show.
				GameViews.Static.cameraControlsView.speed = 0.25f;
				CoroutineHelper.Delay(() => {
					GameViews.Static.cameraControlsView.resetSpeedOnFullyShown = true;
					gameController.ShowCameraControls ();
				}, 1.5f);
			}
		}
		
		private void OnApplicationFocus(bool hasFocus) {
			_backendApplicationHasFocus = hasFocus;
		}

		/// <summary>
		/// Past hour 44 this returns true regardless. Otherwise the game must have begun, and the
		/// player must be outside London or have made the first market visit with the camera out of
		/// Zoomed mode. For example, hour 40 in London while zoomed gives false.
		/// </summary>
		private bool CheckIfHasBegunGameAndVisitedMarketAndZoomedOut() {
			if (clock.currentTime.hours > 44) {
				return true;
			}
			if (hasBegunGame) {
				if (player.currentCity == null || !player.currentCity.isLondon) { // Then we've moved off London
					return true;
				} else if (globeCameraControls.mode != GlobeCameraControls.Mode.Zoomed && player.firstMarketVisit) { // We've started at London and visited the market
					return true;
				}
			}
			return false;
		}
		
		private ParseSaveUploadTrigger _parseSaveUploadTrigger = null;
		private void CreateParseSaveUploadTrigger() {
			if (_parseSaveUploadTrigger == null
				&& Constants.kEnableMultiplayer
				&& GameData.Multiplayer.Constants.kEnableSaveToParse
				&& multiplayerData.isLoggedIn) {
				// The component is added to this game object. The next steps replay state it would
				// have missed: disabled uploads and an already finished setup.
				_parseSaveUploadTrigger = gameObject.AddComponent<ParseSaveUploadTrigger>();
				if (_multiplayerUploadsDisabled)
					_parseSaveUploadTrigger.DisableUploads();
				if (isGameSetupComplete)
					_parseSaveUploadTrigger.GameSetupComplete();
			}
		}
		/// <summary>
		/// Creates the trigger on first access. It can still return null when multiplayer, Parse
		/// saving or login is off, so callers check for null.
		/// </summary>
		private ParseSaveUploadTrigger parseSaveUploadTrigger {
			get {
				if (_parseSaveUploadTrigger == null)
					CreateParseSaveUploadTrigger();
				return _parseSaveUploadTrigger;
			}
		}

		/// <summary>
		/// Destroys any previous player object and instantiates playerPrefab as a child of this
		/// object. It also makes the player the story's variable observer, so story variable
		/// changes reach the new player. PlayerCreated is raised only after that wiring.
		/// </summary>
		private void RecreatePlayer() {
			if (_player != null)
				Destroy(_player.gameObject);
			_player = Instantiate(playerPrefab).GetComponent<global::Game.Player.Player>();
			_story.state.storyVariableObserver = _player;
			_player.transform.parent = transform;
			DynamicEvent.Raise("PlayerCreated");
		}
		
		#endregion
		/////////////////////////////////////////
		/////////////////////////////////////////
		#region Event Handling
		
		private void SetUpGameEvents() {
			// The handlers are kept in fields so that ClearEvents can remove exactly these
			// delegates.
			_gameSetupCompleteHandler = DynamicEvent.AddListener("GameSetupComplete", (object source, DynamicEvent.Args data) => {
				GameSetupComplete();
			});
			
			_playerArrivedAtCityHandler = DynamicEvent.AddListener("PlayerArrivedAtCity", (object source, DynamicEvent.Args data) => {
				PlayerArrivedInCity();
			});
		}
	
		private void ClearEvents() {
			if (_gameSetupCompleteHandler != null) {
				DynamicEvent.RemoveListener("GameSetupComplete", _gameSetupCompleteHandler);
				_gameSetupCompleteHandler = null;
			}
			if (_playerArrivedAtCityHandler != null) {
				DynamicEvent.RemoveListener("PlayerArrivedAtCity", _playerArrivedAtCityHandler);
				_playerArrivedAtCityHandler = null;
			}
			// Entries stay in the set after removal; it is only read here.
			foreach (var pair in _eventHandlers) {
				DynamicEvent.RemoveListener(pair.first, pair.second);
			}
		}

		private void GameSetupComplete() {
			// Setting this lets Update create the upload trigger. In practice the flag is set only
			// in this method and refreshed later from Update.
			isGameSetupComplete = true;
			
			if (isMultiplayerLoggedIn && _tryMultiplayerRefresh) {
				multiplayerData.Refresh();
			} else if (Constants.kEnableMultiplayer) {
				_tryMultiplayerRefresh = true;
			}
		}
	
		private void PlayerArrivedInCity() {
			// Arrival in a city counts as a completion only when the player is back in London.
			if (player.backInLondon) TripCompleted();
		}
		
		private void TripCompleted() {
			var lastCompletionSeed = UserData.ReadInt(lastCompletionSeedUserDataLocation, -1);
			var gameSeed = random.seedIndex;
			// Completions are keyed on the game seed. A stored seed of 12 with a current seed of
			// 12 means this trip was already counted, so nothing is written, tracked or raised. A
			// current seed of 13 counts, and 13 is stored.
			if (lastCompletionSeed == -1
				|| lastCompletionSeed != gameData.random.seedIndex) { // only count this as a completion if we haven't completed this game already (in case of reload for instance)
				numberOfCompletions++;

				if (player.won) {
					numberOfWins++;
				}
				// Auto-flush is paused so the three counters are written together.
				UserData.DisableAutoFlush();
				UserData.WriteInt(numberOfCompletionsUserDataLocation, numberOfCompletions);
				UserData.WriteInt(numberOfWinsUserDataLocation, numberOfWins);
				UserData.WriteInt(lastCompletionSeedUserDataLocation, gameSeed);
				UserData.ResumeAutoFlush();

				store.CompletedWorldwideTrip();

				// Analytics
				string eventName = "Completed trip";
				ParseAnalytics.TrackEventAsync(eventName, new Dictionary<string, string>
					{
						{ "Days", player.dayNumberAdjustedForDateLine.ToString() },
						{ "Number of completions", numberOfCompletions.ToString() },
						{ "Seed", gameSeed.ToString() },
						{ "Platform", "Unity_" + Application.platform.ToString() }
					});

				DynamicEvent.Raise("GameCompleted");
			}
		}
		
		#endregion
		/////////////////////////////////////////
		/////////////////////////////////////////
		#region Story Extensions
		
		public string TextFromInkAt(string lookUpKnot) {
			string storyText = null;
			// Continues the story from the knot and keeps the first content item when it is a
			// string. It then removes that chunk, preserving logic, so the lookup does not stay in
			// the story output. The result is null when continuing returns null, the chunk is
			// empty, or its first item is not a string.
			if (story.ContinueFrom(lookUpKnot) != null) {
				var chunks = story.state.LatestChunk.Content;
				story.state.RemoveLastChunkPreservingLogic();
				if (chunks.Count > 0) {
					storyText = chunks[0] as string;
				}
			}
			return storyText;
		}
		
		#endregion
		/////////////////////////////////////////
		/////////////////////////////////////////
		#region Multiplayer Stuff
		
		public Ghost CreatePlayerGhost() {
			// Snapshots the local player's route, incidents, position, clock time and completion
			// count into a Ghost stamped with UTC now. Unlike SavePlayerGhost, it does not store
			// the ghost.
			var player = this.player;
			var ghost = new Ghost (player.routeHistory) {
				incidents 		= player.historyOfIncidents,
				lastUpdated 	= DateTime.UtcNow,
				parsePlaythrough = currentPlaythrough,
				completionIndex = numberOfCompletions,
				completedTrip	= player.completedRunthrough,
				haveDied 		= player.haveDied,
				coordinates 	= player.coordinates,
				time			= clock.currentTime,
				playerName 		= playerName,
				isLocalPlayer 	= true
			};

			return ghost;
		}

		public Ghost SavePlayerGhost() {
			var ghost = CreatePlayerGhost();
			multiplayerData.AddGhost(ghost);
			return ghost;
		}

		public Ghost previousRouteGhost {
			get {
				// Comes from multiplayerData, not from local saves.
				return multiplayerData.MostRecentLocalCompletedPlaythrough ();
			}
		}
		
		#endregion
		/////////////////////////////////////////
		/////////////////////////////////////////
		#region Save Stuff
		
		#region ICustomSave implementation

		public void OnSaveOrLoad(ref JToken saveData, Utils.Save.Operation operation) {
			// format version
			{
				var currentFormatVersion = Constants.kSaveFormatVersion;
				if (operation == Utils.Save.Operation.Load) {
					// A missing field reads as -1, so it never equals the current version. For
					// example, a version 4 save under version 5 throws, and Load reports failure
					// without reverting the save.
					var saveFormatVersion = saveData.TryChildAsObject<int>("formatVersion", -1);
					if (currentFormatVersion != saveFormatVersion) {
						throw new IncorrectSaveFormatException(saveFormatVersion, currentFormatVersion);
					}
				} else {
					saveData["formatVersion"] = currentFormatVersion;
				}
			}

			// story
			if (operation == Utils.Save.Operation.Save) {
				// The story is written before the player. On load it is restored first, so the
				// player recreated below becomes the observer of the loaded state.
				saveData["story"] = story.state.tokenOfData;
			} else {
				story.state.LoadFromToken(saveData["story"], story);
			}

			if (operation == Utils.Save.Operation.Load) {
				// _player must exist before DoSaveOrLoadFor fills it from the save data.
				if (_player == null) {
 					RecreatePlayer();
				}
			}

			// Labelled customJourneys for convenience, not following normal functionPrefix_method_suffix paradigm
			// Using journeyManager instead of globeView as GlobeView may not always exist and CustomJourneyManager will
			var customJourneys = journeyManager.customJourneyManagerMutable;
			Utils.Save.DoSaveOrLoadFor(ref customJourneys, saveData, "customJourneys", operation);

			Utils.Save.DoSaveOrLoadFor(ref _player, saveData, "player", operation);
			// The value-returning overload is used because gameSeed is a property and cannot be
			// passed by ref. On load, the result is written into gameData.random.seedIndex.
			gameSeed = Utils.Save.DoSaveOrLoadFor(gameSeed, saveData, "gameSeed", operation);

			if (operation == Utils.Save.Operation.Save) {
				// These are written on save only; the load path ignores them.
				Utils.Save.DoSaveFor(appVersion.versionNumberString, saveData, "appVersion");
				Utils.Save.DoSaveFor(descriptionOfGame, saveData, "Description");
			}

			Utils.Save.DoSaveOrLoadFor(ref _multiplayerUploadsDisabled, saveData, "multiplayerUploadsDisabled", operation);
		}

		private string descriptionOfGame {
			get { return player.descriptionOfSituation; }
		}
		
		#endregion

		/// <summary>
		/// Every save entry is named Saves/Save&lt;index&gt;.bson; saveGamesRegex matches the same
		/// pattern.
		/// </summary>
		private const string kSaveRootLocation = "Saves/";
		private const string numberOfCompletionsUserDataLocation = "Game/numberOfCompletions";
		private const string numberOfWinsUserDataLocation = "Game/numberOfWins";
		private const string lastCompletionSeedUserDataLocation = "Game/lastCompletionSeed";
		
		private int gameSeed {
			get { return gameData.random.seedIndex; }
			set { gameData.random.seedIndex = value; }
		}

		/// <summary>
		/// Every listed event routes to SaveEventFired, and each pair is recorded so that
		/// ClearEvents can remove it.
		/// </summary>
		private void SetSaveEvents(ICollection<string> saveEvents) {
			foreach (var saveEvent in saveEvents) {
				var eventHandler = DynamicEvent.AddListener(saveEvent, (object source, DynamicEvent.Args data) => {
					SaveEventFired();
				});
				_eventHandlers.Add(new Utils.Pair<string, EventHandler<DynamicEvent.Args>>(saveEvent, eventHandler));
			}
		}

		private void SaveEventFired() {
			// Only sets a flag; Update performs the actual Save on its next frame.
			if (!prologueActive && safeToSave) {
				SetNeedsSave();
			}
		}

		public void SetNeedsSave() {
			_needsSave = true;
		}

		private string[] saveGameLocations {
			get { return UserData.EntriesMatching(saveGamesRegex); }
		}
		/// <summary>
		/// Parses the captured digits of each matching entry, so Saves/Save7.bson gives 7. The
		/// order follows EntriesMatching.
		/// </summary>
		private int[] saveGameIndices {
			get {
				var locations = saveGameLocations;
				var outInts = new int[locations.Length];
				int idx = 0;
				foreach (var location in locations) {
					var match = saveGamesRegex.Match(location);
					var numberString = match.Groups[1].Value;
					var number = int.Parse(numberString);
					outInts[idx++] = number;
				}
				return outInts;
			}
		}

		/// <summary>
		/// The highest stored index is computed lazily. With no saves the scan leaves -1, so it
		/// repeats on each read until a save exists.
		/// </summary>
		private int latestSaveIndex {
			get {
				if (_lasestSaveIndex == -1) {
					foreach (var saveIndex in saveGameIndices) {
						_lasestSaveIndex = Mathf.Max(saveIndex, _lasestSaveIndex);
					}
				}
				return _lasestSaveIndex;
			}
		}
		private string latestSaveLocation {
			get {
				int lastestIdx = latestSaveIndex;
				return lastestIdx >= 0 ? SaveLocationForIndex(lastestIdx) : null;
			}
		}
		private string SaveLocationForIndex(int index) {
			return kSaveRootLocation + "Save" + index + ".bson";
		}
		/// <summary>
		/// With no saves, latestSaveIndex is -1, so the first save goes to Saves/Save0.bson.
		/// </summary>
		private string nextSaveLocation {
			get {
				var nextIdx = latestSaveIndex + 1;
				return kSaveRootLocation + "Save" + nextIdx + ".bson";
			}
		}
		private static readonly Regex saveGamesRegex = new Regex("^" + kSaveRootLocation + "Save([0-9]+).bson$");

		/// <summary>
		/// Test runs never write saves.
		/// </summary>
		public void Save() {
			if (Utils.Test.isRunningTests) return;
			
			var timer = new Utils.Profiling.Timer();
			if (!Constants.kSkipSave) {
				var currSaveLocation = nextSaveLocation;
				
				UserData.DisableAutoFlush();

				try {
					Utils.Save.DoSaveToUserData(currSaveLocation, this);
					// The cached index advances only after the write returns.
					++_lasestSaveIndex;
				} catch {
					throw;
				}

				var maxSavesInHistory = Debug.isDebugBuild ? Constants.kDevelopmentBuildNumSavesInHistory : Constants.kReleaseBuildNumSavesInHistory;
				if (maxSavesInHistory > 0) {
					// In a release build after writing Save9, saveToStopAt is 9 - 4 = 5. Save0 to
					// Save4 are deleted and Save5 to Save9 remain. Nothing is pruned until the
					// latest index exceeds the history count.
					var saveToStopAt = latestSaveIndex - maxSavesInHistory;
					RemoveSavesBefore(saveToStopAt);
				}

				UserData.ResumeAutoFlush();
			}
		}

		private void RemoveSavesBefore(int saveIndex) {
			if (saveIndex > 0) {
				UserData.DisableAutoFlush();

				var existingIndices = saveGameIndices;
				foreach (var idx in existingIndices ) {
					if (idx < saveIndex)
						DeleteSaveAtLocation(SaveLocationForIndex(idx));
				}

				UserData.ResumeAutoFlush();
			}
		}

		public string currentSaveDescription {
			get { return GetSaveDescription(latestSaveLocation); }
		}

		/// <summary>
		/// Returns false during tests or when no save exists. A format mismatch returns false and
		/// keeps the entry. Any other exception rethrows in debug builds; otherwise the bad bytes
		/// are uploaded, RevertSave deletes the entry and Load recurses. This walks back through
		/// older saves until one loads or none remains.
		/// </summary>
		public bool Load() {
			if (Utils.Test.isRunningTests) return false;
			var location = latestSaveLocation;
			var success = false;
			if (location != null && UserData.Exists(location)) {
				try {
					Utils.Save.DoLoadFromUserDataToInstance<Game>(this, location);
					success = true;
					
					if (Strobotnik.GUA.Analytics.Instance != null)
						Strobotnik.GUA.Analytics.changeScreen("Save Game Successfully Loaded");
				} catch (IncorrectSaveFormatException) {
					// The save data isn't compatible with the version of the app using it and can safely be discarded.
					if (Strobotnik.GUA.Analytics.Instance != null)
						Strobotnik.GUA.Analytics.changeScreen("Save Game Discarded (File Format Change)");
				} catch (Exception e) {
					if (Strobotnik.GUA.Analytics.Instance != null)
						Strobotnik.GUA.Analytics.changeScreen("Save Game Load Failure");
					if (Debug.isDebugBuild) throw;

					UploadFailedSaveDataToParse(location, e);
					RevertSave ();
					success = Load();
				}
			}
			return success;
		}

		/// <summary>
		/// The bytes are read synchronously before any task starts, so Load can delete the entry
		/// right after this call. The file upload and the LoadFailure object that links it are not
		/// awaited.
		/// </summary>
		private void UploadFailedSaveDataToParse(string loadLocation, Exception e) {
			var bytes = UserData.ReadBytes(loadLocation);
			var parseFile = new ParseFile("SaveStateLoadFailure.data", bytes);
			Task fileTask = parseFile.SaveAsync();
			fileTask.ContinueWith(task => {
				if (task.IsCompleted) {
					var loadFailure = ParseObject.Create("LoadFailure");
					loadFailure.ACL = ParseHelpers.defaultACL;
					loadFailure["Description"] = "Exception: " + e;
					loadFailure["SaveData"] = parseFile;
					loadFailure["buildVersion"] = appVersion.versionWithTimeStamp;
					loadFailure.SaveAsync();
				}
			});
		}
		
		public void Reload(ReloadFlags reloadFlags) {
			gameController.ReloadGame(reloadFlags);
		}

		public void Restart() {
			// 0 passes no reload flags.
			Restart (0);
		}

		public void Restart(ReloadFlags reloadFlags) {
			gameController.RestartGame(reloadFlags);
		}
		
		public void Exit() {
			gameController.ExitGame ();
		}

		/////////////////////////////////////////
		#region File Management
		
		private string GetSaveDescription(string saveLocation) {
			if (saveLocation != null) {
				return saveLocation + " (" + Utils.Save.DoLoadDescriptionFromUserData(saveLocation) + ")";
			} else {
				return "No save";
			}
		}
		
		public string GetSettingsMenuSaveDescription() {
			if (latestSaveLocation != null) {
				return Utils.Save.DoLoadDescriptionFromUserData(latestSaveLocation);
			} else {
				return "No save";
			}
		}
		
		/// <summary>
		/// Also resets the cached index and drops any pending save, so the next save starts again
		/// at Save0.
		/// </summary>
		public void DeleteSave() {
			UserData.DisableAutoFlush();
			foreach (var saveLocation in saveGameLocations) {
				DeleteSaveAtLocation(saveLocation);
			}
			UserData.ResumeAutoFlush();
			_lasestSaveIndex = -1;
			_needsSave = false;
		}
		private void DeleteSaveAtLocation(string currSaveLocation) {
			UserData.RemoveEntry(currSaveLocation);
		}

		private bool _savesAreDisabled;
		
		/// <summary>
		/// Deletes the latest save, then walks the cached index down to the highest index still
		/// stored, stopping at 0. For example, with Save3 and Save5 stored, reverting Save5 moves
		/// the index from 5 to 3.
		/// </summary>
		public void RevertSave() {
			if (latestSaveLocation != null) {
				DeleteSaveAtLocation(latestSaveLocation);
				while (_lasestSaveIndex > 0 && !UserData.Exists(latestSaveLocation))
					--_lasestSaveIndex;
			}
		}

		public void InjectFeedbackUploadedSave(string saveRefId) {
			InjectSaveFromUploadAndRestartGame("FeedbackSaveUpload", saveRefId);
		}

		public void InjectFailedLoadUploadedSave(string saveRefId) {
			InjectSaveFromUploadAndRestartGame("LoadFailure", saveRefId);
		}

		/// <summary>
		/// Fetches the object by id and downloads its SaveData file synchronously, off the main
		/// thread. Then, on the main thread, it deletes all local saves, writes the bytes as Save0
		/// and reloads with multiplayer uploads disabled. A missing object or file leaves local
		/// saves untouched.
		/// </summary>
		private void InjectSaveFromUploadAndRestartGame(string uploadObjectClassName, string saveRefId) {
			_savesAreDisabled = true;
			U3D.Threading.Tasks.Task.Run(() => {
				var query = ParseObject.GetQuery(uploadObjectClassName);
				query.GetAsync(saveRefId).ContinueWith(queryTask => {
					if (queryTask.IsCompleted) { //If query succeeds
						var uploadObject = queryTask.Result;
						if (uploadObject != null) {
							var parseFile = uploadObject["SaveData"] as ParseFile;
							if (parseFile != null) {
								byte[] saveData;
								using (var client = new System.Net.WebClient()) {
									saveData = client.DownloadData(parseFile.Url);
								}
								
								U3D.Threading.Tasks.Task.RunInMainThread(() => {
									DeleteSave();
									UserData.WriteBytes(nextSaveLocation, saveData);
									Reload(ReloadFlags.DisableMultiplayerUploads);
								});
							}
						}
					}
				});
			});
		}

		public byte[] latestSaveData {
			get { return UserData.ReadBytes(latestSaveLocation); }
		}
	
		#endregion
		#endregion
		/////////////////////////////////////////
    
		/////////////////////////////////////////
		#region Managers

			#pragma warning disable RECS0091 // Disable warning for unreachable code since unreachable code is expected here
		
		private static IJourneyManager journeyManager { get { return GameViews.Static.globeView != null ? GameViews.Static.globeView.journeyManager : null; } }
		private static IMultiplayerData multiplayerData	{ get { return GameData.Static.multiplayerData; }}
		private static IMutableClock clock				{ get { return GameData.Static.clock; }}
		private static IGameRandom random				{ get { return GameData.Static.random; }}
		private IGameData gameData						{ get { return GameData.Static.gameData; }}
		private IGlobeView globeView					{ get { return GameViews.Static.globeView; }}

			#pragma warning restore
		#endregion
		/////////////////////////////////////////
	}
}
