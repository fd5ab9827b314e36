/*
 * Builds each city's market stock and prices items for buying and selling, with every random
 * choice drawn from Static.random keyed on names and other strings. Awake chains CreateGameMarkets
 * after the map data's load task and runs it again whenever a GameRandomSeedIndexChanged event
 * fires. The build pre-places hard-coded precious items, shuffles a pool of item copies, then
 * fills cities in order of distance east of London and publishes the result in _marketsByCity.
 * Pricing reads that map to learn which cities stock an item. Each item's sale market is derived
 * lazily by SaleMarketForItem from a recorded purchase city and then cached, so price queries can
 * write to these caches.
 */
using Game.Player;
using GameResources.Items;
using GameResources.MapData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using U3D.Threading.Tasks;
using UnityEngine;

namespace GameData {
    public class Markets : MonoBehaviour, IMarkets {

        #region Inspector variables
        public GameResources.MapData.IMapDataContainer _mapData;
        public GameResources.Items.IItemDataContainer _itemData;

        System.EventHandler<DynamicEvent.Args> _GameRandomSeedIndexChangedHandler;
        #endregion

        #region Get/Set
        /// <summary>
        /// True only once the continuation set up in Awake has run CreateGameMarkets after the map
        /// data loaded; false before Awake runs.
        /// </summary>
        public bool hasFinishedLoading {
            get {
                return _asyncLoadTask != null && _asyncLoadTask.IsCompleted;
            }
        }

        /// <summary>
        /// Lets callers chain work after the first market build; null until Awake runs.
        /// </summary>
        public Task asyncLoadTask {
            get {
                return _asyncLoadTask;
            }

        }

        /// <summary>
        /// Reads and writes go straight through to the Result of the container assigned in the
        /// inspector.
        /// </summary>
        public IMapData mapData {
            get { return _mapData.Result; }
            set { _mapData.Result = value; }
        }

        public IItemData itemData {
            get { return _itemData.Result; }
            set { _itemData.Result = value; }
        }

        /// <summary>
        /// The dictionary behind this view is replaced as a whole by each CreateGameMarkets run.
        /// </summary>
        public Utils.ReadOnlyDictionary<ICityInfo, ReadOnlyCollection<IItem>> marketsByCity { get { return _marketsByCity.AsReadOnly(); } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the city recorded by NotePurchaseMarketOfValuableItem, or null when none was
        /// recorded or SaleMarketForItem has already consumed it.
        /// </summary>
        public ICityInfo PurchaseCityForComputingSaleMarket(IItem item) {
            return _purchaseCityForComputingSaleMarket.GetOrDefault(item);
        }

        /// <summary>
        /// Lazy cache: a stored sale market is returned directly. Otherwise, if a purchase city was
        /// recorded, the sale market is derived from it and stored. Items with neither entry get
        /// null, which MarketPriceOfItemInCity treats as having no sale market.
        /// </summary>
        public ICityInfo SaleMarketForItem(IItem item) {
            ICityInfo result = _saleMarketForItem.GetOrDefault(item);

            if (result == null) {
                ICityInfo purchaseCityForCalculatingSaleMarket = PurchaseCityForComputingSaleMarket(item);

                if (purchaseCityForCalculatingSaleMarket != null) {
                    result = _saleMarketForItem[item] = SaleMarketForItemFromPurchaseCity(item, purchaseCityForCalculatingSaleMarket);

                    // Setting the entry to null means the sale market is derived only once per
                    // item; later calls are served from _saleMarketForItem.
                    _purchaseCityForComputingSaleMarket[item] = null;
                }
            }
            return result;
        }

        /// <summary>
        /// London never sells suitcases and Paris always does; any other city sells them when the
        /// tweak value of its display name exceeds 0.2.
        /// </summary>
        public bool SuitcasesForSaleInMarket(ICityInfo city) {
            if (city.isLondon) return false;
            if (city.name == "Paris") return true;
            return Static.random.TweakValueForString(city.displayName) > kProbabilityOfNoSuitcases;
        }

        /// <summary>
        /// Price runs from £5 to £20 by the tweak value of the continent string, so cities on the
        /// same continent feed the same input.
        /// </summary>
        public MoneyValue PriceOfSuitcaseInMarket(ICityInfo city) {
            return SupportingMaths.RoundToMeaningfulPrice(MoneyValue.Lerp(kSuitcasePriceRange[0], kSuitcasePriceRange[1], Static.random.TweakValueForString(city.continent)));
        }

        /// <summary>
        /// Example: a market price of £400 with baseQuantity 2 gives £200 per unit; a multiplier of
        /// 0.85 and distance 0.4 (factor 0.9) give £153 before rounding.
        /// </summary>
        public MoneyValue SalePriceOfItemInCity(IItem item, ICityInfo city) {
            float salePriceMultiplier = Mathf.Lerp(kSalePriceMultiplierRange[0], kSalePriceMultiplierRange[1], Static.random.TweakValueForString(city.displayName));

            // Mathf.Lerp clamps its input, so a city at distance 0 keeps the full price and one at
            // 1 or beyond gets 75% of it.
            float distanceFactor = Mathf.Lerp(1, 0.75f, city.distanceEastOfLondon);

            MoneyValue salePrice = MarketPriceOfItemInCity(item, city, true);

            // The market price covers the base quantity, so dividing gives a per-unit price.
            salePrice /= item.stats.baseQuantity;

            return SupportingMaths.RoundToMeaningfulPrice((salePrice * salePriceMultiplier) * distanceFactor);
        }

        /// <summary>
        /// Returns zero where there is no market, in London, or for an item with a zero base price.
        /// Returns £-1 (minus 240 pence) as a marker when the item cannot be bought here. Otherwise
        /// returns the base price times one of three factors, capped at £9,500 and rounded.
        /// </summary>
        public MoneyValue MarketPriceOfItemInCity(IItem item, ICityInfo currentLocation, bool selling) {
            MoneyValue price = item.stats.basePrice;

            bool cityHasMarket = currentLocation != null ? currentLocation.hasMarket : false;

            if (!cityHasMarket || currentLocation.isLondon || price == MoneyValue.zero) {
                return MoneyValue.zero;
            }

            float priceFactor = 1;

            bool buying = !selling;

            // These reads need _marketsByCity to be built, and SaleMarketForItem may compute and
            // cache the item's sale market as a side effect.
            bool includesItem = MarketsArrayFor(item).Contains(currentLocation); ;
            bool isSaleMarketForItem = SaleMarketForItem(item) == currentLocation;

            float rand = Static.random.TweakValueForString(item.name + currentLocation.name);

            // Buying is refused for items this city does not stock, at the item's own sale market,
            // and for every story item.
            if (buying && ((!includesItem || isSaleMarketForItem) || item.type == ItemType.Story)) {
                return MoneyValue.ForPounds(-1);
            }

            if (isSaleMarketForItem) {
                // The sale market pays 50 to 90 times the base price from the average of two tweak
                // values; for example, 0.2 and 0.6 average 0.4 and give a factor of 66.
                priceFactor = Mathf.Lerp(50, 90, (rand + Static.random.TweakValueForString(item.description)) / 2);
            }
            else if (includesItem && !isSaleMarketForItem) {
                // Jitter moves the distance by up to a quarter either way; distance 0.4 with rand
                // 0.9 gives 0.6, so the factor below is 0.8 + 3.2 × 0.6 = 2.72.
                float jitteredDistanceEast = Mathf.Clamp(currentLocation.distanceEastOfLondon + (rand - 0.5f) / 2f, 0f, 1f);

                // A timetable sold in a city that stocks it keeps its base price.
                if (selling && item.type == ItemType.Timetable) {
                    priceFactor = 1;
                }
                else {
                    // Factor runs from 0.8 at jitteredDistanceEast 0 up to 4 at jitteredDistanceEast 1.
                    priceFactor = Mathf.Lerp(kProbabiltyOfIncludingLocationSpecificValuable, 4, jitteredDistanceEast);
                }
            } 
            else {
                // As the price gets bigger, make the range of prices smaller.
                float x = (31f / Mathf.Pow(price.poundsFloat, 0.46f));
                // x is the top of the factor range; a base of £100 gives about 31 / 8.3 ≈ 3.7.
                // Non-trading items scale rand by 0.65, so only precious ones with rand of about
                // 0.77 or more get the 2.2 boost. Trading items get 1.5× and a further 2.2× when
                // rand exceeds 0.6.
                if (item.type != ItemType.Trading) {
                    rand = rand * 0.65f;
                    if (item.type == ItemType.Precious && rand >= 0.5f) {
                        x = x * 2.2f;
                    }
                }
                else {
                    x = x * 1.5f;
                    if (rand > 0.6) {
                        x = x * 2.2f;
                    }
                }

                // Bands rand so factors cluster: below 0.15 the price stays at base, 0.15–0.3 maps
                // to 0.05–0.1, 0.3–0.5 maps to 0.3–0.5, and anything higher maps to 0.9–1. For
                // example, rand 0.4 stays 0.4, so with x at 3.7 the factor is 1 + 2.7 × 0.4 ≈
                // 2.08.
                if (rand < 0.15f) {
                    rand = 0;
                }
                else if (rand < 0.3f) {
                    rand = Mathf.Lerp(0.05f, 0.1f, (rand - 0.15f) / 0.15f);

                }
                else if (rand < 0.5f) {
                    rand = Mathf.Lerp(0.3f, 0.5f, (rand - 0.3f) / (0.5f - 0.3f));
                }
                else {
                    rand = Mathf.Lerp(0.9f, 1f, (rand - 0.5f) / 0.5f);
                }

                priceFactor = Mathf.Lerp(1f, x, rand);
            }

            // The cap applies before rounding; a £200 base with factor 60 gives £12,000, which is
            // clamped to £9,500.
            return SupportingMaths.RoundToMeaningfulPrice(MoneyValue.Min(price * priceFactor, MoneyValue.ForPounds(kMaxSalePriceInPounds)));

        }

        /// <summary>
        /// Example (Strict): buying at £150 and selling at £400 passes, because 400 &gt; 300 and
        /// the £250 gain is at least £200. Example (Generous): buying at £150 and selling at £200
        /// fails, because 200 &gt; 180 but the £50 gain is below £120.
        /// </summary>
        public bool IsConsideredProfitableBuyingAndSellingItemAtPrice(
            IItem item, MoneyValue purchasePrice, MoneyValue salePrice, GenerousCriteria generousCriteria) {
            bool generousMode = generousCriteria == GenerousCriteria.Generous;

            float thresholdMultiplier = generousMode ? 1.2f : 2;
            MoneyValue thresholdIncrease = generousMode ? MoneyValue.ForPounds(120) : MoneyValue.ForPounds(200);

            return
                // You've bought the item at a price greater than 0.
                // Profit for Strict is more than twice the buy price, and at least a £200 gain.
                // Profit for Generous is more than 120% of the buy price, and at least a £120 gain.
                ((purchasePrice > MoneyValue.zero) &&
                    ((salePrice > (purchasePrice * thresholdMultiplier)) &&
                    (salePrice - purchasePrice) >= thresholdIncrease)
                ) ||

                // If you bought and sold an item at zero, you can still get a legit text of 'profit' to appear.
                // This needs to check two things:
                // 1) That there's enough payout to be worth considering.
                // 2) The sale price beats the item's base price.
                (
                    purchasePrice == MoneyValue.zero &&
                    salePrice > thresholdIncrease &&
                    salePrice > item.stats.basePrice
                );
        }

        /// <summary>
        /// Prefers the item's stored or lazily derived sale market. Otherwise it scans visible
        /// cities east of the purchase city for the best Strict-profitable sale price. Returns null
        /// when no city qualifies.
        /// </summary>
        public ICityInfo PremiumMarketForItemFromCity(IItem item, ICityInfo purchaseCity) {

            ICityInfo premiumMarketForItem = null;

            ICityInfo storedSaleMarket = SaleMarketForItem(item);
            if (storedSaleMarket != null) {
                premiumMarketForItem = storedSaleMarket;
            }
            else {
                MoneyValue price;

                // If you didn't come from a city, pick one of the item's purchase markets and use the base price.

                if (purchaseCity == null) {
                    // With no starting city, one of the item's hard-coded purchase market names is
                    // chosen by the item's name, so this path needs hardCodedPurchaseMarkets to be
                    // set.
                    var userHardCodedPurchaseMarkets = mapData.cities;

                    purchaseCity = userHardCodedPurchaseMarkets[Static.random.TweakElementFromArrayWithSeedString(item.hardCodedPurchaseMarkets, item.name)];

                    price = item.stats.basePrice;
                }
                else {
                    price = MarketPriceOfItemInCity(item, purchaseCity, false);
                }

                // Uses the game's visible cities rather than the full map list.
                List<ICityInfo> citiesEast = MapUtils.OrderedCitiesFromListEastOfStartCity(gameData.cities.visibleCities, purchaseCity);

                if (citiesEast.Count > 0) {
                    MoneyValue highestValue = MoneyValue.zero;
                    int citiesChecked = 0;
                    // Only profitable cities count toward the limit. The loop stops after four of
                    // them, and the highest sale price among them wins.
                    foreach (ICityInfo checkCity in citiesEast) {
                        MoneyValue salePriceCheck = SalePriceOfItemInCity(item, checkCity);

                        if (IsConsideredProfitableBuyingAndSellingItemAtPrice(item, price, salePriceCheck, GenerousCriteria.Strict)) {
                            if (salePriceCheck > highestValue) {
                                premiumMarketForItem = checkCity;
                                highestValue = salePriceCheck;
                            }
                            citiesChecked += 1;
                            if (citiesChecked >= 4) break;
                        }
                    }
                }
            }

            return premiumMarketForItem;
        }

        #endregion

        #region Unity Methods

        void Awake() {
            // The first build runs only after the map data's load task finishes, and asyncLoadTask
            // completes after that build.
            _asyncLoadTask = mapData.asyncLoadTask.ContinueWith(delegate (Task task) { CreateGameMarkets(); });
            // The handler is kept so OnDestroy can remove this exact delegate; every seed-index
            // change rebuilds the stock for the new seed.
            _GameRandomSeedIndexChangedHandler = DynamicEvent.AddListener("GameRandomSeedIndexChanged", delegate (object source, DynamicEvent.Args args) { CreateGameMarkets(); });
        }

        void OnDestroy() {
            // Removing the listener stops a destroyed component from being rebuilt on later seed
            // changes.
            DynamicEvent.RemoveListener("GameRandomSeedIndexChanged", _GameRandomSeedIndexChangedHandler);
        }

        #endregion

        #region Constants
        /// <summary>
        /// Minimum and maximum number of items a city stocks; CreateGameMarkets also uses the
        /// maximum to size the shared pool.
        /// </summary>
        readonly int[] kNumberOfItemsForSale = { 3, 6 };

        /// <summary>
        /// Range of the city-specific multiplier used by SalePriceOfItemInCity.
        /// </summary>
        readonly float[] kSalePriceMultiplierRange = { 0.75f, 0.95f };

        readonly MoneyValue[] kSuitcasePriceRange = { MoneyValue.ForPounds(5), MoneyValue.ForPounds(20) };

        /// <summary>
        /// Total item size one market can hold.
        /// </summary>
        const int KMaxNumberOfSlotsInMarket = 10;

        /// <summary>
        /// Copies of each common item placed in the pool, as a multiple of commonItems and indexed
        /// by the integer value of ItemType; entries of 0 add no copies.
        /// </summary>
        readonly float[] kRarityMultiplier = { 1.8f, 0, 0, 0.8f, 0.8f, 1.0f };

        const int kLondonBonusBoost = 0;

        /// <summary>
        /// Used both as the chance that a hard-coded precious item is placed and as the low end of
        /// the stocked-city price factor.
        /// </summary>
        const float kProbabiltyOfIncludingLocationSpecificValuable = 0.8f;

        const float kProbabilityOfNoSuitcases = 0.2f;

        /// <summary>
        /// Upper limit on any price from MarketPriceOfItemInCity, in pounds.
        /// </summary>
        const int kMaxSalePriceInPounds = 9500;
        #endregion

        #region Private Fields

        /// <summary>
        /// Maps each city to its stock; replaced as a whole at the end of each CreateGameMarkets
        /// run.
        /// </summary>
        Dictionary<ICityInfo, ReadOnlyCollection<IItem>> _marketsByCity;

        /// <summary>
        /// Purchase city noted for precious and story items; SaleMarketForItem reads it once and
        /// then sets it to null.
        /// </summary>
        Dictionary<IItem, ICityInfo> _purchaseCityForComputingSaleMarket = new Dictionary<IItem, ICityInfo>();

        // Not all items appear in markets. And ones that do are computed lazily when asked for.
        Dictionary<IItem, ICityInfo> _saleMarketForItem = new Dictionary<IItem, ICityInfo>();

        /// <summary>
        /// Continuation of the map data's load task that runs the first build.
        /// </summary>
        Task _asyncLoadTask;
        #endregion

        #region Private Methods

        /// <summary>
        /// Works in three passes: pre-place hard-coded precious items and build a pool of item
        /// copies, shuffle the pool, then fill cities from it. Results go into a local dictionary
        /// that is published only at the end.
        /// </summary>
        void CreateGameMarkets() {
            var userCities = mapData.cities;
            var userItems = itemData.items;

            var numCities = userCities.Count;
            var numItems = userItems.Count;

            Dictionary<ICityInfo, List<IItem>> itemsForSaleInCity = new Dictionary<ICityInfo, List<IItem>>();

            // Example: 40 cities and 20 items give 240 / 15 = 16 as commonItems.
            var commonItems = Mathf.CeilToInt(numCities * kNumberOfItemsForSale[1] /
            (numItems * 0.75f));

            List<IItem> itemOrderForSale = new List<IItem>();

            // Items are visited in name order, so the same data always feeds the seeded choices in
            // the same sequence.
            foreach (IItem item in userItems.Values.OrderBy(item => item.name)) {
                int amountToSell;

                if (item.type == ItemType.Precious) {
                    if (item.hardCodedPurchaseMarkets != null) {
                        // Probes the item's hard-coded markets from a seeded start, skipping
                        // cities that already hold a pre-placed item, and wraps to the start once.
                        // If a second wrap would be needed, every listed city is taken and the
                        // item is dropped.
                        int seedOffset = Static.random.TweakIndexForArrayWithSeedString(item.hardCodedPurchaseMarkets.Count, item.name);

                        bool hasRolledOver = false;
                        bool itemGoesAtAll = true;

                        while (itemsForSaleInCity.ContainsKey(userCities[item.hardCodedPurchaseMarkets[seedOffset]])) {
                            seedOffset += 1;

                            // If we hit the end of the array of cities, start again at the start of the list of cities.
                            // Avoid infinite looping by making sure the offset we apply to the seed only advances once.

                            if (seedOffset == item.hardCodedPurchaseMarkets.Count) {
                                if (hasRolledOver) {
                                    itemGoesAtAll = false;
                                    break;
                                }
                                else {
                                    seedOffset = 0;
                                    hasRolledOver = true;
                                }
                            }

                        }

                        // Hard-coded precious items never enter the shared pool. With probability
                        // 0.8 they are placed directly in the probed city, which then starts with
                        // only that item.
                        amountToSell = 0;

                        if (Static.random.TweakValueForString(item.name) < kProbabiltyOfIncludingLocationSpecificValuable && itemGoesAtAll) {
                            ICityInfo assignedMarket = userCities[item.hardCodedPurchaseMarkets[seedOffset]];
                            itemsForSaleInCity[assignedMarket] = new List<IItem>() { item };
                            NotePurchaseMarketOfValuableItem(item, assignedMarket);
                        }
                    }
                    else {
                        // Add this valuable item into exactly one random market.
                        amountToSell = 1;
                    }
                }
                else {
                    // Example: commonItems 16 with a multiplier of 1.8 gives (int)28.8 = 28
                    // copies.
                    amountToSell = (int)(commonItems * kRarityMultiplier[(int)item.type]);
                }

                for (int i = 0; i < amountToSell; ++i) {
                    itemOrderForSale.Add(item);
                }

                // Story items with hard-coded purchase markets get a noted purchase city, from
                // which SaleMarketForItem later derives a sale market. Other story items get a
                // sale market straight from the fallback list.
                if (item.type == ItemType.Story) {

                    if (item.hardCodedPurchaseMarkets != null) {
                        NotePurchaseMarketOfValuableItem(item, userCities[Static.random.TweakElementFromArrayWithSeedString(item.hardCodedPurchaseMarkets, item.name)]);
                    }
                    else {
                        _saleMarketForItem[item] = RandomFallbackMarketFor(item);
                    }
                }

            }

            int numberOfItemsInOrderForSale = itemOrderForSale.Count;

            // Swaps each position with a seeded index over the whole list. The key mixes position
            // and name, so copies of one item get different swaps.
            for (int i = 0; i < numberOfItemsInOrderForSale; ++i) {
                IItem item = itemOrderForSale[i];
                itemOrderForSale.Swap(i, Static.random.TweakIndexForArrayWithSeedString(itemOrderForSale.Count, i + item.name));

            }

            // Cities are filled from nearest to farthest east, and each one takes from the shared
            // pool, so nearer cities choose first.
            foreach (ICityInfo city in userCities.Values.OrderBy(city => city.distanceEastOfLondon)) {
                List<IItem> saleList = itemsForSaleInCity.GetOrDefault(city);
                if (saleList == null) {
                    saleList = new List<IItem>();
                }
                else {
                    saleList = saleList.CopyShallow();
                }

                // Target count is 3 to 6 for tweak values below 1 (for example, 0.5 gives 5); a
                // value of exactly 1 gives 7.
                int quantityOfItemToBuy = (int)Mathf.Lerp(kNumberOfItemsForSale[0], kNumberOfItemsForSale[1] + 1, Static.random.TweakValueForString(city.name));

                bool hasAddedOneTimetable = false;

                int sizeOfMarket = KMaxNumberOfSlotsInMarket;

                // London also gets the items flagged for the current playthrough (seedIndex + 1)
                // or for every playthrough, and a timetable among them blocks further timetables.
                if (city.isLondon) {
                    foreach (IItem item in userItems.Values) {
                        if (item.inLondonMarketOnPlaythrough == Static.random.seedIndex + 1 || item.inLondonMarketOnAllPlaythroughs) {
                            saleList.Add(item);
                            if (item.type == ItemType.Timetable) {
                                hasAddedOneTimetable = true;
                            }
                        }
                    }
                }

                int sizeOfItemsForSale = ItemUtils.SumOfSizesOf(saleList);
                // Any pre-placed or London item counts as the expensive slot being used, so such a
                // city takes no precious item from the pool.
                bool hasAddedOneExpensiveThing = sizeOfItemsForSale > 0;

                if (city.hasMarket) { // If there's a market here, go through the generated ones and add matches.
                    // Walks the pool from the end and stops at the target count or the size limit;
                    // counting down keeps unvisited indices valid after RemoveAt. Accepted copies
                    // are removed, so no two cities take the same copy. A city takes one copy per
                    // item, no precious item in London or once the expensive slot is used, at most
                    // one timetable, and only items purchasable on its continent.
                    for (int i = itemOrderForSale.Count - 1; (i >= 0) && (saleList.Count < quantityOfItemToBuy) && (sizeOfItemsForSale < sizeOfMarket); --i) {
                        IItem item = itemOrderForSale[i];
                        if (saleList.Contains(item) == false && sizeOfItemsForSale + item.stats.size <= sizeOfMarket) {
                            if (!(city.isLondon || hasAddedOneExpensiveThing) || item.type != ItemType.Precious) {
                                if (!hasAddedOneTimetable || item.type != ItemType.Timetable) {
                                    if (item.CanBePurchasedInContinent(city.continent)) {
                                        sizeOfItemsForSale += item.stats.size;
                                        saleList.Add(item);
                                        itemOrderForSale.RemoveAt(i);

                                        if (item.type == ItemType.Precious) {
                                            hasAddedOneExpensiveThing = true;
                                            // Records the city so the item's sale market can later
                                            // be derived from it.
                                            NotePurchaseMarketOfValuableItem(item, city);
                                        }
                                        else if (item.type == ItemType.Timetable) {
                                            hasAddedOneTimetable = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Every city gets an entry, left empty when nothing was placed.
                itemsForSaleInCity[city] = saleList;
            }

            // Lists are wrapped read-only and published through a single assignment, so readers
            // never see a half-built map.
            var marketsByCity = new Dictionary<ICityInfo, ReadOnlyCollection<IItem>>();

            foreach (var cityKeyValue in itemsForSaleInCity) {
                marketsByCity[cityKeyValue.Key] = itemsForSaleInCity[cityKeyValue.Key].AsReadOnly();
            }

            _marketsByCity = marketsByCity;
        }

        /// <summary>
        /// Overwrites any purchase city recorded earlier for the item.
        /// </summary>
        void NotePurchaseMarketOfValuableItem(IItem item, ICityInfo city) {
            _purchaseCityForComputingSaleMarket[item] = city;
        }

        /// <summary>
        /// Picks one of three fixed city keys by the item's description, so all three must be keys
        /// in mapData.cities.
        /// </summary>
        ICityInfo RandomFallbackMarketFor(IItem item) {
            List<string> fallbackCities = new List<string>() { "PontaDelgada", "Lisbon", "NewYork" };

            string cityName = Static.random.TweakElementFromArrayWithSeedString(fallbackCities.AsReadOnly(), item.descriptionOfItem);

            return mapData.cities[cityName];
        }

        /// <summary>
        /// Uses a hard-coded sale market chosen by the purchase city's name when the item has one.
        /// Otherwise it picks among market cities a little east of the purchase city, falling back
        /// to RandomFallbackMarketFor.
        /// </summary>
        ICityInfo SaleMarketForItemFromPurchaseCity(IItem item, ICityInfo purchaseCity) {
            Utils.ReadOnlyDictionary<string, ICityInfo> userCities = mapData.cities;

            ICityInfo fallbackMarket;
            if (item.hardCodedSaleMarkets != null) {
                fallbackMarket = userCities[Static.random.TweakElementFromArrayWithSeedString(item.hardCodedSaleMarkets, purchaseCity.name)];
            }
            else {
                float distanceFromLondon = purchaseCity.distanceEastOfLondon;
                float lowerRange = Mathf.Lerp(0.03f, 0.08f, distanceFromLondon);
                float upperRange = Mathf.Lerp(0.07f, 0.12f, distanceFromLondon);

                fallbackMarket = RandomFallbackMarketFor(item);

                // Candidates are cities east of the purchase city, re-sorted nearest first by
                // DistanceFrom.
                List<ICityInfo> oldSaleMarketList = MapUtils.OrderedCitiesFromListEastOfStartCity(userCities.Values, purchaseCity);

                oldSaleMarketList.Sort((ICityInfo lhs, ICityInfo rhs) => lhs.DistanceFrom(purchaseCity).CompareTo(rhs.DistanceFrom(purchaseCity)));

                List<ICityInfo> lessThan1000SalePriceSaleMarketList = new List<ICityInfo> { };
                foreach (ICityInfo city in oldSaleMarketList) {
                    // Example at distance 0.5: lower is 0.055 and upper is 0.095. Cities beyond
                    // 0.555 qualify; those below 0.595 are always added, and farther ones only
                    // while fewer than 8 are listed.
                    if (city.hasMarket == true && !city.isLondon && city.distanceEastOfLondon > distanceFromLondon + lowerRange) {
                        if (city.distanceEastOfLondon < distanceFromLondon + upperRange || lessThan1000SalePriceSaleMarketList.Count < 8) {
                            lessThan1000SalePriceSaleMarketList.Add(city);
                        }
                    }
                }

                // When no candidate qualifies, the fallback chosen above is returned.
                if (lessThan1000SalePriceSaleMarketList.Count > 0) {
                    fallbackMarket = Static.random.TweakElementFromArrayWithSeedString(lessThan1000SalePriceSaleMarketList.AsReadOnly(), item.name);
                }
            }

            return fallbackMarket;
        }

        /// <summary>
        /// Creates a new Market on each call; no instance is cached.
        /// </summary>
        public IMarket MarketForCity(ICityInfo city) {
            return new Market(city, this);
        }

        /// <summary>
        /// Scans every city's stock and returns each city whose list contains the item.
        /// </summary>
        ReadOnlyCollection<ICityInfo> MarketsArrayFor(IItem item) {
            List<ICityInfo> result = new List<ICityInfo>();

            foreach (var cityItemsPair in marketsByCity) {
                var city = cityItemsPair.Key;
                var items = cityItemsPair.Value;
                if (items.Contains(item)) {
                    result.Add(city);
                }
            }

            return result.AsReadOnly();
        }

        IGameData gameData { get { return Static.gameData; } }


        #endregion
    }
}
