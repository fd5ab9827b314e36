// The GameData scene: the game's data services on one object, which keeps itself across scene loads, with
// its Multiplayer and Resources children. Components are added in the order their Awake calls depend on.
using UnityEngine;
using GameData;
using GameResources;

namespace Start {
	public static partial class Scenes {
		static void GameData() {
			var root = Build.Obj( "GameData" );
			var resources = Build.Obj( "Resources", root );
			var gameResources = resources.AddComponent<GameResources.GameResources>();
			var mapData = resources.AddComponent<GameResources.MapData.MapData>();
			var itemData = resources.AddComponent<GameResources.Items.ItemData>();
			// ItemData is not wired up by a scene reference; its container is handed the same
			// MapData instance that was just added, and Markets below gets that instance too.
			itemData._mapData = new GameResources.MapData.IMapDataContainer { Result = mapData };
			resources.AddComponent<GameResources.Conversation.Impl.ConversationData>();
			resources.AddComponent<GameResources.Facts.FactData>();
			resources.AddComponent<AssetData>();
			resources.AddComponent<AudioscapeData>();
			resources.AddComponent<AudioStingData>();
			resources.AddComponent<ImagePlacements>();

			var multiplayer = Build.Obj( "Multiplayer", root );
			multiplayer.AddComponent<global::GameData.Multiplayer.MultiplayerData>();

			var gameData = root.AddComponent<global::GameData.GameData>();
			// The container is created with no Result, so GameData starts with no Game.
			gameData._game = new Game.IGameContainer();
			root.AddComponent<GameRandom>();
			root.AddComponent<Clock>();
			root.AddComponent<Money>();
			var markets = root.AddComponent<Markets>();
			// Markets shares the MapData and ItemData instances on the Resources child rather than
			// holding copies of its own.
			markets._mapData = new GameResources.MapData.IMapDataContainer { Result = mapData };
			markets._itemData = new GameResources.Items.IItemDataContainer { Result = itemData };
			root.AddComponent<Cities>();
			root.AddComponent<global::GameData.Journeys.JourneyData>();
			root.AddComponent<Items>();
			root.AddComponent<ClueGeneration>();
			// The string set here is what versionNumberString returns; versionWithTimeStamp adds
			// the build time to it, for example "1.0 (yyyy-MM-dd HH:mm UTC)".
			root.AddComponent<VersionNumber>().version = "1.0";
			// Added last, after every other component of the scene.
			root.AddComponent<GameDataLoadFinished>();
		}
	}
}
