/*
 * Holds an item's sale figures, read once from a JSON token in the constructor and then exposed
 * read-only. The price arrives as a whole number of pence and is wrapped in a MoneyValue.
 */
using GameData;
using Newtonsoft.Json.Linq;

namespace GameResources.Items {
    public class ItemSaleStats : IItemSaleStats {
        private IItem _owner;
        private MoneyValue _basePrice;
        private int _baseQuantity;
        private int _size;


        /// <summary>
        /// Each figure comes from a named child of statsData and is stored as given, with no range
        /// check, so zero or negative values pass through.
        /// </summary>
        public ItemSaleStats(IItem owner, JToken statsData) {
            _owner = owner;
            _basePrice = MoneyValue.ForPence(statsData.ChildAsObject<int>("basePrice"));
            _baseQuantity = statsData.ChildAsObject<int>("baseQuantity");
            _size = statsData.ChildAsObject<int>("size");
        }


        public IItem owner {
            get { return _owner; }
        }

        public MoneyValue basePrice {
            get { return _basePrice; }
        }

        public int baseQuantity {
            get { return _baseQuantity; }
        }

        public int size {
            get { return _size; }
        }
    }
}
