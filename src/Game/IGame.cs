/*
 * Declares the central game object's members: setup state, the story, the player, the globe
 * controllers and audio, counts of completions and wins, and the save, load, reload and restart
 * operations.
 */
using GameData.Journeys;
using GameData.Multiplayer;
using Game.Audio;
using Game.Player;

namespace Game {

	/// <summary>
	/// The public face of the central game object, as the rest of the game reaches it through
	/// Static.game.
	/// </summary>
	public interface IGame {
		bool isGameSetupComplete {get;}
		Teltedor.Story story {get;}
		IPlayer player {get;}
		bool applicationHasFocus {get;}
		GameController gameController {get;}
		StoreWrapper store {get;}
		GlobeController globeController {get;}
		GlobeCameraControls globeCameraControls {get;}
		GlobeControls globeControls {get;}
		GameAudio gameAudio {get;}
		bool areMultiplayerUploadsDisabled {get;}
		/// <summary>
		/// The interface gives no setter for areMultiplayerUploadsDisabled; this call is its only
		/// member that names disabling them.
		/// </summary>
		void DisableMultiplayerUploads();
		bool prologueActive {get; set;}
		bool epilogueActive {get; set;}
		bool hasBegunGame {get;}
		bool hasBegunGameAndVisitedMarketAndZoomedOutAndFinishedDisplayingRoutes {get;}
		ICustomJourneyManagerMutable customJourneys {get;}
		int numberOfCompletions {get;}
		int numberOfWins {get;}
		bool safeToSave {get; set;}
		void SetupNewTrip();
		string TextFromInkAt(string lookUpKnot);
		Ghost CreatePlayerGhost();
		Ghost SavePlayerGhost();
		Ghost previousRouteGhost {get;}
		void Save();
		bool Load();
		/// <summary>
		/// The flags combine: SkipPrologue | IncrementRandomSeed is 1 | 2 = 3.
		/// </summary>
		void Reload(ReloadFlags reloadFlags);
		void Restart(ReloadFlags reloadFlags);
		string GetSettingsMenuSaveDescription();
		void DeleteSave();
		void RevertSave();
		void InjectFeedbackUploadedSave(string saveRefId);
		void InjectFailedLoadUploadedSave(string saveRefId);
	}
}
