/*
 * Holds one map city built from its JSON entry: story knot names, map position, service flags,
 * market text and outbound journeys grouped by destination city. Optional keys fall back to null,
 * false, -1 or fixed knot names, but location x and y are read with no null check. Journeys are
 * added after construction through AddOutboundJourney. Several getters derive their results from
 * stored values or from the shared asset and image-placement data reached through Static.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GameData;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameResources.MapData {
    internal class CityInfo : ICityInfo {
        private string _name;
        private int _index;
        private string _displayName;
        private string _allContextKnot;
        private string _daytimeContentKnot;
        private string _overnightContentKnot;
        private string _genericOvernightKnot;
        private string _sleepingRoughKnot;
        private Vector2 _location;
        private bool _hasMarket;
        private bool _hasHotel;
        private bool _cantBeg;
        private bool _isWaypoint;
        private string _bankKnot;
        private MarketData _market;  // Can have null values. Select appropriate display value with ?? operator.
        private string _audioRegion;
        private string _continent;
        /// <summary>
        /// Each value list is swapped for a new one, never changed in place, when a journey is
        /// added. Collections handed out earlier therefore keep their old contents.
        /// </summary>
        private Dictionary<ICityInfo, ReadOnlyCollection<IJourneyInfo>> _outboundJourneysByDestination = new Dictionary<ICityInfo, ReadOnlyCollection<IJourneyInfo>>();


        public CityInfo(MapData owner, string name, JToken cityData) {
            _name = name;
            // -1 marks a city whose JSON gives no index.
            _index = cityData["index"] != null ? cityData["index"].ToObject<int>() : -1;
            if (cityData["name"] != null) {
                _displayName = cityData["name"].ToObject<string>();
            }
            _allContextKnot = cityData["default-knot"] != null ? cityData["default-knot"].ToObject<string>() : null;
            _daytimeContentKnot = cityData["explore-knot"] != null ? cityData["explore-knot"].ToObject<string>() : null;
            _overnightContentKnot = cityData["overnight-knot"] != null ? cityData["overnight-knot"].ToObject<string>() : null;
            // These two knots fall back to fixed names, unlike the other knots, which fall back to
            // null.
            _genericOvernightKnot = cityData["override-generic-overnight"] != null ? cityData["override-generic-overnight"].ToObject<string>() : "generic_hotel";
            _sleepingRoughKnot = cityData["override-generic-roughsleep"] != null ? cityData["override-generic-roughsleep"].ToObject<string>() : "sleeping_rough";
            JToken coords = cityData["location"];
            // location, x and y are dereferenced with no null check, so the city entry must supply
            // all three.
            float x = coords["x"].ToObject<float>();
            float y = coords["y"].ToObject<float>();
            _location = new Vector2(x, y);
            _hasMarket = cityData["hasMarket"] != null ? cityData["hasMarket"].ToObject<bool>() : false;
            _hasHotel = cityData["hasHotel"] != null ? cityData["hasHotel"].ToObject<bool>() : false;
            _cantBeg = cityData["cantBeg"] != null ? cityData["cantBeg"].ToObject<bool>() : false;
            _isWaypoint = cityData["waypoint"] != null ? cityData["waypoint"].ToObject<bool>() : false;
            _bankKnot = cityData["bank-stitch"] != null ? cityData["bank-stitch"].ToObject<string>() : null;
            JToken marketData = cityData["market"];
            // Calling UseDefaults on the struct field updates the field itself. Every city
            // therefore starts with a market name and an empty description, and the JSON overrides
            // each one separately.
            _market.UseDefaults();
            if (marketData != null) {
                JToken marketName = marketData["marketName"];
                if (marketName != null) {
                    _market.marketName = marketName.ToObject<string>();
                }
                JToken marketDescription = marketData["description"];
                if (marketDescription != null) {
                    _market.description = marketDescription.ToObject<string>();
                }
            }
            JToken audioRegion = cityData["audioRegion"];
            if (audioRegion != null) {
                _audioRegion = audioRegion.ToObject<string>();
            }
            JToken continent = cityData["continent"];
            if (continent != null){
                _continent = continent.ToObject<string>();
            } else {
                // This placeholder is also what gradientName falls back to as a lookup key.
                _continent = "INCONTINENT";
            }


        }
        
        
        public int index {
            get { return _index; }
        }

        public string name {
            get { return _name; }
        }

        public string displayName {
            // Falls back to the internal name when the JSON gave no display name.
            get { return _displayName != null ? _displayName : name; }
        }

        public string allContextKnot {
            get { return _allContextKnot; }
        }

        public string daytimeContentKnot {
            get { return _daytimeContentKnot; }
        }

        public string overnightContentKnot {
            get { return _overnightContentKnot; }
        }

        public string genericOvernightKnot {
            get { return _genericOvernightKnot; }
        }

        public string sleepingRoughKnot {
            get { return _sleepingRoughKnot; }
        }

        /// <summary>
        /// True whenever a default knot exists, whatever the other knots are.
        /// </summary>
        public bool contextFreeStory {
            get { return allContextKnot != null; }
        }

        public Vector2 location {
            get { return _location; }
        }

        public bool hasMarket {
            get { return _hasMarket; }
        }

        public bool hasHotel {
            get { return _hasHotel; }
        }

        public bool hasBank {
            // A bank exists exactly when a bank-stitch knot was given; there is no separate flag.
            get { return bankKnot != null; }
        }

        public bool cantBeg {
            get { return _cantBeg; }
        }

        public bool isLondon {
            // Compares the internal name, not the display name.
            get { return name == "London"; }
        }

        public bool isWaypoint {
            get { return _isWaypoint; }
        }

        public bool isFakeCity {
            // A city with none of the three content knots counts as fake. The bank knot and the
            // fallback overnight knots play no part.
            get { return overnightContentKnot == null && allContextKnot == null && daytimeContentKnot == null; }
        }

        public string bankKnot {
            get { return _bankKnot; }
        }

        public MarketData market {
            get { return _market; }
        }

        public string audioRegion {
            get { return _audioRegion; }
        }

        public string continent {
            get { return _continent; }
        }

        public string gradientName {
            get {
                // Tries the city name first. If that gives null, the continent result, possibly
                // for the placeholder continent, is returned as is.
                string gradientForCity = assetData.GradientNameForCityOrRegion(name);
                if (gradientForCity != null) {
                    return gradientForCity;
                } else {
                    return assetData.GradientNameForCityOrRegion(continent);
                }
            }
        }

        public IAudioscape audioscape {
            get {
                return assetData.AudioscapeForCity(this);
            }
        }

        public float distanceEastOfLondon {
            get {
                // 'Distance east of London', where London would be 0.5,
                // and Calcutta, 0.38 away would be represented by 0.88 (0.5 + 0.38)
                // The Americas yield negative numbers, which then need wrapping.
                float rawDistance = _location.x - 0.5f;
                // Example: x = 0.2 gives -0.3, which wraps to 0.7, while x = 0.88 gives 0.38. For
                // x in [0, 1) the result stays in [0, 1).
                if (rawDistance < 0.0f) {
                    rawDistance += 1f;
                }
                return rawDistance;
            }
        }

        /// <summary>
        /// Compares the wrapped values, so a city at x = 0.49 becomes 0.99 and counts as east of
        /// nearly every other city.
        /// </summary>
        public bool IsEastOf(ICityInfo otherCity) {
            return distanceEastOfLondon > otherCity.distanceEastOfLondon;
        }

        public float DistanceFrom(ICityInfo otherCity) {
            // Euclidean distance on the wrapped x and the raw y. Example: wrapped x 0.7 and 0.4
            // with y 0.1 and 0.5 give sqrt(0.09 + 0.16) = 0.5.
            return Mathf.Sqrt(Mathf.Pow(distanceEastOfLondon - otherCity.distanceEastOfLondon, 2.0f) + Mathf.Pow(location.y - otherCity.location.y, 2.0f));
        }


        public Utils.ReadOnlyDictionary<ICityInfo, ReadOnlyCollection<IJourneyInfo>> journeysByDestinationCity {
            get { return _outboundJourneysByDestination.AsReadOnly(); }
        }

        public IJourneyInfo GetOutboundJourneyTo(ICityInfo destination) {
            // The ?. operator turns a null collection from GetOutboundJourneysTo into a null
            // result instead of an exception.
            return GetOutboundJourneysTo(destination)?.FirstOrDefault();  // Just return the first element for when the journey simply doesn't exist
        }

        public ReadOnlyCollection<IJourneyInfo> GetOutboundJourneysTo(ICityInfo destination) {
            return _outboundJourneysByDestination.GetOrDefault(destination);
        }

        public ReadOnlyCollection<IJourneyInfo> outboundJourneys {
            get {
                // Builds a new list on each access by joining every destination's journeys.
                List<IJourneyInfo> allJourneys = new List<IJourneyInfo>();
                foreach (ReadOnlyCollection<IJourneyInfo> journeys in journeysByDestinationCity.Values) {
                    allJourneys.AddRange(journeys);
                }
                return allJourneys.AsReadOnly();
            }
        }

        public LandmarkImageData cityImagePlacementInfo {
            get {
                return imagePlacements.GetLandmarkPlacement(name);
            }
        }

        public void AddOutboundJourney(IJourneyInfo journey) {
            ICityInfo destinationCity = journey.destinationCity;

            // Make a new list instead of modifying the old list. This returns a read-only list from an earlier call to this method.
            List<IJourneyInfo> outboundJourneys;
            if (_outboundJourneysByDestination.ContainsKey(destinationCity)) {
                outboundJourneys = new List<IJourneyInfo>(_outboundJourneysByDestination[destinationCity]);
            } else {
                outboundJourneys = new List<IJourneyInfo>();
            }
            outboundJourneys.Add(journey);

            // Duplicates are not filtered. Adding journey A and then B for the same city stores
            // [A] and then a new [A, B].
            _outboundJourneysByDestination[destinationCity] = outboundJourneys.AsReadOnly();
        }


        private static IImagePlacements imagePlacements {
            // Read through Static on each use rather than cached in the instance.
            get { return Static.imagePlacements; }
        }

        private static IAssetData assetData {
            get { return Static.assetData; }
        }
    }
}
