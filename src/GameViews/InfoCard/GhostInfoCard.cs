/*
 * Info card that only carries a multiplayer ghost for GhostCardView to display.
 */
using GameData.Multiplayer;

namespace GameViews.InfoCard
{
	public class GhostInfoCard : InfoCard
	{
		internal GhostInfoCard(Ghost ghost)
		{
			this.ghost = ghost;
		}


		public Ghost ghost { get; private set; }
	}
}
