using System;

namespace Game {

	/// <summary>
	/// What a reload or restart of the game should do on the way; the flags combine.
	/// </summary>
	[Flags]
	public enum ReloadFlags {
		SkipPrologue				= 1 << 0,
		IncrementRandomSeed			= 1 << 1,
		ResetRandomSeed				= 1 << 2,
		DisableMultiplayerUploads	= 1 << 3,
	}
}
