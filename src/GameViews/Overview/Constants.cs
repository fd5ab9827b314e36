namespace GameViews.Overview
{
	public static class Constants {
		/// <summary>
		/// Listeners close the map overview on this event.
		/// </summary>
		public const string kEvent_OverviewViewControllerRequestsClose = "OverviewViewControllerRequestsClose"; // event when they tap to close the map overview
    }
}
