/*
 * Turns game data about cities, journeys and market items into travel and trade hints written as
 * English sentences. A Clue holds a ClueType plus references to a city, a second city, journeys
 * and an item. It gets them either from a JSON token, whose names are looked up in the static map
 * and item data, or from the static Create methods, and tokenOfData writes the same names back
 * out. StatementInContext returns stored fixed text when there is any, or else picks a generator
 * by clue type. Each generator builds candidate phrases and chooses among them through
 * TweakElementFromArray and TweakIntegerBelow, whose seeds come from the clue's own data and a
 * counter that StatementInContext resets.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GameResources.Items;
using GameResources.MapData;
using Newtonsoft.Json.Linq;
using UnityEngine;


using ClueContextType = GameData.Clues.Clue.ClueContextType;

namespace GameData.Clues {
    public class Clue {
        /// <summary>
        /// Chooses the generator StatementInContext runs when _fixedText is empty. Story and
        /// CityFact clues carry their sentence in _fixedText instead, because their factories set
        /// it.
        /// </summary>
        public enum ClueType {
            Story,
            DataCityUnavailableFeatures,
            DataCityMarketCanSellForGoodMoney,
            DataCityMarketPreciousItemAvailable,
            DataBestRouteToYIsViaX,
            CityFact,
            DataJourney,
            DataJourneyConnectsWithJourney,
            FinalClueType
        }

        /// <summary>
        /// Where the sentence will be shown. InGame switches verbs to past forms ("was", "could"),
        /// the three Speech contexts wrap city names in white colour tags, UI drops the "from"/"in"
        /// city phrases, and StatementInContext adjusts casing or leading space per context.
        /// </summary>
        public enum ClueContextType {
            UI,
            SpeechAboutCity,
            SpeechAboutTransport,
            InGame,
            SpeechFromPassepartout
        }

        /// <summary>
        /// Maps each road-type word to the transport type names that travel on it.
        /// RoadTypeForTransportType scans the lists and returns the key of the list holding the
        /// name. Each name sits in one list only, so the order of the scan does not change the
        /// answer.
        /// </summary>
        private static readonly Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> _roadTypeForTransportTypeDictionary =
            new Dictionary<string, ReadOnlyCollection<string>>() {
                {
                    "rail", new List<string> {
                        "OrientExpress", "HorseTrain", "TrainWithFins", "EuropeanTrain",
                        "CoastalTrain", "RussianFreightTrain", "TransManchurian", "AmericanTrain",
                        "TransSiberian"
                    }.AsReadOnly()
                }, {
                    "track", new List<string> {
                        "AgraCity"
                    }.AsReadOnly()
                }, {
                    "air", new List<string> {
                        "PirateAirship", "PassengerAirship", "GheyikAirship", "AtmoticAirship", "Shabameli",
                        "HotAirBalloon", "Zannimoto", "Anhinga", "Gyrocopter", "TorresQuevedoAirship", "HoverShip"
                    }.AsReadOnly()
                }, {
                    "boat", new List<string> {
                        "LargeSteamer", "SteamPaddleBoat", "Ferry", "Hydrofoil", "SailBoat",
                        "SteamYacht", "FishingBoat", "Submersible", "MotorCanoe", "SteamBarge"
                    }.AsReadOnly()
                }, {
                    "road", new List<string> {
                        "BozekCar", "TrevithickCarriage", "Phaeton", "ElectricCar",
                        "GardenerSerpolletCar", "Caleche", "Palanquin", "Chinthe"
                    }.AsReadOnly()
                }, {
                    "desert road", new List<string> {
                        "HoverCar"
                    }.AsReadOnly()
                }, {
                    "trail", new List<string> {
                        "Horses", "Camels", "Elephant", "Jaziba", "Ghazal", "DonkeyCart", "Walker",
                        "SteamBicycle"
                    }.AsReadOnly()
                }
            }.AsReadOnly();

        /// <summary>
        /// Extra verbs that VerbsForRoadType appends after "travel". For "rail" and "track" the
        /// lists are empty, so those journeys only get "travel".
        /// </summary>
        private static readonly Utils.ReadOnlyDictionary<string, ReadOnlyCollection<string>> _verbsForRoadTypeDictionary =
            new Dictionary<string, ReadOnlyCollection<string>>() {
                {"rail", new List<string>().AsReadOnly()},
                {"track", new List<string>().AsReadOnly()},
                {"air", new List<string> {"fly"}.AsReadOnly()},
                {"boat", new List<string> {"sail"}.AsReadOnly()},
                {"road", new List<string> {"drive"}.AsReadOnly()},
                {"desert road", new List<string> {"drive"}.AsReadOnly()},
                {"trail", new List<string> {"ride"}.AsReadOnly()}
            }.AsReadOnly();

        /// <summary>
        /// Preposition placed before "the &lt;route&gt;" for named journeys, for example "aboard
        /// the &lt;route&gt;" on rail or "in the &lt;route&gt;" on road. Road types missing here
        /// fall back to "by".
        /// </summary>
        private static readonly Utils.ReadOnlyDictionary<string, string> _prepsForRoadTypesDictionary =
            new Dictionary<string, string>() {
                {"rail", "aboard"},
                {"track", "aboard"},
                {"air", "aboard"},
                {"boat", "aboard"},
                {"road", "in"},
                {"desert road", "in"},
                {"trail", "by"}
            }.AsReadOnly();

        /// <summary>
        /// Used as a percentage: 0.75 * 100 rounds to 75, so TweakIntegerBelow(100) values 0 to 74
        /// take the price-specific precious-item wording and 75 to 99 take the buyers wording.
        /// </summary>
        private const float kProbabilityOfMoreHelpfulPreciousItemClue = 0.75f;
        private const float kProbabilityOfIncludingACaveat = 0.4f;
        private const float kProbabilityOfPersonalClue = 0.35f;

        private ClueType _clueType;
        private string _fixedText;
        private string _retelling;
        private ICityInfo _city;
        private IJourneyInfo _journey;
        private IJourneyInfo _incomingJourney;
        private IItem _item;
        private ICityInfo _viaCity;
        private string _sourcePersonName;
        /// <summary>
        /// Counts TweakElementFromArray calls during one StatementInContext run. It is reset to
        /// zero at the start of each run, so the nth pick of a run always builds its seed from the
        /// same counter word.
        /// </summary>
        private int _generateCount;

        /// <summary>
        /// Rebuilds a clue from a token in the shape tokenOfData writes. Each reference field is
        /// resolved only when its name key is present, by indexing the static city, journey or item
        /// collections, so absent keys leave the field null.
        /// </summary>
        public Clue(JToken data) {
            _clueType = data.ChildAsObject<ClueType>("clueType");
            _fixedText = data.ChildAsObject<string>("fixedText");
            _retelling = data.ChildAsObject<string>("retelling");
            _sourcePersonName = data.ChildAsObject<string>("sourcePersonName");

            if(data["cityName"]!= null) {
                string cityName = data.ChildAsObject<string>("cityName");
                _city = mapData.cities[cityName];
            }

            if(data["viaCityName"]!= null) {
                string viaCityName = data.ChildAsObject<string>("viaCityName");
                _viaCity = mapData.cities[viaCityName];
            }

            if(data["journeyName"]!= null) {
                string journeyName = data.ChildAsObject<string>("journeyName");
                _journey = mapData.journeys[journeyName];
            }

            if(data["incomingJourneyName"]!= null) {
                string incomingJourneyName = data.ChildAsObject<string>("incomingJourneyName");
                _incomingJourney = mapData.journeys[incomingJourneyName];
            }

            if(data["itemName"]!= null) {
                string itemName = data.ChildAsObject<string>("itemName");
                _item = itemData.items[itemName];
            }
        }

        /// <summary>
        /// Used only by CreateClueWithType, which sets the type and city; each factory then fills
        /// in just the fields its clue type reads.
        /// </summary>
        private Clue() {}

        public ClueType clueType {
            get { return _clueType; }
        }

        public ICityInfo city {
            get { return _city; }
        }

        public IJourneyInfo journey {
            get { return _journey; }
        }

        /// <summary>
        /// Empty when there is no journey. Besides being public, it is part of the seed string that
        /// TweakElementFromArray builds.
        /// </summary>
        public string journeyRouteTitle {
            get {
                if(journey == null) {
                    return string.Empty;
                }
                return journey.info.name;
            }
        }           

        public IJourneyInfo incomingJourney {
            get { return _incomingJourney; }
        }

        public IItem item {
            get { return _item; }
        }

        public string sourcePersonName {
            get { return _sourcePersonName; }
            set { _sourcePersonName = value; }
        }

        /// <summary>
        /// Not written by tokenOfData and not read by the token constructor, so it starts false
        /// after a reload.
        /// </summary>
        public bool isNew { get; set; }

        /// <summary>
        /// True for every CityFact. For DataJourney it also needs a named journey and a
        /// TweakIntegerBelow(10) value of 0 to 3 (the 3.5 bound admits four of the ten values).
        /// That value depends only on the city name, not on the pick counter. A DataJourney clue
        /// must have a journey, which CreateClueForJourney guarantees.
        /// </summary>
        public bool useSelfIntroingAnecdotalClue {
            get {
                return ( clueType == ClueType.CityFact || 
                            ( clueType == ClueType.DataJourney && 
                                !journey.unspecificallyNamed && 
                                TweakIntegerBelow(10) <= 3.5f ) );
            }
        }

        /// <summary>
        /// Returns the two cities a clue ties together, with the clue's own city first.
        /// Precious-item clues add the premium market city, or return null when there is no item or
        /// no premium market. Journey clues add the destination, and via-route clues add viaCity.
        /// Every other type returns null.
        /// </summary>
        public List<ICityInfo> citiesOfClue {
            get {
                if(clueType == ClueType.DataCityMarketPreciousItemAvailable) {
                   if(item != null) {
                       ICityInfo premiumCity = Static.markets.PremiumMarketForItemFromCity(item, city);
                       if(premiumCity != null) {
                           return new List<ICityInfo> {city, premiumCity};
                       }                         
                    }                    
                    return null;
                }
                else if(clueType == ClueType.DataJourney || clueType == ClueType.DataJourneyConnectsWithJourney) {
                    return new List<ICityInfo> {city, journey.destinationCity};
                }
                else if(clueType == ClueType.DataBestRouteToYIsViaX) {
                    return new List<ICityInfo> {city, viaCity};
                }
                else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Shared base for the factories below. Only the type and city are set, and the caller adds
        /// whatever else the type needs.
        /// </summary>
        public static Clue CreateClueWithType(ClueType clueType, ICityInfo city) {
            var clue = new Clue {
                _clueType = clueType,
                _city = city
            };
            return clue;
        }

        /// <summary>
        /// Here city is the destination Y and viaCity is the stop X;
        /// ContentForCityReachableViaCityInContext reads them in that order.
        /// </summary>
        public static Clue CreateClueForCityReachableViaCity(ICityInfo city, ICityInfo viaCity) {
            Clue clue = CreateClueWithType(ClueType.DataBestRouteToYIsViaX, city);
            clue._viaCity = viaCity;
            return clue;
        }

        /// <summary>
        /// The journey's start city becomes the clue's city, so the "from" part of journey
        /// sentences names the departure point.
        /// </summary>
        public static Clue CreateClueForJourney(IJourneyInfo journey) {
            Clue clue = CreateClueWithType(ClueType.DataJourney, journey.startCity);
            clue._journey = journey;
            return clue;
        }

        /// <summary>
        /// Reuses CreateClueForJourney and then replaces the type, so city stays the start of the
        /// outgoing journey. ContentForJourneyConnectsWithJourneyInContext names that city as the
        /// place where the incoming journey connects.
        /// </summary>
        public static Clue CreateClueForJourneyConnectingWellWithPreviousJourney(IJourneyInfo journey, IJourneyInfo incomingJourney) {
            Clue clue = CreateClueForJourney(journey);
            clue._clueType = ClueType.DataJourneyConnectsWithJourney;
            clue._incomingJourney = incomingJourney;
            return clue;
        }

        /// <summary>
        /// Because _fixedText is set, StatementInContext returns the fact itself. The retelling is
        /// used only for speech from Passepartout.
        /// </summary>
        public static Clue CreateFactClueAboutCity(ICityInfo city, string fact, string retelling) {
            Clue clue = CreateClueWithType(ClueType.CityFact, city);
            clue._fixedText = fact;
            clue._retelling = retelling;
            return clue;
        }

        /// <summary>
        /// Same fixed-text path as a fact clue. A story clue also records the speaker and an
        /// optional journey, which feeds journeyRouteTitle and so the seeds.
        /// </summary>
        public static Clue CreateStoryClueWithCityName(ICityInfo city, IJourneyInfo journey, string text, string speakerName, string reportedSpeech) {
            Clue clue = CreateClueWithType(ClueType.Story, city);
            clue._journey = journey;
            clue._sourcePersonName = speakerName;
            clue._fixedText = text;
            clue._retelling = reportedSpeech;
            return clue;
        }

        /// <summary>
        /// valuableAtCity is where the item can be bought. The better selling city is found later
        /// through the markets' PremiumMarketForItemFromCity.
        /// </summary>
        public static Clue CreateClueForPreciousItemAvailableItemAtCity(IItem item, ICityInfo valuableAtCity) {
            Clue clue = CreateClueWithType(ClueType.DataCityMarketPreciousItemAvailable, valuableAtCity);
            clue._item = item;
            return clue;
        }

        public static Clue CreateClueForItemSellingForGoodMoneyAtCity(IItem item, ICityInfo sellAtCity) {
            Clue clue = CreateClueWithType(ClueType.DataCityMarketCanSellForGoodMoney, sellAtCity);
            clue._item = item;
            return clue;
        }

        /// <summary>
        /// Null references are left out, matching the presence checks in the constructor. fixedText
        /// and sourcePersonName are always written, possibly as null, and retelling only when set.
        /// </summary>
        public JToken tokenOfData {
            get {
                var clueToken = new JObject();

                clueToken["clueType"] = JToken.FromObject(_clueType);
                clueToken["fixedText"] = _fixedText;
                if(_retelling != null) {
                    clueToken["retelling"] = _retelling;
                }
                clueToken["sourcePersonName"] = _sourcePersonName;
                if(_city != null) {
                    clueToken["cityName"] = _city.name;
                }
                if(_viaCity != null) {
                    clueToken["viaCityName"] = _viaCity.name;
                }
                if(_journey != null) {
                    clueToken["journeyName"] = _journey.name;
                }
                if(_incomingJourney != null) {
                    clueToken["incomingJourneyName"] = _incomingJourney.name;
                }
                if(_item != null) {
                    clueToken["itemName"] = _item.name;
                }
                return clueToken;
            }
        }

        /// <summary>
        /// Static city and journey tables that the token constructor resolves names against.
        /// </summary>
        private static GameResources.MapData.IMapData mapData {
            get { return GameResources.Static.mapData; }
        }

        /// <summary>
        /// Static item table that the token constructor resolves itemName against.
        /// </summary>
        private static GameResources.Items.IItemData itemData {
            get { return GameResources.Static.itemData; }
        }


        /// <summary>
        /// False whenever the other clue has no journey. Otherwise the check is the same as
        /// AppliesToJourney with that journey.
        /// </summary>
        public bool AppliesToSameJourneySetAsClue(Clue otherClue) {
            if(otherClue.journey != null) {
                return AppliesToJourney(otherClue.journey);
            }
            return false;
        }

        /// <summary>
        /// Matches the same journey reference, or a shared non-empty journey set name. The
        /// &amp;&amp; binds tighter than ||, so the set comparison runs only when this clue's set
        /// is non-empty; in that case the journey argument is dereferenced and must not be null.
        /// </summary>
        public bool AppliesToJourney(IJourneyInfo journey) {
            return this.journey == journey ||
                   !string.IsNullOrEmpty(journeySet) && journeySet == journey.info.journeySet;
        }

        /// <summary>
        /// The UI form: a plain sentence with its first letter capitalised.
        /// </summary>
        public string text {
            get { return StatementInContext(ClueContextType.UI); }
        }

        /// <summary>
        /// Fixed text takes priority over every generator. Passepartout speech uses the retelling
        /// if one exists, or else the fixed text with a lowercase first letter so it can follow his
        /// lead-in. After that, UI output is capitalised, InGame output gets a leading space, and
        /// speech contexts are returned unchanged.
        /// </summary>
        public string StatementInContext(ClueContextType context) {
            // Restarts the seed sequence, so repeated calls make the same series of seed strings
            // for the same clue and context.
            _generateCount = 0;
            string result = null;
            
            if(!string.IsNullOrEmpty(_fixedText)) {
                if(context == ClueContextType.SpeechFromPassepartout) {
                    if(_retelling != null) {
                        result = _retelling;
                    }
                    else {
                        result = _fixedText.ToLowerFirstCharacter();
                    }
                }
                else {
                    result = _fixedText;
                }
            }
            else if(clueType == ClueType.DataCityUnavailableFeatures) {
                result = ContentForCityLackingAmenityClueInContext(context);
            }
            else if(clueType == ClueType.DataCityMarketCanSellForGoodMoney) {
                result = ContentForCitySellItemForMoneyInContext(context);
            }
            else if(clueType == ClueType.DataCityMarketPreciousItemAvailable) {
                result = ContentForCitySellingPreciousItemClueInContext(context);
            }
            else if(clueType == ClueType.DataJourney) {
                result = ContentForJourneyInContext(context);
            }
            else if(clueType == ClueType.DataJourneyConnectsWithJourney) {
                result = ContentForJourneyConnectsWithJourneyInContext(context);
            }
            else if(clueType == ClueType.DataBestRouteToYIsViaX) {
                result = ContentForCityReachableViaCityInContext(context);
            }

            if(context == ClueContextType.UI) {
                return result.ToUpperFirstCharacter();
            }
            if(context == ClueContextType.InGame) {
                return " " + result;
            }
            return result;
        }
      
        /// <summary>
        /// Null without a journey, so AppliesToJourney only compares sets when this clue has a
        /// journey.
        /// </summary>
        private string journeySet {
            get { return journey != null ? journey.info.journeySet : null; }
        }

        private ICityInfo viaCity {
            get { return _viaCity; }
        }

        private string TextFor_ByTheRoute(IJourneyInfo journey, ClueContextType context) {
            string route = journey.info.routeNameForUseInClues;
            if(context == ClueContextType.SpeechAboutTransport) {
                return string.Empty;
            }
            return (journey.unspecificallyNamed ? "by" : "by the") + route;
        }            

        private string TextFor_AboardTheRoute(IJourneyInfo journey, ClueContextType context) {
            string route = journey.info.routeNameForUseInClues;
            if(context == ClueContextType.SpeechAboutTransport) {
                return string.Empty;
            }
            string boardingPrep =  journey.unspecificallyNamed ?
                "by" :
                TweakElementFromArray(new List<string> {
                "via the",
                "by the",
                "on the"
            });
            return " " + boardingPrep + " " + route;
        }

        /// <summary>
        /// The three speech contexts highlight the city with Unity rich-text white colour tags. UI
        /// and InGame get the plain display name.
        /// </summary>
        private string TextFor_City(ICityInfo city, ClueContextType context) {
            if(context == ClueContextType.SpeechAboutCity || context == ClueContextType.SpeechAboutTransport || context == ClueContextType.SpeechFromPassepartout) {
                return "<color=white>" + city.displayName + "</color>";
            }
            return city.displayName;
        }

        /// <summary>
        /// Empty in UI, so UI sentences leave out the origin; the other contexts get " from
        /// &lt;city&gt;" with a leading space ready for concatenation.
        /// </summary>
        private string TextFor_FromCity(ICityInfo city, ClueContextType context) {
            if(context != ClueContextType.UI) {
                return " from " + TextFor_City(city, context);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same pattern as TextFor_FromCity with "in". Every generator that uses it therefore drops
        /// the location in UI.
        /// </summary>
        private string TextFor_InCity(ICityInfo city, ClueContextType context) {
            if(context != ClueContextType.UI) {
                return " in " + TextFor_City(city, context);
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike TextFor_City, this colours the name in UI as well, and leaves it plain only in
        /// InGame.
        /// </summary>
        private string TextFor_SecondCity(ICityInfo city, ClueContextType context) {
            if(context == ClueContextType.InGame) {
                return city.displayName;
            }
            return "<color=white>" + city.displayName + "</color>";
        }

        /// <summary>
        /// Collects whichever of market, bank and hotel the city lacks. Exactly one missing
        /// facility picks a singular template: {0} is the facility and {1} is " in &lt;city&gt;" or
        /// empty, for example "the last bank in X has closed.". Any other count, including zero,
        /// goes to the "neither" template with the names joined by " nor ".
        /// </summary>
        private string ContentForCityLackingAmenityClueInContext(ClueContextType context) {
            List<string> missingFacilities = new List<string>();
            if(!city.hasMarket) {
                missingFacilities.Add("market");
            }
            if(!city.hasBank) {
                missingFacilities.Add("bank");
            }
            if(!city.hasHotel) {
                missingFacilities.Add("hotel");
            }

            string weLackText;

            if(missingFacilities.Count == 1) {
                var options = new List<string>() {
                    "there is no {0}{1}.",
                    "the last {0}{1} has closed.",
                    "the only {0}{1} has gone bankrupt.",
                    "there isn't a {0} to be found{1}.",
                    "no {0}s exist{1}."
                };
                weLackText = string.Format(TweakElementFromArray(options), missingFacilities[0], TextFor_InCity(city, context));
            }
            else {
                string missingFacilitiesString = TextGen.Lists.ListStringsFrom(missingFacilities.ToArray(), "{0}", " nor ", TextGen.Capitalise.No);
                var options = new List<string>() {
                    "there is neither {0}{1}."
                };
                weLackText = string.Format(TweakElementFromArray(options), missingFacilitiesString, TextFor_InCity(city, context));
            }

            return weLackText;
        }

        /// <summary>
        /// Returns null for a transport type that is in no list, and callers then leave out the
        /// road-type phrasing.
        /// </summary>
        private string RoadTypeForTransportType(string transport) {
            foreach(var roadTypeTransportList in _roadTypeForTransportTypeDictionary) {
                string roadType = roadTypeTransportList.Key;
                ReadOnlyCollection<string> transports = roadTypeTransportList.Value;
                if(transports.Contains(transport)) {
                    return roadType;
                }
            }
            return null;
        }

        /// <summary>
        /// "travel" always comes first. For example "air" gives ["travel", "fly"], while a null or
        /// unknown road type gives just ["travel"].
        /// </summary>
        private List<string> VerbsForRoadType(string roadType) {
            var verbs = new List<string> { "travel" };
            if(roadType != null) {
                var extraVerbs = _verbsForRoadTypeDictionary.GetOrDefault(roadType);
                if(extraVerbs != null) {
                    verbs.AddRange(extraVerbs);
                }
            }
            return verbs;
        }

        /// <summary>
        /// Falls back to "by" both for a null road type and for one missing from the table.
        /// </summary>
        private string PrepositionRequiringArticleForRoadType(string roadType) {
            if(roadType != null) {
                string prep = _prepsForRoadTypesDictionary.GetOrDefault(roadType);
                if(prep != null) {
                    return prep;
                }
            }
            return "by";
        }

        /// <summary>
        /// TweakIntegerBelow(3) == 0 picks the "one can sell ... &lt;price clause&gt;" shape;
        /// values 1 and 2 pick "there is &lt;market phrase&gt; &lt;item&gt;". InGame turns "can"
        /// into "could" and "is" into "was", and cityPart is empty in UI.
        /// </summary>
        private string ContentForCitySellItemForMoneyInContext(ClueContextType context) {
            string itemDisplayName = item.clueDisplayName;
            string cityPart = TextFor_InCity(city, context);
            string statement;

            if(TweakIntegerBelow(3) == 0) {
                string modal = context == ClueContextType.InGame ? "could" : "can" ;
                string verb = TweakElementFromArray(new List<string> {"sell", "trade"});
                string priceClause = TweakElementFromArray(new List<string> {
                "for a decent price",
                "for a handsome sum",
                "profitably"
            });

                statement = "one " + modal + " " + verb + " " + itemDisplayName + " " + priceClause + cityPart + ".";
            }
                else {
                string thereIs = context == ClueContextType.InGame ? "was" : "is" ;
                string marketState = TweakElementFromArray(new List<string> {
                    "a good market for",
                    "a healthy market for",
                    "a profitable trade in",
                    "something of a shortage of",
                    "a good price to be had for",
                    "money to be made selling",
                    "a market for",
                    "a demand for"
                });

                statement = "there " + thereIs + " " + marketState + " " + itemDisplayName + cityPart + ".";            
        }

            return statement;
        }

        /// <summary>
        /// Needs a premium market in a different city. Without one, the fallback sentence names
        /// only the buying city. With one, three in four tweak values take the phrasing that names
        /// the price or uses the verb options, and the rest take the "buyers in &lt;city&gt; will
        /// pay" phrasing.
        /// </summary>
        private string ContentForCitySellingPreciousItemClueInContext(ClueContextType context) {
            string modal = context == ClueContextType.InGame ? "could" : "can";
            string  statement;
            ICityInfo valuableCity = gameData.markets.PremiumMarketForItemFromCity(item, city);
            if(valuableCity != null && valuableCity != city) { //it will certainly do better elsewhere, but we should check that there is a reasonable premium market available before telling the player
                if(TweakIntegerBelow(100) < Mathf.RoundToInt(kProbabilityOfMoreHelpfulPreciousItemClue * 100f)) {
                    string priceClaim;
                    MoneyValue availablePrice = gameData.markets.SalePriceOfItemInCity(item, valuableCity);
                    // Price buckets are checked in this order, for example 120 gives "over a
                    // hundred pounds", 275 gives "over two hundred and fifty pounds" and 360 gives
                    // "over three hundred and fifty pounds". Any value below 160 stops at the
                    // first three checks.
                    int pounds = (int)availablePrice.pounds;
                    if(pounds < 100) {
                        priceClaim = "almost a hundred pounds";
                    }
                    else if(pounds == 100) {
                        priceClaim = "a hundred pounds";
                    }
                    else if(pounds < 160) {
                        priceClaim = "over a hundred pounds";
                    }
                    else if(pounds > 400) {
                        priceClaim = "over three hundred pounds";
                    }
                    else if(pounds > 350) {
                        priceClaim = "over three hundred and fifty pounds";
                    }
                    else if(pounds > 300) {
                        priceClaim = "over three hundred pounds";
                    }
                    else if(pounds > 250) {
                        priceClaim = "over two hundred and fifty pounds";
                    }
                    else if(pounds > 200) {
                        priceClaim = "over two hundred pounds";
                    }
                    else if(pounds > 150) {
                        priceClaim = "over a hundred and fifty pounds";
                    }
                    else {
                        priceClaim = "worth an incalculable ammount";
                    }

                    string[] options = {
                    ", valuable",
                    " worth " + priceClaim.ToString(),
                    " you can sell for profit",
                    ": extremely valuable",
                    " worth a huge amount",
                    " that will sell for a fortune"
                };
                    // The option is chosen from the premium-city price minus the local price, in
                    // pence, measured against a scale of 1000 pounds in pence.
                    string priceStatement = TextGen.Lists.PickFromList(options, 
                                                                               (int)(gameData.markets.SalePriceOfItemInCity(item, valuableCity) - gameData.markets.SalePriceOfItemInCity(item, city)).pence,
                                                                               1000 * MoneyValue.pencePerPound);

                    List<string> verbOptions = new List<string>() { "buy",  "pick up", "obtain", "purchase" };
                    // Picks the verb by index through TweakIntegerBelow, which does not advance
                    // _generateCount, unlike TweakElementFromArray.
                    string verb = verbOptions[TweakIntegerBelow(verbOptions.Count)];
                    statement = "you " + modal + " " + verb + " " + item.clueDisplayName + TextFor_InCity(city, context) + priceStatement + " in " + TextFor_SecondCity(valuableCity, context) + ".";
                }
                else {
                    List<string> buyersOptions = new List<string>() {
                        "buyers", "collectors", "merchants", "traders"
                    };
                    string buyers = TweakElementFromArray(buyersOptions);
                    string[] wellOptions = {
                    "over the odds",
                    "considerable amounts",
                    "far more than they should",
                    "very well indeed",
                    "extremely well",
                    "a huge amount",
                    "extraordinary prices",
                    "fabulous sums",
                    "a King's ransom",
                    "fantastic amounts"
                };
                    // Same price-difference input and 1000-pound scale as the other branch,
                    // applied to the "pay well" phrases.
                    string well = TextGen.Lists.PickFromList(wellOptions,
                                                                     (int)(gameData.markets.SalePriceOfItemInCity(item, valuableCity) - gameData.markets.SalePriceOfItemInCity(item, city)).pence,
                                                                     1000 * MoneyValue.pencePerPound);

                    statement = buyers + " in " + valuableCity.displayName + " will pay " + well + " for " + item.clueDisplayName + " from " + TextFor_SecondCity(city, context) + ".";
                }
            }
            else {
                // Reached when there is no premium market or it is the buying city itself; the
                // wording then gives no second city.
                statement = "some buyers will pay well for " + item.clueDisplayName + " from " + TextFor_SecondCity(city, context) + ".";
            }
            return statement;
        }

        /// <summary>
        /// Builds a list of equivalent sentences and returns one picked by seed. Anecdotal clues
        /// return early and never get a caveat. Otherwise a caveat clause may be appended.
        /// </summary>
        private string ContentForJourneyInContext(ClueContextType context) {
            string haveHas = context == ClueContextType.InGame ? "was" : "is" ;
            string lackNot  = context == ClueContextType.InGame ? "could" : "can" ;
            
            string route = journey.info.routeNameForUseInClues;
            string roadType = RoadTypeForTransportType(journey.info.transportType);
            string determiner = journey.unspecificallyNamed ? "a" : "the";
            string fromCity = TextFor_City(city, context);
            string fromCityPart = TextFor_FromCity(city, context);
            string toCity = "to " + TextFor_SecondCity(journey.destinationCity, context);
            // "an" replaces "a" only for unnamed routes starting with a vowel. route[0] requires a
            // non-empty route name.
            if(Utils.Text.CharacterIsAVowel(route[0]) && journey.unspecificallyNamed) {
                determiner = "an";
            }
            string routePart = determiner + " " + route;
            // Unnamed routes appear bare, as in "by <route>". Named routes carry "the", as in
            // "aboard the <route>".
            string routePartNamed = journey.unspecificallyNamed ? route : routePart;
            List<string> options = VerbsForRoadType(roadType);
            string transportPrepReq = PrepositionRequiringArticleForRoadType(roadType);
            // Unnamed journeys always use "by", whatever the road type. Named ones use the table
            // preposition, for example "in" on a road.
            string transportPrepNonReq = journey.unspecificallyNamed ? "by" : transportPrepReq; 
            string byTransport = transportPrepNonReq + " " + routePartNamed;

            List<string> statements = new List<string>();
            
            MoneyValue fare = Static.journeyData.CostOfTicketForJourney(journey);

            // A fare above 1000 pounds forces the caveat branch and is spelled out as an amount.
            bool anExpensiveFare = fare > MoneyValue.ForPounds(1000);

            // Only in transport speech about an unnamed journey: the templates drop the route
            // name, since the speaker is already talking about that transport.
            bool transportOnlyContext = context == ClueContextType.SpeechAboutTransport && journey.unspecificallyNamed;

            // Each of the three templates makes several seeded picks; every pick advances
            // _generateCount and so gets its own seed string.
            if(this.useSelfIntroingAnecdotalClue) {
                string knownPerson;
                if(context == ClueContextType.SpeechFromPassepartout) {
                    knownPerson = TweakElementFromArray(new List<string>() {
                        "I heard of someone who", "I was told of someone who", "I've heard about someone who"
                    });
                }
                else if(context == ClueContextType.InGame) {
                    knownPerson = TweakElementFromArray(new List<string>() {
                        "a brother", "a sister", "an aunt", "an uncle", 
                        "a friend", "an acquaintance", "a confidant"
                    });
                }
                else {
                    knownPerson = TweakElementFromArray(new List<string>() {
                        "my brother", "my father", "my mother", "my aunt", "my uncle", "my childhood sweetheart",
                        "my friend",
                        "I had a friend who", "I met a man who", "I met a woman who", "I knew a man who", "I knew a woman who"
                    });
                }

                string involvement = TweakElementFromArray(new List<string> {
                    "helped to build", "designed parts for", "once took", "always wanted to take", "used to talk about",
                    "saw the opening of"
                });

                statements.Add(knownPerson + " " + involvement + " " + routePartNamed + fromCityPart + " " + toCity);

                string pastUsage = TweakElementFromArray(new List<string> {
                    "used to work", "always wanted to travel", "had a wonderful time",
                    "had quite an adventure", "had a friend who worked", "had a friend who helped to build",
                    "was in an accident"
                });

                statements.Add(knownPerson + " " + pastUsage + " " + transportPrepReq + " " + routePartNamed + fromCityPart + " " + toCity);

                string residency = TweakElementFromArray(new List<string> {
                    "lived in", "worked in", "was on holiday in", "visited", 
                    "was stranded in", "was in", "stayed in"
                });


                string yearContext = TweakElementFromArray(new List<string> { "when", "in the year", "back when", 
                    "on the day", "just before", "just after",
                    "a year before", "long before", "after"
                });

                string eventAroundThen = TweakElementFromArray(new List<string> {
                    "opened", "suffered a fire", "doubled its fare", "went missing",
                    "became popular", "was hijacked", "was attacked",
                    "started taking passengers"
                });

                statements.Add(string.Join(" ", new string[] {
                    knownPerson,
                    residency, fromCity, yearContext, routePartNamed, toCity, eventAroundThen
                }));

                return TweakElementFromArray(statements) + ".";
            }

            // These statements are always candidates. The road-type one is added only when the
            // transport type maps to a road type.
            statements.Add(string.Format("{0} {1} linked {2} {3}", fromCity, haveHas, toCity, byTransport));

            if(roadType != null) {
                statements.Add(string.Format("{0} {1} connected {2} by {3}", fromCity, haveHas, toCity, roadType));
            }

            statements.Add(string.Format("{0} {1} be reached{2} {3}", TextFor_SecondCity(journey.destinationCity, context), lackNot, fromCityPart, byTransport));
            statements.Add(string.Format("you {0} get {1}{2}, {3}", lackNot, toCity, fromCityPart, byTransport));
            // Each verb adds two candidates. For "air" that gives four sentences, one set with
            // "travel" and one with "fly".
            foreach(string verb in options) {
                statements.Add(string.Format("one {0} {1} {2}{3} {4}", lackNot, verb, byTransport, fromCityPart, toCity));
                if(transportOnlyContext) {
                    statements.Add(string.Format("one {0} {1}{2} {3}", lackNot, verb, fromCityPart, toCity));
                }
                else {
                    statements.Add(string.Format("one {0} {1} {2} {3}{4} {5}", lackNot, verb, transportPrepReq, routePart, fromCityPart, toCity));                    
                }
            }

            // Frequency wording covers only unnamed journeys: 7 gives "daily", 1 "weekly", 2
            // "twice weekly", and 4 to 6 or more than 7 give "regular". Anything else, such as 3
            // or 0, gives "irregular"; 7 is tested before the >= 4 branch.
            if(journey.unspecificallyNamed) {
                string frequentAdjective;
                int normalDepartures = journey.info.departuresPerWeek;
                if(normalDepartures == 7) {
                    frequentAdjective = "daily";
                }
                else if(normalDepartures == 1) {
                    frequentAdjective = "weekly";
                }
                else if(normalDepartures == 2) {
                    frequentAdjective = "twice weekly";
                }
                else if(normalDepartures >= 4) {
                    frequentAdjective = "regular";
                }
                else {
                    frequentAdjective = "irregular";
                }

                if(transportOnlyContext) {
                    statements.Add(string.Format("there {0} a {1} service{2} {3}", haveHas, frequentAdjective, fromCityPart, toCity));
                }
                else {
                    statements.Add(string.Format("there {0} a {1} {2} service{3} {4}", haveHas, frequentAdjective, route, fromCityPart, toCity));
                }

                if(roadType != null) {
                    statements.Add(string.Format("there {0} a {1} service by {2}{3} {4}", haveHas, frequentAdjective, roadType, fromCityPart, toCity));
                }
            }

            // Tweak values 0 to 4 or an expensive fare enter this branch. Only the first true flag
            // in the order expensive, rough, luggage, slow, fast, cheap adds a caveat. If none
            // holds, the list stays empty, TweakElementFromArray returns an empty string and the
            // sentence ends plainly.
            if(TweakIntegerBelow(10) <= 4f || anExpensiveFare) {
                var caveatStatementOptions = new List<string>();

                // UI and InGame keep the caveat in the same sentence after a comma. Speech
                // contexts start a new sentence with "But" or "And".
                string stateConCopula = context == ClueContextType.UI || context == ClueContextType.InGame ? ", but" : ". But";
                string stateAddCopula = context == ClueContextType.UI || context == ClueContextType.InGame ? ", and" : ". And";
                string there = context == ClueContextType.InGame ? "that there was" : "there's";
                string statement = context == ClueContextType.InGame ? "that it was" : "it's";

                if(journey.isExpensive) {
                    string expenseDescription;
                    if(anExpensiveFare) {
                        int pounds = (int)fare.pounds;
                        int thousands = (pounds / 1000);
                        string prefix = string.Empty;
                        string further = string.Empty;

                        // Rounds the fare to thousands. For 2250, the remainder 250 gives "over"
                        // two thousand. For 2800, the remainder 800 gives "nearly" and bumps the
                        // count to three thousand. For 2500 it gives "about" two thousand "five
                        // hundred" pounds.
                        if(pounds % 1000 <= 300) {
                            prefix = "over";
                        }
                        else if(pounds % 1000 >= 700) {
                            prefix = "nearly";
                            thousands++;
                        }
                        else {
                            prefix = "about";
                            further = "five hundred ";
                        }

                        string amount = TextGen.Numbers.WordFromValue(thousands);
                        expenseDescription = string.Format("{0} {1} thousand {2}pounds", prefix, amount, further);
                    }
                    else {
                        List<string> expenseOptions = new List<string>() {
                            "expensive",
                            "very high",
                            "extortionate",
                            "well beyond most travellers",
                            "worth saving up for",
                            "prohibitive"
                        };
                        expenseDescription = TweakElementFromArray(expenseOptions);
                    }

                    caveatStatementOptions.Add(string.Format("{0} the fare {1} {2}", stateConCopula, haveHas, expenseDescription));
                }
                else if(journey.isRoughGoing) {
                    caveatStatementOptions.Add(string.Format("{0} the journey {1} a tiring one", stateConCopula, haveHas));
                }
                else if(journey.hasLimitedLuggage) {
                    caveatStatementOptions.Add(string.Format("{0} {1} not much room for luggage", stateConCopula, there));
                }
                else if(journey.isSlow) {
                    caveatStatementOptions.Add(string.Format("{0} {1} slow going", stateConCopula, statement));
                }
                else if(journey.isFast) {
                    List<string> fastOptions = new List<string>() {
                        "fast", "a rapid connection", "a high-speed journey", "quick", "efficient"
                    };
                    caveatStatementOptions.Add(string.Format("{0} {1} {2}", stateAddCopula, statement, TweakElementFromArray(fastOptions)));
                }
                else if(journey.isCheap) {
                    // "free" is decided by the journey info's listed cost equalling zero, not by
                    // the ticket fare computed above.
                    if(journey.info.cost == MoneyValue.zero) {
                        caveatStatementOptions.Add(string.Format("{0} {1} free", stateAddCopula, statement));
                    }
                    else {
                        caveatStatementOptions.Add(string.Format("{0} {1} cheap", stateAddCopula, statement));                        
                    }
                }

                return TweakElementFromArray(statements) + TweakElementFromArray(caveatStatementOptions) + ".";
            }
            else {
                return TweakElementFromArray(statements) + ".";
            }
        }

        /// <summary>
        /// Reads as "the &lt;incoming route&gt; from &lt;its start&gt; connects in &lt;city&gt;
        /// with the &lt;road type&gt; &lt;route/journey&gt; to &lt;destination&gt;". The road-type
        /// word is left out when there is none, and "in &lt;city&gt;" is left out in UI. Requires
        /// incomingJourney to be set.
        /// </summary>
        private string ContentForJourneyConnectsWithJourneyInContext(ClueContextType context) {
            string toCity = TextFor_SecondCity(journey.destinationCity, context);
            string incomingJourney = "the " + this.incomingJourney.info.routeNameForUseInClues + " from " + TextFor_City(this.incomingJourney.startCity, context);
            string byCity = TextFor_InCity(city, context);
            string route = RoadTypeForTransportType(journey.info.transportType);
            string noun = TweakElementFromArray(new List<string> { "route", "journey" });

            string statement;
            if(route != null) {
                statement = string.Format("{0} connects{1} with the {2} {3} to {4}.", incomingJourney, byCity, route, noun, toCity);
            }
            else {
                statement = string.Format("{0} connects{1} with the {2} to {3}.", incomingJourney, byCity, noun, toCity);
            }

            return statement;
        }

        /// <summary>
        /// city is the destination and viaCity the stop. " from here" is added only in speech about
        /// the city or transport, where the speaker is located.
        /// </summary>
        private string ContentForCityReachableViaCityInContext(ClueContextType context) {
            string adverb = TweakElementFromArray(new List<string> { "fastest", "quickest", "most efficient" });
            string destinationCity = TextFor_City(city, context);
            string hereCity = context == ClueContextType.SpeechAboutCity || context == ClueContextType.SpeechAboutTransport ? " from here" : string.Empty; 
            string preposition = TweakElementFromArray(new List<string> { "via", "through", "to go via" });
            string viaCity = TextFor_SecondCity(this.viaCity, context);

            return string.Format("the {0} way to {1}{2} is {3} {4}.",
                                  adverb, destinationCity, hereCity, preposition, viaCity);            
        }

        /// <summary>
        /// Scales maxBelow by TweakValueForString of the city name and clamps the top to maxBelow -
        /// 1. For example, 0.42 with 10 gives 4, and 1.0 with 10 gives 10, clamped to 9. The seed
        /// uses only the city name, so calls with the same maxBelow on one clue agree.
        /// </summary>
        private int TweakIntegerBelow(int maxBelow) {
            int result = Mathf.Min((int)(maxBelow * Static.random.TweakValueForString(city.name)), maxBelow - 1);
            return result;
        }

        /// <summary>
        /// The counter advances even for an empty list, so an empty pick still shifts the seeds of
        /// later picks. The seed joins the counter in words, the city name, the route title and the
        /// clue type number in words, so clues in the same city with different types or routes can
        /// word things differently.
        /// </summary>
        private string TweakElementFromArray(List<string> array) {
            _generateCount++;
            if(array == null || array.Count == 0) {
                return string.Empty;
            }
            string tweakSource = TextGen.Numbers.WordFromValue(_generateCount) + (city.name) + journeyRouteTitle + TextGen.Numbers.WordFromValue((int)clueType);
            return Static.random.TweakElementFromArrayWithSeedString<string>(array.AsReadOnly(), tweakSource);
        }

        /// <summary>
        /// Market lookups for the precious-item clue go through this game-data instance.
        /// </summary>
        private IGameData gameData {
            get { return Static.gameData; }
        }
    }
}
