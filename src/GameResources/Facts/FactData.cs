/*
 * Parses the facts JSON in Awake and, once map data has loaded, builds a map from city to Fact in
 * a continuation of the load task. Top-level keys are city names resolved through Static.mapData.
 * Each value is an array whose entries are a string or a string array. CluesBasedOnFactForCity
 * looks up the city's Fact and returns its new clues.
 */
using UnityEngine;
using System.Collections.Generic;
using GameResources.MapData;
using Newtonsoft.Json.Linq;
using U3D.Threading.Tasks;
using GameData.Clues;

namespace GameResources.Facts
{
	public class FactData : MonoBehaviour, IFactData
	{
		const string kFactDataResourceLocation = "Imported/GameData/facts";

		Task _asyncLoadTask;

		/// <summary>
		/// Starts empty, so lookups made before loading finishes see no facts; the load
		/// continuation then replaces the whole dictionary.
		/// </summary>
		IDictionary<ICityInfo, IFact> _facts = new Dictionary<ICityInfo, IFact>();

		public bool hasFinishedLoading
		{
			get
			{
				return _asyncLoadTask != null && _asyncLoadTask.IsCompleted;
			}
		}

		public Task asyncLoadTask
		{
			get
			{
				return _asyncLoadTask;
			}
		}

		public IFact FactForCity (ICityInfo city)
		{
			return _facts.GetOrDefault (city);
		}

		public IList<Clue> CluesBasedOnFactForCity (ICityInfo city, IList<Clue> existingClues)
		{
			var fact = FactForCity (city);
			if (fact != null) {
				return fact.CluesBasedOnFact (existingClues);
			}

			// Null rather than an empty list when the city has no facts, so callers must check.
			return null;
		}

		void Awake ()
		{
			// The JSON is parsed on the main thread; only resolving the city names waits for the
			// map.
			var factsData = Resources.Load<TextAsset>(kFactDataResourceLocation);
			var factsJSON = Utils.JSON.Deserialise (factsData.text);

			IMapData mapData = FactData.mapData;
			var timer = new Utils.Profiling.Timer ();
			_asyncLoadTask = mapData.asyncLoadTask.ContinueWith (task => {
				// The finished dictionary is assigned in one step, so readers see either the empty
				// one or the complete one.
				_facts = ReadFacts (factsJSON);
			});

			_asyncLoadTask.ContinueInMainThreadWith (task => {
			});
		}

		static IDictionary<ICityInfo, IFact> ReadFacts (JToken factsData)
		{
			var facts = new Dictionary<ICityInfo, IFact> ();

			var factJson = (JObject)factsData;
			foreach (var item in factJson) {
				IList<object> cityFacts = new List<object>();

				var cityName = item.Key;
				// Each key must name a city in the loaded map.
				var city = mapData.cities [cityName];
				var data = item.Value;
				foreach (var cityData in data) {
					var fact = cityData.TryToObject<string>();
					if(fact != null) {
						cityFacts.Add(fact);
					} else {
						// Entries that don't convert to a string are read as a string list.
						var factWithSummary = cityData.TryToObject<IList<string>>();
						cityFacts.Add(factWithSummary.AsReadOnly());
					}
				}

				facts [city] = new Fact (city, cityFacts);
			}

			return facts;
		}

		static IMapData mapData {
			get { return Static.mapData; }

		}

	}
}
