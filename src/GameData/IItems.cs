/*
 * Item catalogue and carried-item queries: all items and held items, the quantity carried, and the
 * best item set for a purpose on a journey along with that set's available power.
 */
using System.Collections.Generic;
using GameResources.Items;
using UnityEngine;
using GameResources.MapData;

namespace GameData
{
	public interface IItems
	{
		ICollection<IItem> allItems { get; }

		ICollection<IItem> heldItems { get; }

		int CarriedQuantityOfItem(IItem currItem);

		IItemSet BestItemSetForPurposeOnJourney(ItemPurpose purpose, IJourneyInfo journey);

		ICollection<IItem> HeldItemsInItemSet(IItemSet itemSet);

	    float AvailablePowerOfItemSet(IItemSet itemSet);
	}

}
