/*
 * Item label that fills in the item's description and its effect text; the effect text comes from
 * the item's details, not from a field set by hand.
 */
using Game.Player;
using GameData;
using GameResources.Items;
using GameViews.Market;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Item {
	public class ItemDescriptionView : ItemLabelView {
        public Text descriptionText;
        public Text effectText;
        public Text priceText;

        protected override void Awake() {
            base.Awake();
        }

        protected override void RefreshText() {
            // Runs on each refresh, so both texts follow the current item of the item view.
            this.descriptionText.text = this.itemView.item.displayDescription;
            this.effectText.text = TextGen.DetailTextForItem(this.itemView.item);
        }
    }
}
