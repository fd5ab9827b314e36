/*
 * Info card wrapping one clue. Marking it viewed clears the clue's new flag, and two cards are
 * equal when they hold the same clue, with the hash taken from that clue.
 */
using GameData.Clues;

namespace GameViews.InfoCard
{
	public class ClueInfoCard : InfoCard
	{
		internal ClueInfoCard(Clue clue)
		{
			this.clue = clue;
		}


		public Clue clue { get; private set; }


		public override void SetHasBeenViewed()
		{
			clue.isNew = false;
		}


		public override bool Equals(object other)
		{
			var otherClueCard = other as ClueInfoCard;
			if (otherClueCard == null) return false;
			
			return (clue == otherClueCard.clue);
		}


		public override int GetHashCode()
		{
			return clue.GetHashCode();
		}
	}
}
