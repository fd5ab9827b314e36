namespace GameViews.Converse
{
	public static class Constants {
		/// <summary>
		/// Listeners close the conversation view on this event.
		/// </summary>
		public const string kEvent_ConverseViewControllerRequestedExit = "ConverseViewControllerRequestedExit"; // event when they tap a button in a conversation that closes it.
		
	}
}
