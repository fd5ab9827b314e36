namespace GameResources.Items
{
    using Utils;

    /// <summary>
    /// All items and item sets, each keyed by name.
    /// </summary>
    public interface IItemData {
		ReadOnlyDictionary<string, IItem> items { get; }
		ReadOnlyDictionary<string, IItemSet> itemSets { get; }
    }
}
