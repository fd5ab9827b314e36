/*
 * Description label for market items that adds a price line. The price line is hidden for free
 * items, and the effect text is re-aligned to match.
 */
using GameViews.Luggage;
using GameResources.Items;
using GameData;

namespace GameViews.Item {
    public class MarketItemDescriptionView : ItemDescriptionView {
        protected override void RefreshText() {
            // Requires the attached item view to be a MarketItemView, or the cast throws.
            MoneyValue price = ((MarketItemView)this.itemView).MarketItem.price;

            priceText.gameObject.SetActive(price.poundsFloat > 0f);
            priceText.text = TextGen.Money.PriceInPounds(price);
            // With a price shown the effect text is left-aligned beside it; a free item centres
            // it.
            this.effectText.alignment = price.poundsFloat > 0f ? UnityEngine.TextAnchor.MiddleLeft : UnityEngine.TextAnchor.MiddleCenter;

            base.RefreshText();
        }
    }
}
