/*
 * Reads a journey's luggage allowance from JSON: its base slots, how many times it can be
 * increased, and the extra-luggage offer that each increase uses.
 */
using Newtonsoft.Json.Linq;

namespace GameResources.MapData {
	class JourneyLuggageInfo : IJourneyLuggageInfo {
		public const int kLimitedLuggageSlotsValue = 3;


		private int _luggageSlots;
		private int _maxIncreases;
		private IJourneyExtraLuggageInfo _extraLuggage;

		public JourneyLuggageInfo(JourneyExtraInfo owner, JToken luggageInfoToken) {
			this._luggageSlots = luggageInfoToken["luggageSlots"].ToObject<int>();
			this._maxIncreases = luggageInfoToken["maxIncreases"].ToObject<int>();
			this._extraLuggage = new JourneyExtraLuggageInfo(this, luggageInfoToken["extraLuggage"]);
		}


		public int luggageSlots {
			get {
				return this._luggageSlots;
			}
		}
		public int maxIncreases {
			get {
				return this._maxIncreases;
			}
		}
		public IJourneyExtraLuggageInfo extraLuggage {
			get {
				return this._extraLuggage;
			}
		}

		public bool hasLimitedLuggage {
			get {
				// The most capacity reachable is the base slots plus increases times extra
				// capacity. For example, 2 + 1×1 = 3 is limited, but 2 + 2×1 = 4 is not.
				return (this.luggageSlots + (this.maxIncreases * this.extraLuggage.extraCapacity)) <= kLimitedLuggageSlotsValue;
			}
		}
	}
}
