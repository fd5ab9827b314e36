namespace GameResources.Items
{
    using GameData;

    /// <summary>
    /// Base trading figures; markets start from these values.
    /// </summary>
    public interface IItemSaleStats {
        IItem owner { get; }
        MoneyValue basePrice { get; } // a price of 0 means 'not to be bought'.
        int baseQuantity { get; }
        /// <summary>
        /// Luggage slots the item takes up.
        /// </summary>
        int size { get; }

	}

}
