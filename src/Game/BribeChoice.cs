using GameData;

namespace Game {

	/// <summary>
	/// One bribe offered to bring a journey's departure forward: what it costs, the speech that
	/// offers it and the departure it buys.
	/// </summary>
	public class BribeChoice {
		public MoneyValue price {get; set;}
		public string labelText {get; set;}
		public string departureDayString {get; set;}
	}
}
