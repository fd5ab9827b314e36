/*
 * Holds the optional extra-luggage offer of one journey, a price in pounds and the capacity it
 * adds. Both values are read once from JSON in the constructor and only read after that.
 */
using GameData;
using Newtonsoft.Json.Linq;

namespace GameResources.MapData {
	class JourneyExtraLuggageInfo : IJourneyExtraLuggageInfo {
		private MoneyValue _cost;
		private int _extraCapacity;

		public JourneyExtraLuggageInfo(JourneyLuggageInfo owner, JToken extraLuggageData) {
			this._cost = MoneyValue.ForPounds(extraLuggageData["cost"].ToObject<int>());
			this._extraCapacity = extraLuggageData["extraCapacity"].ToObject<int>();
		}

		public MoneyValue cost {
			get {
				return this._cost;
			}
		}

		public int extraCapacity {
			get {
				return this._extraCapacity;
			}
		}
	}
}
