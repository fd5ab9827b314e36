namespace Game {

	/// <summary>
	/// The kind of story content being opened, which decides the player state and the ink
	/// variables set for it.
	/// </summary>
	public enum StoryType {
		Prologue,
		Explore,
		Bank,
		Overnight,
		OvernightGenericHotel,
		SleepingRough,
		JourneyDepart,
		JourneyEnRoute,
		EnRouteNewspaper,
		ExistingInProgress,
	}
}
