namespace GameViews.Market
{
	public static class Constants {
		/// <summary>
		/// Listeners close the market on this event.
		/// </summary>
		public const string kEvent_MarketRequestedClose = "MarketRequestedClose"; // event when they tap to close the market menu view
		/// <summary>
		/// Listeners switch to the luggage view on this event.
		/// </summary>
		public const string kEvent_BottomNavLuggageChosen = "BottomNavLuggageChosen"; // event when they tap to see the luggage menu view
	}
}
