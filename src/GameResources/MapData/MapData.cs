/*
 * Unity component that loads the map and route JSON from Resources and builds the lookup tables
 * for tags, transport types, journey types, cities, journeys and journey sets. Awake reads the
 * text assets, then parses and builds everything on a background task. Until that task completes,
 * the collection fields stay null and every property that wraps them cannot be used, so callers
 * check hasFinishedLoading or wait on asyncLoadTask. The lookup methods scan these tables linearly
 * and return the first match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Approx = Utils.Approx;


namespace GameResources.MapData {
	public class MapData : MonoBehaviour, IMapData {

		public GameViews.Globe.GradientMap gradientMap;

		/// <summary>
		/// Resources paths, given without a file extension.
		/// </summary>
		private const string mapDataResourceLocation = "Imported/GameData/mapdata";
		private const string routeDataResourceLocation = "Imported/GameData/routedata";

		private Tags _tags;

		private Dictionary<string, ReadOnlyCollection<string>> _transportCategories;
		private Dictionary<string, ReadOnlyCollection<string>> _transportMediums;
		private Dictionary<string, ReadOnlyCollection<string>> _transportSizes;

		private Dictionary<string, IJourneyTypeInfo> _journeyTypes;

		private Dictionary<string, ICityInfo> _cities;

		private Dictionary<string, IJourneyInfo> _journeys;
		/// <summary>
		/// A list copy of the journey dictionary's values, made once after loading.
		/// </summary>
		private List<IJourneyInfo> _allJourneys;
		/// <summary>
		/// Maps each journey-set name to the journeys in that set.
		/// </summary>
		private Dictionary<string, ReadOnlyCollection<IJourneyInfo>> _journeysForJourneySets;

		private U3D.Threading.Tasks.Task _asyncLoadTask;


		public MapData() {
		}


		/// <summary>
		/// False before Awake has started the task as well as while it runs.
		/// </summary>
		public bool hasFinishedLoading {
			get {
				return this._asyncLoadTask != null && this._asyncLoadTask.IsCompleted;
			}
		}

		public U3D.Threading.Tasks.Task asyncLoadTask {
			get {
				return this._asyncLoadTask;
			}
		}

		public ITags tags {
			get {
				return this._tags;
			}
		}

		public Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportCategories {
			get {
				return this._transportCategories.AsReadOnly();
			}
		}

		public Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportMediums {
			get {
				return this._transportMediums.AsReadOnly();
			}
		}

		public Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> transportSizes {
			get {
				return this._transportSizes.AsReadOnly();
			}
		}

		public Utils.ReadOnlyDictionary<string, IJourneyTypeInfo> journeyTypes {
			get {
				return this._journeyTypes.AsReadOnly();
			}
		}

		public Utils.ReadOnlyDictionary<string, ICityInfo> cities {
			get {
				return this._cities.AsReadOnly();
			}
		}

		public Utils.ReadOnlyDictionary<string, IJourneyInfo> journeys {
			get {
				return this._journeys.AsReadOnly();
			}
		}

		public ReadOnlyCollection<IJourneyInfo> allJourneys {
			get {
				return this._allJourneys.AsReadOnly();
			}
		}

		public Utils.ReadOnlyDictionary<string, System.Collections.ObjectModel.ReadOnlyCollection<IJourneyInfo>> journeysForJourneySets {
			get {
				return this._journeysForJourneySets.AsReadOnly();
			}
		}


		public IJourneyTypeInfo JourneyTypeForCondition(string condition) {
			return this.journeyTypes.GetOrDefault(condition);
		}

		/// <summary>
		/// Returns the first category whose list contains the type, in the dictionary's enumeration
		/// order, or null when none does. The same pattern is used for mediums and sizes.
		/// </summary>
		public string TransportCategoryFromTransportType(string transportType) {
			foreach (string category in this.transportCategories.Keys) {
				if (this.transportCategories[category].Contains(transportType)) {
					return category;
				}
			}
			return null;
		}

		public string TransportMediumFromTransportType(string transportType) {
			foreach (string medium in this.transportMediums.Keys) {
				if (this.transportMediums[medium].Contains(transportType)) {
					return medium;
				}
			}
			return null;
		}

		/// <summary>
		/// Only the "huge" and "small" keys map to a size. A type listed under any other key, or
		/// under none, gives Normal.
		/// </summary>
		public TransportSize TransportSizeFromTransportType(string transportType) {
			foreach (string size in this.transportSizes.Keys) {
				if (this.transportSizes[size].Contains(transportType)) {
					if (size == "huge") {
						return TransportSize.Huge;
					}
					if (size == "small") {
						return TransportSize.Small;
					}
				}
			}
			return TransportSize.Normal;
		}

		/// <summary>
		/// Section names must match in count and in order. The first journey in dictionary order
		/// that matches is returned, or null when none does.
		/// </summary>
		public IJourneyInfo FindJourneyWhichFollowsRouteSections(IEnumerable<string> routeSectionNames) {
			foreach (IJourneyInfo journey in this.journeys.Values) {
				IEnumerable<string> journeyRouteSectionNames = from data in journey.routeSectionDatas select data.routeSectionName;
				if (journeyRouteSectionNames.SequenceEqual(routeSectionNames)) {
					return journey;
				}
			}
			return null;
		}

		public ICityInfo FindCityAtLocation(Vector2 location) {
			foreach (ICityInfo city in cities.Values) {
				// Both points are widened to Vector3 with z = 0, so only x and y decide the
				// approximate match.
				if (Approx.Equals((Vector3)city.location, (Vector3)location))
				{
					return city;
				}
			}
			return null;
		}

		/// <summary>
		/// Resources.Load runs here on the main thread, and only the plain text is passed into the
		/// background task.
		/// </summary>
		public void Awake() {
			Utils.Profiling.Timer setupTimer = new Utils.Profiling.Timer();

			TextAsset mapDataAsset = Resources.Load<TextAsset>(mapDataResourceLocation);
			string mapDataJsonText = mapDataAsset.text;

			TextAsset routeDataAsset = Resources.Load<TextAsset>(routeDataResourceLocation);
			string routeDataJsonText = routeDataAsset.text;

			this._asyncLoadTask = U3D.Threading.Tasks.Task.Run(() => {
				Newtonsoft.Json.Linq.JToken mapDataRoot = Utils.JSON.Deserialise(mapDataJsonText);
				Newtonsoft.Json.Linq.JToken routeDataRoot = Utils.JSON.Deserialise(routeDataJsonText);

				this._tags = new Tags(mapDataRoot["tags"]);
				this._transportCategories = ReadDictionary(mapDataRoot["transportCategories"]);
				this._transportMediums = ReadDictionary(mapDataRoot["transportMediums"]);
				this._transportSizes = ReadDictionary(mapDataRoot["transportSizes"]);
				this._journeyTypes = ReadJourneyTypes(mapDataRoot["journeyTypes"]);
				// Cities must be assigned before ReadJourneys, because JourneyInfo and ViaCityInfo
				// resolve city names through this.cities.
				this._cities = ReadCities(mapDataRoot["cities"]);
				this._journeys = ReadJourneys(mapDataRoot["journeys"], this.cities, routeDataRoot);

				this._allJourneys = new List<IJourneyInfo>(this.journeys.Values);
				// This needs _allJourneys, which is filled on the line above.
				this._journeysForJourneySets = this.BuildJourneySetDictionary();
			});
			this._asyncLoadTask.ContinueInMainThreadWith((task) => {
			});
		}

		RouteGenerator CreateRouteGenerator(Utils.ReadOnlyDictionary<string, ICityInfo> cities, Newtonsoft.Json.Linq.JToken routeData) {
			return new RouteGenerator(routeData, cities);
		}

		static Dictionary<string, ReadOnlyCollection<string>> ReadDictionary(Newtonsoft.Json.Linq.JToken rootToken) {
			// Each JSON value must be an array of strings.
			Dictionary<string, ReadOnlyCollection<string>> dictionary = rootToken.ToObject<Dictionary<string, ReadOnlyCollection<string>>>();
			return dictionary;
		}

		Dictionary<string, IJourneyTypeInfo> ReadJourneyTypes(Newtonsoft.Json.Linq.JToken journeyTypesData) {
			Newtonsoft.Json.Linq.JObject journeyTypesObject = journeyTypesData as Newtonsoft.Json.Linq.JObject;
			Dictionary<string, IJourneyTypeInfo> journeyTypes = new Dictionary<string, IJourneyTypeInfo>();
			foreach (var property in journeyTypesObject) {
				journeyTypes[property.Key] = new JourneyTypeInfo(property.Key, property.Value);
			}
			return journeyTypes;
		}

		Dictionary<string, ICityInfo> ReadCities(Newtonsoft.Json.Linq.JToken citiesData) {
			Newtonsoft.Json.Linq.JObject citiesObject = citiesData as Newtonsoft.Json.Linq.JObject;
			Dictionary<string, ICityInfo> cities = new Dictionary<string, ICityInfo>();
			foreach (var property in citiesObject) {
				cities[property.Key] = new CityInfo(this, property.Key, property.Value);
			}
			return cities;
		}

		/// <summary>
		/// One RouteGenerator is shared by all journeys. Each journey is keyed by its JSON property
		/// name and added as an outbound journey of its start city.
		/// </summary>
		Dictionary<string, IJourneyInfo> ReadJourneys(Newtonsoft.Json.Linq.JToken journeysData, Utils.ReadOnlyDictionary<string, ICityInfo> cities, Newtonsoft.Json.Linq.JToken routeData) {
			Newtonsoft.Json.Linq.JObject journeyObject = journeysData as Newtonsoft.Json.Linq.JObject;
			RouteGenerator routeGenerator = this.CreateRouteGenerator(cities, routeData);
			Dictionary<string, IJourneyInfo> journeys = new Dictionary<string, IJourneyInfo>();
			foreach (var property in journeyObject) {
				string name = property.Key;
				IJourneyInfo journey = new JourneyInfo(this, name, property.Value, routeGenerator);
				journeys[journey.name] = journey;

				CityInfo startCity = journey.startCity as CityInfo;
				startCity.AddOutboundJourney(journey);
			}
			return journeys;
		}

		/// <summary>
		/// Journeys with no journey set are left out. Inside a set, journeys keep their order in
		/// _allJourneys.
		/// </summary>
		Dictionary<string, ReadOnlyCollection<IJourneyInfo>> BuildJourneySetDictionary() {
			Dictionary<string, IList<IJourneyInfo>> journeysSets = new Dictionary<string, IList<IJourneyInfo>>();

			foreach (IJourneyInfo journey in this.allJourneys) {
				string set = journey.info.journeySet;
				if (set != null) {
					if (!journeysSets.ContainsKey(set)) {
						journeysSets[set] = new List<IJourneyInfo>();
					}
					journeysSets[set].Add(journey);
				}
			}

			Dictionary<string, ReadOnlyCollection<IJourneyInfo>> journeySets = new Dictionary<string, ReadOnlyCollection<IJourneyInfo>>();
			foreach (var journeySetPair in journeysSets) {
				journeySets[journeySetPair.Key] = new ReadOnlyCollection<IJourneyInfo>(journeySetPair.Value);
			}
			return journeySets;
		}
	}
}
