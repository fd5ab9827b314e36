/*
 * Describes one item: display texts, sale stats, type and icon, the continents and markets where
 * it can be bought or sold, the set it belongs to, and whether it works on a conversation
 * character with given tags. Each item points back to its owning IItemData, and IItemData maps
 * string keys to items and item sets, so the two refer to each other.
 */
namespace GameResources.Items
{
    using System.Collections.ObjectModel;
    using GameData;
    using global::GameResources.MapData;
    using UnityEngine;

    public interface IItem {
        IItemData owner { get; }
        string name { get; }
        string displayName { get; }
        string clueDisplayName { get; }
        string description { get; }
        string displayDescription { get; }
        string descriptionOfItem { get; }
        string shortDisplayName { get; }
        string article { get; }
        bool isPlural { get; }
        IItemSaleStats stats { get; }
        ItemType type { get; }
        string iconPath { get; }
        Sprite icon { get; }
        bool uniqueItem { get; }
        string timetableRegionText { get; }

        int inLondonMarketOnPlaythrough { get; }
        bool inLondonMarketOnAllPlaythroughs { get; }
        bool CanBePurchasedInContinent(string continent);
        ReadOnlyCollection<string> hardCodedPurchaseMarkets { get; } // Values are a list of continents (e.g. 'Europe') and the special word 'nowhere'.
        ReadOnlyCollection<string> hardCodedSaleMarkets { get; }

        IItemSet set { get; }
        string nameOfSet { get; }
		bool canBeUsed { get; } // eg. a timetable can be opened to reveal hidden clues.
		ReadOnlyCollection<string> npcTypes { get; }
		string dialogueToUseWithNPC { get; }
		bool DoesItemWorkOnCharacterWithCharacteristics(ReadOnlyCollection<string> tags);
        int healthBoostInConversationWithFogg { get; }
        bool isConsumedByNPC { get; }
        /// <summary>
        /// Takes the name of the city where the item was bought and returns a market name for
        /// selling it.
        /// </summary>
        string SaleMarketForItem(string purchaseCityName);
        bool IsUseableOnJourney(IJourneyInfo journey);
    }

}
