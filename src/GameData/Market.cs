/*
 * Builds a market's list of items and prices for one city from an IMarkets source. The constructor
 * prices each item listed for the city and keeps those priced at zero or more. It then removes
 * items the player already carries (unique or trading items only) or has bought in the current
 * city. The list is fixed at construction, so later player actions do not change it. Display text
 * and suitcase details are read on demand from the city and the IMarkets source.
 */
using GameData.Journeys;
using GameResources.Items;
using GameResources.MapData;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace GameData
{
    /// <summary>
    /// Pairs an item with its price; both can be set only through the constructor.
    /// </summary>
    public struct MarketItem
    {
        public MarketItem(IItem item, MoneyValue price) : this()
        {
            this.item = item;
            this.price = price;
        }

        public IItem item
        {
            get;
            private set;
        }

        public MoneyValue price
        {
            get;
            private set;
        }
    }

    public class Market : IMarket
    {
        private ICityInfo _city;

        private IMarkets _markets;

        private List<MarketItem> _items = new List<MarketItem>();

        public Market(ICityInfo city, IMarkets markets)
        {
            _city = city;
            _markets = markets;

            foreach (IItem item in markets.marketsByCity[city])
            {
                MoneyValue price = markets.MarketPriceOfItemInCity(item, city, false);

                // Items priced below MoneyValue.zero are left out of the market.
                if (price >= MoneyValue.zero)
                    _items.Add(new MarketItem(item, price));
            }

            RemoveNotForSaleItems();
        }

        public ICityInfo city
        {
            get { return _city; }
        }

        public ReadOnlyCollection<MarketItem> items
        {
            get { return _items.AsReadOnly(); }
        }

        public string displayName
        {
            get { return city.market.marketName; }
        }

        public string displayDescription
        {
            get { return city.market.description; }
        }

        public bool sellsCases
        {
            get { return _markets.SuitcasesForSaleInMarket(city); }
        }

        public string casePrice
        {
            get { return TextGen.Money.PriceInPounds(_markets.PriceOfSuitcaseInMarket(city)); }
        }

        public bool SellsItem(IItem item)
        {
            foreach (var marketItem in items)
            {
                // The IItem operands make this a reference comparison.
                if (marketItem.item == item)
                    return true;
            }

            return false;
        }

        private void RemoveNotForSaleItems()
        {
            List<MarketItem> updatedItems = new List<MarketItem>();

            Game.Player.IPlayer player = dfPlayer;

            foreach (MarketItem marketItem in this._items)
            {
                IItem item = marketItem.item;
                // Only unique or trading items count as already owned. Other item types stay for
                // sale no matter how many the player carries.
                bool playerHasItem = (item.uniqueItem || item.type == ItemType.Trading) 
                    && player.CarriedQuantityOfItem(item) > 0;

                bool playerHasBoughtInThisCity = player.HaveBoughtItemInCurrentCity(item);

                // An item is kept only when neither condition holds.
                if (!(playerHasItem || playerHasBoughtInThisCity))
                    updatedItems.Add(marketItem);
            }

            this._items = updatedItems;
        }

        private static Game.Player.IPlayer dfPlayer
        {
            get { return Game.Static.player; }
        }
    }
}
