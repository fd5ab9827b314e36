/*
 * Holds build-wide switches and the tuning values the game reads at startup. The event name
 * strings match the literals Game raises and listens for. Game uses the save format version and
 * the save history counts.
 */
using UnityEngine;
using Week = System.UInt16;

namespace Game {
	public static class Constants {
		public const		string					kEvent_GameSetupComplete					= "GameSetupComplete";
		public const		string					kEvent_GameDidReset							= "GameDidReset";
		public const		string					kEvent_GameCompleted						= "GameCompleted";
		public const		string					kEvent_PlayerCreated						= "PlayerCreated";
	
		public const		bool					kEnableSlowTests							= false;

		public static readonly bool					kAutoPlay									= false;
		public static readonly bool					kSkipLoad									= false;

		/// <summary>
		/// Game writes this into each save as formatVersion. On load, any other stored value makes
		/// the save be rejected.
		/// </summary>
		public static 		int						kSaveFormatVersion							= 5;
		public static readonly bool					kSkipSave									= false;
		public static readonly bool					kSkipLondonInto								= false;
		public static readonly bool					kEnableMultiplayer							= GameData.Multiplayer.Constants.kEnableMultiplayer;
		public static readonly bool					kSkipPrologue								= false;
		public static readonly bool					kSkipPrologueStory 							= false;

		/// <summary>
		/// Debug builds use this count and release builds use the next one. Save deletes entries
		/// whose index is more than this many below the newest.
		/// </summary>
		public static readonly int					kDevelopmentBuildNumSavesInHistory			= 10;
		
		public static readonly int					kReleaseBuildNumSavesInHistory				= 4;
		
		public static readonly bool					kDisableAllStories							= false;
	}
}
