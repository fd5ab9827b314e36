/// <summary>
/// Switches for trying things out while developing; all are off in the game as shipped.
/// </summary>
public static class GlobalDefines {
	/// <summary>
	/// Keeps journeys available after they have been taken.
	/// </summary>
	public static readonly bool debugDontUseUpJourneys = false;

	/// <summary>
	/// Lets the player talk to anyone at any time.
	/// </summary>
	public static readonly bool forceConverseAlwaysAvailable = false;
}
