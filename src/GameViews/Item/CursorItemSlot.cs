/*
 * Keeps an item slot under the mouse by moving it to the view's mouse position each frame, before
 * the base slot update.
 */
using UnityEngine;
using GameViews.Luggage;
using UnityEngine.UI;
using GameResources.Items;
using GameViews.Market;

namespace GameViews.Item {
	public class CursorItemSlot : ItemSlot {
		public MarketAndLuggageView marketAndLuggageView;
        protected override void Update() {
            this.transform.localPosition = this.marketAndLuggageView.localWorldMousePosition;

            base.Update();
        }
	}
}
