namespace GameViews.Credits
{
	public static class Constants {
		/// <summary>
		/// Listeners close the credits on this event.
		/// </summary>
		public const string kEvent_CreditsRequestedClose = "CreditsRequestedClose"; // event when they tap to close the Credits
		
	}
}
