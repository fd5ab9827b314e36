/*
 * Shared multiplayer settings: the event names raised through DynamicEvent, the feature and debug
 * flags, the Parse class name for playthroughs, and the range of save versions written to and read
 * from the server.
 */
using UnityEngine;
using GameData.Multiplayer;



namespace GameData.Multiplayer
{
	// ##### Constants #####

	public static class Constants {
		// events
		public const string kEvent_MultiplayerLoggedIn = "MultiplayerLoggedIn";


		public const string kEvent_MultiplayerPlaythroughsUpdated = "MultiplayerPlayersUpdated";
		public const string kEvent_MultiplayerIncidentsUpdated = "MultiplayerIncidentsUpdated";


		/// <summary>
		/// MultiplayerCollection raises these two event names as string literals instead of using
		/// these constants, so a change to either value must also be made there.
		/// </summary>
		public const string kEvent_MultiplayerCollectionPlayersUpdated = "MultiplayerCollectionPlayersUpdated";
		public const string kEvent_MultiplayerCollectionIncidentsUpdated = "MultiplayerCollectionIncidentsUpdated";


		// flags
		public static readonly bool kEnableMultiplayer = true;
		public static readonly bool kEnableSaveToParse = true;
		public static readonly bool kVerboseGhostValidation = true;

		// debug
		public static readonly bool kDebugGetParsePlayersWithZeroSeed = false;
	
		// parse classes
		public const string kPlaythroughClassParseName = "Playthrough";

		// save version
		public const int kParseMinimumSaveVersionToGetFromServer = 3;



		// the save version that is being inserted into Parse
	
		public const int kParseCurrentSaveVersion = 5;
			
	}
}
