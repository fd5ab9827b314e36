/*
 * Loads a JSON asset map once in Awake and answers lookups from it: image placements for cities
 * and transports, transport icon sprites, gradient names, and which audioscape plays for a city or
 * transport. City names are first redirected through locationDuplicates so duplicates share art.
 * Audioscape choice tries explicit name lists, then a regional or category mapping, then a fixed
 * fallback name. Icon sprites are loaded from Resources on first request and cached by icon name.
 */
using System;
using System.Collections.Generic;
using GameResources.MapData;
using Newtonsoft.Json.Linq;
using UnityEngine;
using JSON = Utils.JSON;
using Random = UnityEngine.Random;

namespace GameResources {
	/// <summary>
	/// Thrown by ImagePlacementForTransport when the transport name has no image entry.
	/// </summary>
	class TransportImageNotFoundException : Exception {
		public TransportImageNotFoundException(string message) : base(message) { }
	}

	public class AssetData : MonoBehaviour, IAssetData {
		private const string assetDataResourceLocation = "Imported/GameData/assetdata";

		private IDictionary<string, string> _transportImages;
		private IDictionary<string, string> _transportIcons;
		private IDictionary<string, string> _gradients;
		private IDictionary<string, string> _audioscapesCitiesRegional;
		private IDictionary<string, IList<string>> _audioscapesCitiesSpecific;
		private IDictionary<string, string> _audioscapesTransportCategories;
		private IDictionary<string, IList<string>> _audioscapesTransportSpecific;
		private IDictionary<string, string> _locationDuplicates;

		private IDictionary<string, Sprite> _transportIconCache = new Dictionary<string, Sprite>();

		#region IAssetData interface

		private static IImagePlacements imagePlacements => Static.imagePlacements;

		public LandmarkImageData ImagePlacementForCity(string cityName) {
			// Duplicate locations use another city's artwork, so the placement is looked up by
			// that art name.
			cityName = ArtNameForCity(cityName);
			var placement = imagePlacements.GetLandmarkPlacement(cityName);

			return placement;
		}

		public TransportImageData ImagePlacementForTransport(string transportName) {
			string spriteName;
			try {
				spriteName = _transportImages[transportName];
			} catch (KeyNotFoundException) {
				// Replaces the dictionary exception so the message carries the transport name.
				throw new TransportImageNotFoundException("Could not find image for transport with name: " +
															  transportName);
			}
			var placement = imagePlacements.GetTransportPlacement(spriteName);
			return placement;
		}

		public Sprite IconForTransport(string transportName) {
			// "none" returns null; any other unknown name lets KeyNotFoundException propagate.
			if (transportName != "none") {
				string iconName;

				try {
					iconName = _transportIcons[transportName];
				} catch (KeyNotFoundException) {
					throw;
				}

				// Icons load as their double-resolution variant: an icon name X becomes X@2x.
				iconName += "@2x";

				Sprite icon;
				if ( !_transportIconCache.TryGetValue(iconName, out icon) )
				{
					var iconPath = Utils.Resource.PathCombine("Transport-Icons", iconName);
					icon = Resources.Load<Sprite>(iconPath);
					_transportIconCache[iconName] = icon;
				}

				return icon;
			} else {
				return null;
			}
		}

		public string GradientNameForCityOrRegion(string cityOrRegionName) {
			return _gradients.GetOrDefault(cityOrRegionName);
		}

		private static IMapData mapData => Static.mapData;

		public IAudioscape AudioscapeForCity(ICityInfo city) {
			var audioscapeName = AudioscapeNameForCity(city);
			return AudioscapeWithName(audioscapeName);
		}

		public IAudioscape AudioscapeForTransport(string transportName) {
			var audioscapeName = AudioscapeNameForTransport(transportName);
			return AudioscapeWithName(audioscapeName);
		}

		private static IAudioscapeData audioscapeData => Static.audioscapeData;

		public IAudioscape AudioscapeWithName(string audioscapeName) {
			var result = audioscapeData.GetAudioscape(audioscapeName);
			return result;
		}

		#endregion

		private string ArtNameForCity(string cityName) {
			if (_locationDuplicates.ContainsKey(cityName)) {
				return _locationDuplicates[cityName];
			}

			return cityName;
		}

		private string AudioscapeNameForCity(ICityInfo city) {
			var cityName = city.name;
			// Specific lists are checked first; if a city appears in several, whichever entry the
			// dictionary enumerates first wins.
			foreach (var kvp in _audioscapesCitiesSpecific) {
				var cityList = kvp.Value;
				if (cityList.Contains(cityName)) return kvp.Key;
			}

			var continentName = city.continent;
			// A city in no specific list gets the regional audioscape of its continent when one
			// exists, otherwise the fixed default name.
			if (_audioscapesCitiesRegional.ContainsKey(continentName)) {
				return _audioscapesCitiesRegional[continentName];
			}

			return "SimpleDayNight";
		}

		private string AudioscapeNameForTransport(string transportName) {
			foreach (var kvp in _audioscapesTransportSpecific) {
				var transportList = kvp.Value;
				if (transportList.Contains(transportName)) return kvp.Key;
			}

			// The second tier maps the transport to a category through map data; a null category
			// goes straight to the fallback.
			var transportCategory = mapData.TransportCategoryFromTransportType(transportName);
			if (transportCategory != null && _audioscapesTransportCategories.ContainsKey(transportCategory)) {
				return _audioscapesTransportCategories[transportCategory];
			}

			return "TransportFallback";
		}

		#region Unity Events

		/// <summary>
		/// Every section must exist in the asset: a missing key yields a null token, and indexing
		/// into it throws.
		/// </summary>
		void Awake() {
			var fileData = Resources.Load<TextAsset>(assetDataResourceLocation);
			var data = JSON.Deserialise(fileData.text);
			var transportsData = data["transports"];
			var transportImagesDataToken = transportsData["images"];
			var transportIconsDataToken = transportsData["icons"];
			_transportImages = ReadDictionaryOf<string>(transportImagesDataToken);
			_transportIcons = ReadDictionaryOf<string>(transportIconsDataToken);

			var gradientsDataToken = data["gradients"];
			_gradients = ReadDictionaryOf<string>(gradientsDataToken);

			var audioScapesDataToken = data["audioScapes"];
			var citiesDataToken = audioScapesDataToken["RegionalCities"];
			_audioscapesCitiesRegional = ReadDictionaryOf<string>(citiesDataToken);
			var specificCities = audioScapesDataToken["SpecificCities"];
			_audioscapesCitiesSpecific = ReadDictionaryOf<IList<string>>(specificCities);
			var transportsDataToken = audioScapesDataToken["TransportCategories"];
			_audioscapesTransportCategories = ReadDictionaryOf<string>(transportsDataToken);
			var spTransports = audioScapesDataToken["SpecificTransports"];
			_audioscapesTransportSpecific = ReadDictionaryOf<IList<string>>(spTransports);

			_locationDuplicates = ReadDictionaryValuesOfType<string>(data["locationDuplicates"]);
		}

		#endregion

		private IDictionary<string, ValuesType> ReadDictionaryOf<ValuesType>(JToken dataToken) {
			// Deserialises the whole object at once, so a value of the wrong shape makes ToObject
			// throw.
			var dictionary = dataToken.ToObject<IDictionary<string, ValuesType>>();
			return dictionary;
		}

		/// <summary>
		/// Unlike ReadDictionaryOf, entries whose value is not of ValuesType are skipped rather
		/// than failing, so a number among string values is dropped.
		/// </summary>
		private IDictionary<string, ValuesType> ReadDictionaryValuesOfType<ValuesType>(JToken dataToken) {
			var dictionary = new Dictionary<string, ValuesType>();

			var jObject = dataToken as JObject;
			foreach (var kvp in jObject) {
				var key = kvp.Key;
				var value = kvp.Value;
				var rawValue = value.ToObject<object>();
				if (rawValue is ValuesType)
					dictionary[key] = (ValuesType) rawValue;
			}

			return dictionary;
		}
	}
}
