/*
 * Read-only lookups of items and item sets, keyed by string.
 */
namespace GameResources.Items
{

    public interface IItemData {
		Utils.ReadOnlyDictionary<string, IItem> items { get; }
		Utils.ReadOnlyDictionary<string, IItemSet> itemSets { get; }
    }
}
