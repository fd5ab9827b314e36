/*
 * Creates and indexes one view city for each map city. Start instantiates cityPrefab for every
 * entry in the map data, parents it here keeping its local transform, and registers it by city
 * name. Lookups made before Start return null. The showCities flag pushes visibility to the cities
 * that game data lists as visible.
 */
namespace GameViews.Globe.Impl
{
	using UnityEngine;
	using GameResources.MapData;
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections.ObjectModel;
	
	public class CityManager : MonoBehaviour, ICityManager
	{
		#region Unity fields
		public GradientMap gradientMap;
		public GameData.Clock gameClock;
		public Transform cityPrefab;
		#endregion Unity fields
		
		#region Private variables
		private bool _showCities = true;
		private Dictionary<string, IMutableCity> _cities = new Dictionary<string, IMutableCity>();
		#endregion Private variables
		
		#region Public methods
		public IMutableCity GetCity(ICityInfo cityInfo)
		{
			string cityName = cityInfo.name;
			return GetCityWithName(cityName);
		}
		
		public IMutableCity GetCityWithName(string name)
		{
			IMutableCity city;
			// TryGetValue leaves city null when the name is absent, so unknown names return null.
			_cities.TryGetValue(name, out city);
			return city;
		}
		
		public IMutableCity FindCityAtLocation(Vector2 location)
		{
			ICityInfo cityInfo = mapData.FindCityAtLocation(location);
			if (cityInfo != null) {
				return GetCity(cityInfo);
			}
			return null;
		}
		#endregion Public methods
		
		#region Public properties
		public bool showCities {
			get {
				return _showCities;
			}
			set {
				if (value != _showCities) {
					ReadOnlyCollection<ICityInfo> visibleCityInfos = gameData.cities.visibleCities;
					// Only cities whose info is in the visible list change; all others keep their
					// current showCity.
					IEnumerable<IMutableCity> citiesToChange = mutableCities.Values.Where(city => visibleCityInfos.Contains(city.cityInfo));
					foreach (IMutableCity city in citiesToChange) {
						city.showCity = value;
					}
				}
				// Stored even when unchanged; a city that becomes visible later is not updated by
				// this setter.
				_showCities = value;
			}
		}
		
		public IDictionary<string, ICity> cities {
			get {
				// Builds a fresh copy on every access, so read it once rather than inside a loop.
				Dictionary<string, ICity> citiesCopy = new Dictionary<string, ICity>();
				foreach (KeyValuePair<string, IMutableCity> pair in _cities) {
					citiesCopy.Add(pair.Key, pair.Value);
				}
				return citiesCopy.AsReadOnly();
			}
		}
		
		public IDictionary<string, IMutableCity> mutableCities {
			get {
				return _cities.AsReadOnly();
			}
		}
		#endregion Public properties
		
		#region Unity methods
		// Awake is called when the script instance is being loaded.
		private void Awake()
		{

		}
	
		// Start is called just before any of the Update methods is called the first time.
		private void Start()
		{
			foreach(var pair in mapData.cities) {
				ICityInfo cityInfo = pair.Value;
				Transform cityObj = Instantiate(cityPrefab) as Transform;
				TransformExtensions.SetParentKeepingLocalTransform(cityObj.GetComponent<City>().transform, transform);
				cityObj.name = cityInfo.name;
				City city = cityObj.GetComponent<City>();
				city.owner = this;
				city.cityInfo = cityInfo;
				// Keyed by name, so if two map cities share a name only the later one stays
				// registered.
				_cities[cityInfo.name] = city;
			}
		}
		#endregion Unity methods
		
		#region Dependencies
		private static GameData.IGameData gameData {
			get {
				return GameData.Static.gameData;
			}
		}
		
		private static IMapData mapData {
			get {
				return GameResources.Static.mapData;
			}
		}
		#endregion Dependencies
	}
}
