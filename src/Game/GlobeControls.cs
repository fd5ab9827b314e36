using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using GameData;
using GameData.Clues;
using GameData.Multiplayer;
using GameResources.MapData;
using GameViews.Globe;
using Game.Player;

namespace Game {
	/// <summary>
	/// More of a "GlobeHelper" class really than a "Controller".
	/// </summary>
	public class GlobeControls : MonoBehaviour {

		#region Member Variables

		/// <summary>
		/// Listeners are registered in Awake and all removed in OnDestroy, so handlers never
		/// outlive this component.
		/// </summary>
		private DynamicEventHelper _eventHelper = new DynamicEventHelper();

		#endregion //Member Variables


		#region Initialisation

		public GlobeControls() {
			// Default constructor
		}

		protected void Awake() {

			this.SetupGameEvents();
		}

		protected void OnDestroy() {

			this.UnregisterGameEvents();
		}

		// Setup game events
		private void SetupGameEvents() {

			_eventHelper.AddListener("GameSetupComplete", (source, args) => {
				this.GameSetupComplete();
			});

			_eventHelper.AddListener("PlayerLeftCity", (source, args) => {
				this.PlayerLeftCity();
			});

			_eventHelper.AddListener("PlayerBeganTravellingTo", (source, args) => {
				this.PlayerBeganTravelling();
			});

			_eventHelper.AddListener("CityMenuTravelChosen", (source, args) => {
				this.CityMenuTravelChosen();
			});

			_eventHelper.AddListener("InfoCardTappedClue", (source, data) => {
				// The event payload must carry a Clue under the "clue" key; the cast throws if it
				// holds another type.
				this.InfoCardTappedClue((Clue)data.data["clue"]);
			});

			_eventHelper.AddListener("InfoCardTappedGhost", (source, data) => {
				// The payload must carry a Ghost under the "ghost" key.
				this.InfoCardTappedGhost((Ghost)data.data["ghost"]);
			});

			// Multiplayer
			_eventHelper.AddListener("MultiplayerCollectionPlayersUpdated", (source, data) => {
				this.MultiplayerCollectionUpdated();
			});
		}

		private void UnregisterGameEvents() {
			_eventHelper.RemoveAllListeners();
		}

		#endregion //Initialisation


		#region Properties

		private static IGameData gameData { get { return GameData.Static.gameData; } }

		private static IGame game { get { return Static.game; } }

		private static IPlayer player { get { return Static.player; } }

		/// <summary>
		/// These accessors return null until a game exists; the handlers below assume they are
		/// non-null when events fire.
		/// </summary>
		private static GlobeController globeController { get { return game != null ? game.globeController : null; } }

		private static GlobeCameraControls globeCameraControls { get { return game != null ? game.globeCameraControls : null; } }

		private static JourneyRevealController journeyRevealController { get { return globeController != null ? globeController.journeyRevealController : null; } }

		/// <summary>
		/// Is the globe demonstrating new journeys?
		/// </summary>
		public bool routeDemonstrationIsActive {
			get { return journeyRevealController != null ? journeyRevealController.routeDemonstrationIsActive : false; }
		}

		#endregion //Properties


		#region Event Handlers

		// Focus on the player once the game is set up, unless the prologue is running.
		private void GameSetupComplete() {
			if (!game.prologueActive) {
				FocusOnPlayer();
			}
		}

		// Deselect and unhighlight everything when the player leaves a city.
		private void PlayerLeftCity() {
			SelectCity(null);
			UnhighlightAvailableJourneysAndDestinations();
		}

		// Same as GlobeCamera.SetPlayerFocus, but without any lerping.
		public void FocusOnPlayer() {

			// Clearing city and ghost-group selection first keeps an old selection from pulling
			// the camera away from the player.
			globeController.SelectCity((ICityInfo)null);
			globeController.selectedGhostGroup = null;

			// If player is in a forward journey (or perhaps waiting at port), focus on the player.
			if (player.activeJourney != null) {

				globeCameraControls.SetTargetObject(globeController.globeView.player.gameObject, GlobeCameraControls.Mode.TravelTrack);

			} else if (player.currentCity != null) {

				// The indexer assumes every current city has a view keyed by its name; a missing
				// name throws.
				GameViews.Globe.ICity city = globeController.globeView.cityManager.cities[player.currentCity.name];

				this.TryZoomOnCity(city);
			}
		}

		// Zoom the globe camera on the specified city.
		// But only if it's the player's current city.
		public bool TryZoomOnCity(GameViews.Globe.ICity city) {
			if (city != null) {
				// Compared by reference, so only the exact current city instance passes.
				bool isPlayerCurrentCity = city.cityInfo == player.currentCity;

				if (isPlayerCurrentCity) {
					globeCameraControls.SetTargetObject(city.GetGameObject(), GlobeCameraControls.Mode.Zoomed);
					return true;	//True case
				}
			} 

			return false;
		}

		// Sequence behaviour when the player starts travelling.
		private void PlayerBeganTravelling() {

			FocusOnPlayer();
		}

		private void CityMenuTravelChosen() {

			// Highlighting and framing run before selection, so with exactly one journey the
			// selection below takes over the camera.
			this.CityZoomOutSequence();

			// Focus camera on destination city if only 1 journey available
			var availableJourneysForLeaving = player.journeysAvailableToLeaveNow;
			// With several journeys, or none, nothing is selected and the framing from the
			// zoom-out sequence stands.
			if (availableJourneysForLeaving.Count == 1) {
				var journey = availableJourneysForLeaving.First();
				var city = journey.destinationCity;

				SelectCity(city);
			}
		}

		private void InfoCardTappedClue(Clue clue) {
			var clueCitiesList = clue.citiesOfClue;

			if (!clueCitiesList.IsNullOrEmpty()) {
				// For a clue spanning several cities, the last one listed is the one shown.
				var city = clueCitiesList.Last();

				// a) Zoom the camera on the clue
				game.globeCameraControls.SetLookAtCoordinates(city.location, 0.2f, true);

				// b) Select the city
				game.globeController.SelectCity(city);
			}
		}

		private void InfoCardTappedGhost(Ghost ghost) {
			globeController.selectedGhost = ghost;
		}

		public void MultiplayerCollectionUpdated() {
			globeController.previousRouteGhost = game.previousRouteGhost;
		}

		// Sequences:

		/// <summary>
		/// Do behaviours associated with the player arriving at a city.
		/// Should be synchronous (no sequence).
		/// </summary>
		public void CityArrivalSequence() {
			this.FocusOnPlayer();

			// Restore all the history routes..
			globeController.RefreshRouteHistory();
		}

		/// <summary>
		/// Do behaviours associated with the player opening the city menu.
		/// Could be synchronous or not.
		/// </summary>
		public void CityZoomOutSequence() {
			// Do this soon after zooming out, just like the selected journey does (see [OnZoomOutCompletedForCityJourney]).
			this.HighlightAvailableJourneysAndDestinations();

			// Framing is skipped while new journeys are being demonstrated, since the reveal
			// drives the camera, and when exactly one journey exists, since that destination gets
			// selected instead.
			if (globeController.isDemonstratingNewJourneys == false && player.journeysAvailableToLeaveNow.Count != 1) {
				// Automatically frame the camera on destinations, starting as soon as the globe stops zooming.
				this.FrameDestinationsWithCamera();
			}
		}

		#endregion //Event Handlers


		#region Exposed Functions

		private void SelectCity(ICityInfo city) {
			globeController.SelectCity(city);
		}

		public void DidSelectCity(ICityInfo city) {
			if (city != null) {
				// A city with no journey available now leaves the camera where it is.
				IJourneyInfo journey = player.CurrentAvailableJourneyFor(city);

				if (journey != null) {
					globeCameraControls.SetTargetJourney(journey);
				}
			}
		}

		/// <summary>
		/// Highlights all the journeys available now on the globe. Unhighlights any others.
		/// </summary>
		private void HighlightAvailableJourneysAndDestinations() {
			globeController.highlightAvailableJourneys = true;
			globeController.highlightAvailableDestinationCities = true;
		}

		/// <summary>
		/// Unhighlights all journeys on the globe.
		/// </summary>
		private void UnhighlightAvailableJourneysAndDestinations() {
			globeController.highlightAvailableJourneys = false;
			globeController.highlightAvailableDestinationCities = false;
		}


		/// <summary>
		/// Frames all the currently available destinations in the globe camera.
		/// </summary>
		private void FrameDestinationsWithCamera() {
			ICollection<ICityInfo> availableDestinations = player.availableDestinationCities;
			IList<Vector2> destinationCoordinates = new List<Vector2>();

			// Get all the destination coords into a list
			if (availableDestinations != null && availableDestinations.Count > 0) {
				foreach (ICityInfo city in availableDestinations) {
					destinationCoordinates.Add(city.location);
				}
			}  else if (player.currentCity != null) { // Sometimes there's no current city if we're switching users..
				destinationCoordinates.Add (player.currentCity.location); // If there's no Destinations, still frame the Camera on the Player in their current city
			}


			// Actually frame the camera
			if (destinationCoordinates.Count > 0) {
				globeCameraControls.FrameCoordinatesInArray(destinationCoordinates, true);
			}
		}

		#endregion
	}
}
