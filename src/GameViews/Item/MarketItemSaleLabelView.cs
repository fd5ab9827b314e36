/*
 * Sale label for market items that asks to pack a free item or to buy a priced one for its price.
 */
using UnityEngine;
using GameViews.Luggage;
using Game.Luggage;
using GameData;
using GameResources.Items;
using UnityEngine.UI;

namespace GameViews.Item {
	public class MarketItemSaleLabelView : ItemSaleLabelView {
        public override void SetItemView(ItemView _itemView) {
            MoneyValue price = ((MarketItemView)_itemView).MarketItem.price;

            if (price.poundsFloat == 0f) {
	            saleText.text = "Pack the " + _itemView.item.displayName + "?";
	        } else {
	            saleText.text = "Buy for " + TextGen.Money.PriceInPounds(price) + "?";
	        }

            // Text is set first; the base call then attaches the view and runs the refresh.
            base.SetItemView(_itemView);
        }
	}
}
