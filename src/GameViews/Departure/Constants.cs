namespace GameViews.Departure
{
	public static class Constants {
		/// <summary>
		/// Listeners open the luggage menu on this event.
		/// </summary>
		public const string kEvent_DepartureViewControllerRequestedOpenLuggage = "DepartureViewControllerRequestedOpenLuggage"; // event when they tap to see the luggage menu
		/// <summary>
		/// Listeners close the departure menu on this event.
		/// </summary>
		public const string kEvent_DepartureViewControllerRequestedClose = "DepartureViewControllerRequestedClose"; // event when they tap to close the Departure menu

	}
}
