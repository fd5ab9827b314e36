using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using GameResources.MapData;
using GameViews.Globe;
using Game.Player;

namespace Game {

	/// <summary>
	/// Reveals newly visible journeys one departure city at a time, disabling camera and globe
	/// input and pausing the player's clock until the last set finishes.
	/// </summary>
	public class JourneyRevealController : MonoBehaviour {

		#region Member Variables
		
		// Backing variable for whether demonstration if acive
		private bool _routeDemonstrationIsActive;

		// Has the user clicked the screen?
		private bool _userHasClicked;

		// Collection of journeys known to be revealed during the demonstration.
		// Record kept while route demonstration is active.
		private ICollection<IJourneyInfo> _journeysToReveal;

		// Journeys to reveal, grouped by departure city
		private IList<JourneyRevealSetData> _journeyRevealSetDatas;

		// Used by non demonstration methods: IfDemonstrateAnyNewJourneysThen and OnUserClicked
		private Action _onCompletionAction;

		// Set while route demonstration in progress: The Journey Reveal instance being updated this frame.
		private JourneyRevealInstance _currJourneyRevealInstance;

		// Cache running, keeping track of journeys that we know have been revealed to the user.
		private ICollection<IJourneyInfo> _cachedVisibleJourneys;

		private DynamicEventHelper _eventHelper = new DynamicEventHelper();

		#endregion //Member Variables


		#region Initialisation

		protected void Awake () {

			_eventHelper.AddListener(UserInput.Constants.kEvent_UserAnyClickedMouse, (source, data) => {
				this.OnUserClicked();
			});

			// In case we missed the event..
			_eventHelper.AddListener("GameSetupComplete", (source, data) => {
				this.OnGameSetupComplete();
			});

			// Draw the routes the player has already traveled in the past.
			this.RevealVisibleJourneysImmediately();
		}

		protected void OnDestroy() {
			_eventHelper.RemoveAllListeners();
		}

		#endregion //Initialisation


		#region Properties

		private static IGame game { get { return Static.game; } }

		private static IPlayer player { get { return Static.player; } }

		private static GlobeCameraControls cameraController { get { return game != null ? game.globeCameraControls : null; } }

		private static GlobeController globeController { get { return game != null ? game.globeController : null; } }

		private static IGlobeView globeView { get { return GameViews.Static.globeView; } }

		public bool routeDemonstrationIsActive {
			get { return _routeDemonstrationIsActive; }
		}

		// A read only view of the journeys *already revealed* by the reveal controller as at the last observation, it's important to store this since we can often await user
		// input before continuing, which may result in further journeys being revealed during that wait
		public ICollection<IJourneyInfo> journeysAlreadyRevealed {
			// This snapshot is taken when a demonstration starts, so journeys that become visible
			// while waiting for input are not counted as revealed.
			get { return _cachedVisibleJourneys.AsReadOnly(); }
		}

		/// <summary>
		/// While route demonstration is active - return journeys being revealed.
		/// </summary>
		public ICollection<IJourneyInfo> journeysBeingRevealed {
			get {
				// Set when demonstration begins:
				return _journeysToReveal != null ? _journeysToReveal.AsReadOnly() : null;
			}
		}

		// Set demonstration state, start journey reveal.
		public void DemonstrateAnyNewJourneysThen(Action thenDo) {
			// Determine journeys to reveal..
			// NOTE: _cachedVisibleJourneys is always running..
			var prevVisibleJourneys = _cachedVisibleJourneys;
			var currVisibleJourneys = currentVisibleJourneys;
			this._cachedVisibleJourneys = currVisibleJourneys;

			// New journeys are the current visible set minus the previous snapshot. E.g. previous
			// {A,B}, current {A,B,C} reveals only C.
			this._journeysToReveal = new HashSet<IJourneyInfo>(currVisibleJourneys.Except(prevVisibleJourneys));

			// Reset each new journey to undiscovered and not highlighted, so it draws from zero
			// during the reveal rather than appearing at once.
			if (this._journeysToReveal.Count > 0) {
				// Disable journeys to reveal, so that only the visible ones shine
				foreach (var journeyInfo in _journeysToReveal) {
					GameViews.Globe.IJourneyMutable journey = globeView.journeyManager.mutableJourneys[journeyInfo];
					journey.discoveredDistance = 0f;
					journey.travelledDistance = 0f;
					journey.isPartOfProjectedJourney = false;
					journey.isAvailable = false;
					journey.isAvailableNow = false;
					journey.isSelectedGhost = false;
					journey.isSelectedGhostGroup = false;
					journey.isGhost = false;
				}

				// Group the journeys to reveal by departure city
				this._journeyRevealSetDatas = JourneyRevealSetData.CreateJourneyRevealData(this._journeysToReveal);

				this._routeDemonstrationIsActive = true;
				this._userHasClicked = false;
				// The callback runs only after the whole demonstration finishes, from
				// OnCompletedDemonstration.
				this._onCompletionAction = thenDo;

				OnBeganRouteDemonstration();
			} else {
				this._journeysToReveal = null;
				// With nothing to reveal the callback runs at once, synchronously.
				thenDo();
			}
		}

		// Set demo state if there's any journeys to reveal, otherwise do nothing.
		public void IfDemonstrateAnyNewJourneysThen(Action thenDo) {
			// Determine journeys to reveal..
			// NOTE: _cachedVisibleJourneys is always running..
			var prevVisibleJourneys = _cachedVisibleJourneys;
			var currVisibleJourneys = currentVisibleJourneys;
			this._cachedVisibleJourneys = currVisibleJourneys;

			this._journeysToReveal = new HashSet<IJourneyInfo>(currVisibleJourneys.Except(prevVisibleJourneys));

			if (this._journeysToReveal.Count > 0) {
				// Disable journeys to reveal, so that only the visible ones shine
				foreach (var journeyInfo in _journeysToReveal) {
					GameViews.Globe.IJourneyMutable journey = globeView.journeyManager.mutableJourneys[journeyInfo];
					journey.discoveredDistance = 0f;
					journey.travelledDistance = 0f;
					journey.isPartOfProjectedJourney = false;
					journey.isAvailable = false;
					journey.isAvailableNow = false;
					journey.isSelectedGhost = false;
					journey.isSelectedGhostGroup = false;
					journey.isGhost = false;
				}

				// Group the journeys to reveal by departure city
				this._journeyRevealSetDatas = JourneyRevealSetData.CreateJourneyRevealData(this._journeysToReveal);

				this._routeDemonstrationIsActive = true;
				this._userHasClicked = false;
				this._onCompletionAction = thenDo;

				OnBeganRouteDemonstration();
			} else {
				// Unlike DemonstrateAnyNewJourneysThen, thenDo is not called when nothing is new.
				this._journeysToReveal = null;
			}
		}

		#endregion //Journeys to reveal


		#region Functions

		// Force through the routes already been revealed.
		public void RevealVisibleJourneysImmediately() {
			// Taking the snapshot here marks every journey visible now as already revealed, so
			// none of them is animated later.
			_cachedVisibleJourneys = currentVisibleJourneys;

			globeController.MarkJourneyAppearanceDirty();
		}

		#endregion


		#region Route Demonstration

		// If a route demonstration is active
		protected void Update() {
			if (this.routeDemonstrationIsActive) {
				// Keyboard confirm keys act as a tap to speed up the reveal.
				if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
					this.OnUserClicked();
				}

				// Need a new instance of JourneyRevealInstance for every city, so when a city has been completed we need to "pull in" the next set of journeys to reveal. When
				// there are no further sets to reveal we end the demonstration
				if (_currJourneyRevealInstance == null || _currJourneyRevealInstance.isComplete) {
					// Sets are taken in list order, one departure city per instance.
					if (_journeyRevealSetDatas.Count > 0) {
						var journeyRevealSetData = _journeyRevealSetDatas[0];
						_journeyRevealSetDatas.RemoveAt (0);

						_currJourneyRevealInstance = new JourneyRevealInstance (journeyRevealSetData);
						// The speed-up is reset for each new city, so a tap only hastens the
						// current set.
						_userHasClicked = false;
					} else {
						// The flag is cleared before the completion callback so a callback can
						// start another demonstration.
						this._routeDemonstrationIsActive = false;
						_userHasClicked = false;
						_journeysToReveal = null;
						_journeyRevealSetDatas = null;
						_currJourneyRevealInstance = null;
						this.OnCompletedDemonstration();
					}
				}

				// Regardless, always make sure the reveal is updating
				if (_currJourneyRevealInstance != null) {
					// The click state is pushed every frame, so a tap mid-reveal speeds up the
					// running instance.
					_currJourneyRevealInstance.userHasClicked = _userHasClicked;
					_currJourneyRevealInstance.Update (Time.deltaTime);
				}
			}
		}

		#endregion //Route Demonstration


		#region Event Handlers
		private void OnUserClicked() {
			// Taps outside a demonstration are ignored, so a stale click cannot speed up a later
			// reveal.
			if (this.routeDemonstrationIsActive) {
				this._userHasClicked = true;
			}
		}

		/// <summary>
		/// Refreshes the snapshot once game data is ready, so routes already known at setup are not
		/// animated as new.
		/// </summary>
		private void OnGameSetupComplete() {
			// Calling RevealVisibleJourneysImmediately in Awake would sometimes get called when game data was uninitialized. Hooking this to event GameSetupComplete as well.
			this._cachedVisibleJourneys = currentVisibleJourneys;
		}

		// "User Events"
		// Handle user interface changes when demonstration begins
		private void OnBeganRouteDemonstration() {
			// Allow changes, such as: Hiding cities, Change globe size/mode (player focus)
			DynamicEvent.Raise("GlobeRouteDemonstrationDidBegin");

			// Change/disable the Globe's/Game's behaviour
			cameraController.userInteractionEnabled = false;
			// Interaction and the clock are disabled here and restored only in
			// OnCompletedDemonstration.
			globeController.globeInteractionEnabled = false;
			player.SetClockPaused(true);
		}

		private void OnCompletedDemonstration() {
			// Allow interaction again
			cameraController.userInteractionEnabled = true;
			globeController.globeInteractionEnabled = true;
			player.SetClockPaused(false);

			// Execute callback
			var onCompletionAction = this._onCompletionAction;
			_onCompletionAction = null;
			if (onCompletionAction != null) {
				// The callback runs before the completion event is raised, with interaction
				// already re-enabled.
				onCompletionAction();
			}

			DynamicEvent.Raise("GlobeRouteDemonstrationDidComplete");
		}
		#endregion //Event Handlers
		
		
		// Helper properties that need to go somewhere
		private ICollection<IJourneyInfo> currentVisibleJourneys
		{
			get
			{
				// player.visibleJourneysWorldwide changes depending on what route points are enabled..
				return player != null ? new List<IJourneyInfo> (player.visibleJourneysWorldwide) : new List<IJourneyInfo> ();
			}
		}		
	}
}
