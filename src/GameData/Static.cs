/*
 * Gives static access to the active GameData's components; every accessor returns null while no
 * GameData is registered. It also holds the data loading mode.
 */
using Game.Player;
using GameData.Journeys;
using GameData.Multiplayer;

namespace GameData
{
	public static class Static
	{
		public static IGameData gameData { get { return GameData.instance; } }
		public static IMutableClock clock { get { return gameData != null ? gameData.clock : null; } }
		public static IMutableMoney money { get { return gameData != null ? gameData.money : null; } }
		public static IMarkets markets { get { return gameData != null ? gameData.markets : null; } }
		public static ICities cities { get { return gameData != null ? gameData.cities : null; } }
		public static IJourneyData journeyData { get { return gameData != null ? gameData.journeyData : null; } }
		public static IItems items { get { return gameData != null ? gameData.items : null; } }
		public static IGameRandom random { get { return gameData != null ? gameData.random : null; } }
		public static IClueGeneration clueGeneration { get { return gameData != null ? gameData.clueGeneration : null; } }
		public static IMultiplayerData multiplayerData { get { return gameData != null ? gameData.multiplayerData : null; } }
		public static IVersionNumber appVersionNumber { get { return gameData != null ? gameData.appVersionNumber : null; } }

		/// <summary>
		/// Asynchronous by default. EnableSynchronousDataLoading switches it to Synchronous and
		/// nothing here switches it back; GameDataLoadFinished reads it in Awake to decide whether
		/// to wait for its loads.
		/// </summary>
		public static DataLoadMode dataLoadMode { get { return _dataLoadMode; } }
		public static void EnableSynchronousDataLoading() { _dataLoadMode = DataLoadMode.Synchronous; }

		private static DataLoadMode _dataLoadMode = DataLoadMode.Asynchronous;
	}
}
