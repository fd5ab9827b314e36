/*
 * Sets the prompt shown while an inventory item is dragged out of the luggage, and replaces it
 * with a short result message after the item is sold or dropped.
 */
using UnityEngine;
using Game.Luggage;
using GameData;
using Game.Player;
using GameResources.Items;

namespace GameViews.Item
{
	public class InventoryItemSaleLabelView : ItemSaleLabelView
	{
		public override void SetItemView(ItemView _itemView)
		{
			InventoryItem inventoryItem = ((InventoryItemView)_itemView).InventoryItem;
			MoneyValue price = inventoryItem.SellPriceIfPossible();
			string saleString = string.Empty;

			// The London check comes before the price check. When the next scheduled city is
			// London the item is returned to the wardrobe. Otherwise a positive price offers a
			// sale, and a zero or negative price offers a discard.
			if (player.nextScheduledCity.isLondon)
			{
				saleString = "Return the " + inventoryItem.item.displayName + " to the wardrobe?";
			}
			else if (price.pence > 0)
			{
				saleString = "Sell the " + inventoryItem.item.displayName + " for " + TextGen.Money.PriceInPounds(price) + "?";
			}
			else
			{
				saleString = "Discard " + inventoryItem.item.displayName + "?";
			}

			saleText.text = saleString;

			base.SetItemView(_itemView);
		}

		public void Sell ()
		{
			saleText.text = "Sold!";
		}

		public void Drop()
		{
			saleText.text = "Dropped!";
		}
	}
}
