namespace GameViews.Luggage
{
	public static class Constants {
		/// <summary>
		/// Listeners close the luggage menu on this event.
		/// </summary>
		public const string kEvent_LuggageViewControllerRequestedClose = "LuggageViewControllerRequestedClose"; // event when they tap to close the luggage menu view

	}
}
