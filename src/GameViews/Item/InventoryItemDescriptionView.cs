/*
 * Shows an inventory item's sell price. The price and the "sell for" label are hidden when the
 * item would sell for nothing, and then the base text refresh runs.
 */
using Game.Luggage;
using GameData;
using UnityEngine.UI;

namespace GameViews.Item
{
	public class InventoryItemDescriptionView : ItemDescriptionView
	{
		public Text sellForText;

		protected override void RefreshText()
		{
			MoneyValue sellPrice = ((InventoryItemView)itemView).InventoryItem.SellPriceIfPossible();
			sellForText.gameObject.SetActive(sellPrice.pence > 0);
			priceText.gameObject.SetActive(sellPrice.pence > 0);
			priceText.text = TextGen.Money.PriceInPounds(sellPrice);

			base.RefreshText();
		}
	}
}
