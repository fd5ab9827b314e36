/*
 * Describes one intermediate stop on a journey. The city name is resolved through the owning
 * journey's city table, so that owner must already know its map. "onDay" and "hour" are optional
 * and become kInvalidHourOfDay (-1) when absent. JourneyInfo's constructor then sets
 * surfaceDistance to the cumulative distance from the start city to this stop.
 */
using Newtonsoft.Json.Linq;

namespace GameResources.MapData {
	class ViaCityInfo : IViaCityInfo {
		private JourneyInfo _owner;

		private ICityInfo _viaCity;
		private int _onDay;
		private int _hourOfDay;

		private float _surfaceDistance;


		public ViaCityInfo(JourneyInfo owner, JToken viaCityData) {
			this._owner = owner;
			string cityName = viaCityData["viaCity"].ToObject<string>();
			this._viaCity = this.cities[cityName];
			JToken onDayToken = viaCityData["onDay"];
			// A missing day is stored as -1, so this stop matches no query for a day of 0 or more.
			this._onDay = onDayToken?.ToObject<int>() ?? JourneyInfo.kInvalidHourOfDay;
			JToken hourToken = viaCityData["hour"];
			this._hourOfDay = hourToken?.ToObject<int>() ?? JourneyInfo.kInvalidHourOfDay;
		}


		public ICityInfo viaCity {
			get {
				return this._viaCity;
			}
		}
		public int onDay {
			get {
				return this._onDay;
			}
		}
		public int hourOfDay {
			get {
				return this._hourOfDay;
			}
		}
		public float surfaceDistance {
			get {
				return this._surfaceDistance;
			}
			set {
				this._surfaceDistance = value;
			}
		}

		public Utils.ReadOnlyDictionary<string, ICityInfo> cities {
			get {
				return this._owner.cities;
			}
		}
	}
}
