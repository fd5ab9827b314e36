/*
 * Holds the enums for item purpose and item type, and the item-set contract: member items,
 * condition strings for the primary bribe and primary health effects, a scale of effect, and
 * purpose checks, optionally for a given journey.
 */
namespace GameResources.Items
{
    using System.Collections.ObjectModel;
    using global::GameResources.MapData;
    using UnityEngine;

    public enum ItemPurpose {
		Bribe,
		Health
	}

	public enum ItemType {
		Attire,
		Precious,
		Story,
		Social,
		Timetable,
		Trading
	}

	public interface IItemSet {
		string name { get;}
		string displayName { get; }
        ReadOnlyCollection<IItem> items { get; }
		string descriptionOfSet { get; }
		string conditionWithPrimaryBribeEffect { get; }
		string conditionWithPrimaryHealthEffect { get; }
		int scaleOfEffect { get;}
		bool ValidForJourneyAndPurpose(IJourneyInfo journey, ItemPurpose purpose);
		bool ValidForPurpose(ItemPurpose purpose);
	}

}
