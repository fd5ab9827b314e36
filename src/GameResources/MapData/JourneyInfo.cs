/*
 * Builds one journey from its JSON entry and answers position, timing and condition queries about
 * it. The constructor resolves the start, via and destination cities by name through the owning
 * map, asks the route generator for one inter-city route per leg, and adds up their surface
 * distances. Distance queries walk those legs in order to find the leg that holds a given
 * distance. Day and hour queries read the via cities' day and hour locks. Condition flags come
 * from the extra info's distance and day count and from the global journey data, and unlock state
 * compares against the running game's completion count.
 */
using Game;
using GameData;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace GameResources.MapData {
	internal class JourneyInfo : JourneyInfoBase, IJourneyInfo {
		/// <summary>
		/// Marker for an absent day or hour. ViaCityInfo stores it for both a missing "onDay" and a
		/// missing "hour".
		/// </summary>
		public const int kInvalidHourOfDay = -1;
		public const int kJourneySpeedFast = 500;  // if >= kJourneySpeedFast distance per day, it's fast
		/// <summary>
		/// With a speed at or below this and at least kMinDaysToConsiderSlow days, isSlow is true.
		/// </summary>
		public const int kJourneySpeedSlow = 250;
		public const int kMinDaysToConsiderSlow = 2;
		/// <summary>
		/// isRoughGoing is true when the health effect per day is this much or more below zero.
		/// </summary>
		public const int kHealthCostPerDayOfRoughJourney = 320;


		private MapData _owner;

		private string _name;

		private ICityInfo _startCity;
		private ICityInfo _destinationCity;

		private List<IViaCityInfo> _viaCities;

		private float _surfaceDistance;
		private List<InterCityRoute> _interCityRoutes;

		private string _timetableVariable;
		private IJourneyExtraInfo _info;

		// untold
		private bool _unspecificRouteName = false;
		private int _numCompletionsNeededToUnlock = 0;
		private string _unlockVariable;
		private string _lockVariable;
		private string _listedInTimetableVariable;
		private string _bribeFreeVariable;
		private string _makeFreeVariable;

		// playData
		private string _storyKnot;
		private string _departKnot;

		// text-generation
		private Dictionary<string, string> _substituteWords;

		// newspaper
		private bool _providesNewspaper;

		// condition constants
		private readonly MoneyValue kCheapPricePerDay = MoneyValue.ForPounds(40);
		private readonly MoneyValue kExpensivePricePerDay = MoneyValue.ForPounds(100);


		/// <summary>
		/// _owner must be set first, because this.cities reads the city table through mapData. A
		/// missing "from", "to" or "playData" key fails here, since the value is read with the
		/// JObject indexer and then ToObject.
		/// </summary>
		public JourneyInfo(MapData owner, string name, JToken journeyData, RouteGenerator routeGenerator) {
			this._owner = owner;
			this._name = name;

			string fromString = journeyData["from"].ToObject<string>();
			this._startCity = this.cities[fromString];
			string toString = journeyData["to"].ToObject<string>();
			this._destinationCity = this.cities[toString];

			JToken viaArray = journeyData["via"];
			this._viaCities = new List<IViaCityInfo>();
			// "via" is optional. Without it the journey has exactly one leg, from start to
			// destination.
			if (viaArray != null) {
				foreach (JToken viaCityData in viaArray) {
					this._viaCities.Add(new ViaCityInfo(this, viaCityData));
				}
			}

			this._surfaceDistance = 0;
			this._interCityRoutes = new List<InterCityRoute>();
			// Runs viaCities.Count + 1 times, once per leg, so there is always at least one route.
			// For example, with via cities A and B and leg lengths 100, 200 and 50, the legs are
			// start→A, A→B and B→destination. A records 100, B records 300, and the total is 350.
			for (int index = 0; index <= this.viaCities.Count; ++index) {
				ICityInfo fromCity = index > 0 ? this.viaCities[index - 1].viaCity : this.startCity;
				ICityInfo toCity = index < this.viaCities.Count ? this.viaCities[index].viaCity : this.destinationCity;

				InterCityRoute interCityRoute = routeGenerator.GenerateRouteBetweenCities(fromCity, toCity);
				this._interCityRoutes.Add(interCityRoute);

				this._surfaceDistance += interCityRoute.surfaceDistance;
				if (index < this.viaCities.Count) {
					ViaCityInfo viaCity = (ViaCityInfo)this._viaCities[index];
					// Stores the cumulative distance from the start city to this via city, not the
					// length of one leg.
					viaCity.surfaceDistance = this._surfaceDistance;
				}
			}

			JToken timetableVariableToken = journeyData["timetable-variable"];
			// Null when the key is absent.
			this._timetableVariable = timetableVariableToken?.ToObject<string>();
			JToken infoToken = journeyData["info"];
			this._info = new JourneyExtraInfo(this, infoToken);

			this._unspecificRouteName = journeyData.ChildAsObject<bool>("unspecific-route-name");
			this._numCompletionsNeededToUnlock = journeyData.ChildAsObject<int>("completionsRequired");
			this._unlockVariable = journeyData.ChildAsObject<string>("unlock-variable");
			this._lockVariable = journeyData.ChildAsObject<string>("lock-variable");
			this._listedInTimetableVariable = journeyData.ChildAsObject<string>("timetable-variable");
			this._bribeFreeVariable = journeyData.ChildAsObject<string>("no-bribe-required-variable");
			this._makeFreeVariable = journeyData.ChildAsObject<string>("free-ticket-variable");

			JObject playData = (JObject)journeyData["playData"];
			this._storyKnot = playData["player-knot"].ToObject<string>();
			this._departKnot = playData["depart-knot"].ToObject<string>();

			JToken substituteWordsData = journeyData["text-generation"];
			this._substituteWords = substituteWordsData?.ToObject<Dictionary<string, string>>();

			JToken lacksNewspaperData = journeyData["lacksNewspaper"];
			// The `!` is lifted over bool?, so a missing "lacksNewspaper" gives null and then
			// true. A present true gives false.
			this._providesNewspaper = !lacksNewspaperData?.ToObject<bool>() ?? true;
		}


		public IMapData mapData {
			get {
				return this._owner;
			}
		}

		public string name {
			get {
				return this._name;
			}
		}

		public string routeName {
			get {
				return this.info.name;
			}
		}

		public string displayName {
			get {
				return this.info.name;
			}
		}

		public override ICityInfo startCity {
			get {
				return this._startCity;
			}
		}

		public override ICityInfo destinationCity {
			get {
				return this._destinationCity;
			}
		}

		public ReadOnlyCollection<IViaCityInfo> viaCities {
			get {
				return this._viaCities.AsReadOnly();
			}
		}

		/// <summary>
		/// Builds a new list on each call: the start city, then each via city in order, then the
		/// destination.
		/// </summary>
		public ReadOnlyCollection<ICityInfo> citiesOnJourney {
			get {
				List<ICityInfo> citiesOnJourney = new List<ICityInfo>();
				citiesOnJourney.Add(this.startCity);
				foreach (IViaCityInfo viaCity in this.viaCities) {
					citiesOnJourney.Add(viaCity.viaCity);
				}
				citiesOnJourney.Add(this.destinationCity);
				return citiesOnJourney.AsReadOnly();
			}
		}


		public string timetableVariable {
			get {
				return this._timetableVariable;
			}
		}

		public IJourneyExtraInfo info {
			get {
				return this._info;
			}
		}

		public float surfaceDistance {
			get {
				return this._surfaceDistance;
			}
		}

		/// <summary>
		/// Finds the leg that holds the distance, then asks that route for the point at the offset
		/// inside it.
		/// </summary>
		public Vector2 GetCoordinatesAtDistance(float distance) {
			InterCityRoute interCityRoute;
			float distanceWithinRoute = this.CalcInterCityRouteAtDistance(distance, out interCityRoute);

			return interCityRoute.GetCoordinatesAtDistance(distanceWithinRoute);
		}

		/// <summary>
		/// The start city gives 0 and the destination gives the full distance. Any other city adds
		/// up leg lengths until a leg ends at that city. With legs 100 and 200, a via city at the
		/// end of the first leg gives 100. A city that is not on the journey gives float.MaxValue.
		/// </summary>
		public float DistanceRequiredToHit(ICityInfo city) {
			if (city == this.startCity) {
				return 0;
			}

			if (city == this.destinationCity) {
				return this.surfaceDistance;
			}

			float distance = 0;
			foreach (InterCityRoute interCityRoute in this.interCityRoutes) {
				float routeDistance = interCityRoute.surfaceDistance;
				distance += routeDistance;

				if (interCityRoute.endCity == city) {
					return Mathf.Min(distance, this.surfaceDistance);
				}
			}
			return float.MaxValue;
		}

		public float HeadingDirectionAtDistance(float distance) {
			InterCityRoute interCityRoute;
			float distanceWithinRoute = this.CalcInterCityRouteAtDistance(distance, out interCityRoute);

			return interCityRoute.HeadingDirectionAtDistance(distanceWithinRoute);
		}

		public ReadOnlyCollection<InterCityRoute> interCityRoutes {
			get {
				return this._interCityRoutes.AsReadOnly();
			}
		}

		/// <summary>
		/// Joins each leg's sections in leg order into a new list on each call.
		/// </summary>
		public IEnumerable<RouteSectionData> routeSectionDatas {
			get {
				IList<RouteSectionData> routeSectionDatas = new List<RouteSectionData>();
				foreach (InterCityRoute interCityRoute in this.interCityRoutes) {
					routeSectionDatas.AddRange(interCityRoute.routeSectionDatas);
				}
				return routeSectionDatas;
			}
		}

		/// <summary>
		/// The first via city locked to that day wins. Days with no via city use the default story
		/// time.
		/// </summary>
		public Utils.Time TimeOfContentOnDay(int dayNumber) {
			foreach (IViaCityInfo viaCity in this.viaCities) {
				if (viaCity.onDay == dayNumber) {
					return Utils.Time.ForHours(viaCity.hourOfDay);
				}
			}

			return GameData.Constants.kJourneyDefaultStoryTime;
		}
		/// <summary>
		/// Via cities are checked before the destination, so a via city locked to the last day is
		/// returned instead of the destination.
		/// </summary>
		public ICityInfo CityToHitOnDay(int dayNumber) {
			foreach (IViaCityInfo viaCity in this.viaCities) {
				if(viaCity.onDay == dayNumber) {
					return viaCity.viaCity;
				}
			}
			// It's not a requirement that the destination city has a viaCity timelock defined, for example it could be defined by scripts in acts.
			if(this.info.numberOfDays == dayNumber) {
				return this.destinationCity;
			}
			// returning null as there's no requirement to hit a city on any day
			return null;
		}
		/// <summary>
		/// Returns days plus hours for the first via city that matches and has a set hour, for
		/// example day 2 and hour 14 give 2 days 14 hours. Time.minValue means no lock was found.
		/// </summary>
		public Utils.Time TimeToHitCityFromJourneyStart(ICityInfo city) {
			foreach (IViaCityInfo viaCity in this.viaCities) {
				if(viaCity.viaCity == city) {
					int numDays = viaCity.onDay;
					int hour = viaCity.hourOfDay;
					if(hour != JourneyInfo.kInvalidHourOfDay) {
						return Utils.Time.ForDays(numDays) + Utils.Time.ForHours(hour);
					}
				}
			}
			// Error, no timelock found
			return Utils.Time.minValue;
		}

		/// <summary>
		/// True only when the route-name flag is set and the journey is clued.
		/// </summary>
		public bool unspecificallyNamed {
			get {
				return this._unspecificRouteName && !this.notClued;
			}
		}
		/// <summary>
		/// A journey counts as not clued when it needs an unlock variable or needs more completions
		/// than the player has.
		/// </summary>
		public bool notClued {
			get {
				return this.unlockVariable != null || !this.existsInPlaythrough;
			}
		}
		public int numCompletionsNeededToUnlock {
			get {
				return this._numCompletionsNeededToUnlock;
			}
		}
		public bool existsInPlaythrough {
			get {
				IGame game = Game.Static.game;
				// With no running game the count is taken as 0, so only journeys that need 0
				// completions exist.
				return this.numCompletionsNeededToUnlock <= (game != null ? game.numberOfCompletions : 0);
			}
		}
		public string unlockVariable {
			get {
				return this._unlockVariable;
			}
		}
		public string lockVariable {
			get {
				return this._lockVariable;
			}
		}
		public string listedInTimetableVariable {
			get {
				return this._listedInTimetableVariable;
			}
		}
		public string bribeFreeVariable {
			get {
				return this._bribeFreeVariable;
			}
		}
		public string makeFreeVariable {
			get {
				return this._makeFreeVariable;
			}
		}

		public string storyKnot {
			get {
				return this._storyKnot;
			}
		}
		public string departKnot {
			get {
				return this._departKnot;
			}
		}

		public bool providesNewspaper {
			get {
				return this._providesNewspaper;
			}
		}

		// conditions
		public int speed {
			// Integer division of distance by days, so numberOfDays must not be zero. For example,
			// 1200 over 3 days gives 400, which is neither fast nor slow.
			get {
				return this.info.distance / this.info.numberOfDays;
			}
		}
		public bool isFast {
			get {
				return this.speed >= JourneyInfo.kJourneySpeedFast;
			}
		}
		public bool isSlow {
			get {
				// For example, 500 over 2 days gives 250, which is slow. 200 over 1 day is not
				// slow, because the journey is shorter than kMinDaysToConsiderSlow.
				return this.speed <= JourneyInfo.kJourneySpeedSlow
					&& this.info.numberOfDays >= JourneyInfo.kMinDaysToConsiderSlow;
			}
		}
		public bool hasLimitedLuggage {
			get {
				return this.info.luggage.hasLimitedLuggage;
			}
		}
		public bool isRoughGoing {
			get {
				int health = GameData.Static.journeyData.HealthEffectPerDayOfJourney(this);
				// Health costs are negative, so an effect of -320 or lower per day counts as
				// rough.
				return -1 * health >= JourneyInfo.kHealthCostPerDayOfRoughJourney;
			}
		}
		public bool isCustom {
			get {
				return false;
			}
		}
		public MoneyValue pricePerDay {
			get {
				// For example, a £300 ticket over 3 days gives £100 per day, which makes the
				// journey expensive. At £40 or less per day it is cheap.
				return GameData.Static.journeyData.CostOfTicketForJourney(this) / this.info.numberOfDays;
			}
		}
		public bool isCheap {
			get {
				return this.pricePerDay <= this.kCheapPricePerDay;
			}
		}
		public bool isExpensive {
			get {
				return this.pricePerDay >= this.kExpensivePricePerDay;
			}
		}


		/// <summary>
		/// Returns the mapped word from "text-generation" when there is one. Otherwise it returns
		/// the input unchanged.
		/// </summary>
		public string SubstituteWord(string substitutedWord) {
			if (this._substituteWords != null) {
				string substituteWord = this._substituteWords.GetOrDefault(substitutedWord);
				if(substituteWord != null) {
					return substituteWord;
				}
			}
			return substitutedWord;
		}


		/// <summary>
		/// Joins each leg's route points in leg order into a new list.
		/// </summary>
		public IList<Vector2> journeyPoints {
			get {
				IList<Vector2> points = new List<Vector2>();

				foreach (InterCityRoute interCityRoute in this.interCityRoutes) {
					points.AddRange(interCityRoute.routePoints);
				}

				return points;
			}
		}

		public Utils.ReadOnlyDictionary<string, ICityInfo> cities {
			get {
				return this.mapData.cities;
			}
		}

		/// <summary>
		/// Returns the first leg whose cumulative end reaches the distance, and the offset inside
		/// it clamped to that leg's length. With legs 100 and 200, a distance of 150 gives the
		/// second leg at 50. Exactly 100 gives the first leg at 100. A negative distance gives the
		/// first leg at 0.
		/// </summary>
		float CalcInterCityRouteAtDistance(float distance, out InterCityRoute interCityRoute) {
			float totalDistance = 0f;

			foreach (InterCityRoute route in this.interCityRoutes) {
				float surfaceDistance = route.surfaceDistance;
				float endTotalDistance = totalDistance + surfaceDistance;
				if (endTotalDistance >= distance) {
					interCityRoute = route;
					return Mathf.Clamp(distance - totalDistance, 0, route.surfaceDistance);
				}
				else {
					totalDistance = endTotalDistance;
				}
			}
			// time to load after the whole journey is over, start at the final points
			interCityRoute = this.interCityRoutes[this.interCityRoutes.Count - 1];
			return interCityRoute.surfaceDistance;
		}
	}
}
