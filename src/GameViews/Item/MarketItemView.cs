/*
 * Market item that the player drags from the market grid into a suitcase. While the item is held,
 * its sale label shows only over a suitcase it fits in. Its scale and name opacity follow how far
 * the item is between the market and the luggage. On release it tries to buy into the hovered
 * suitcase. On success it is swapped for a new inventory item view created by that suitcase, and
 * its own slot and view are destroyed. On any failure it goes back to its saved slot at the market
 * grid's scale.
 */
using UnityEngine;
using GameViews.Luggage;
using Game.Luggage;
using GameData;
using GameResources.Items;
using Game.Player;
using Game;
using UnityEngine.UI;

namespace GameViews.Item {
	public class MarketItemView : ItemView {
        private static IGameData gameData { get { return GameData.Static.gameData; } }
        private static IPlayer player { get { return Game.Static.player; } }

        public CanvasGroup canvasGroup;

        private MarketItem marketItem;
        public MarketItem MarketItem {
            get {
                return this.marketItem;
            }

            set {
                this.marketItem = value;
                // Setting the market item also sets the base item, so base rendering and buying
                // use the same item.
                this.item = this.marketItem.item;
            }
        }
        /// <summary>
        /// Starts at full opacity; Update drives the canvas group alpha from it each frame.
        /// </summary>
        public FloatTween opacityTween = new FloatTween(1f);

        private MarketItemDescriptionView itemDescriptionView { get { return this.itemDescription as MarketItemDescriptionView; } }
        private MarketItemSaleLabelView itemSaleLabelView { get { return this.itemSaleLabel as MarketItemSaleLabelView; } }

        protected override void Awake() {
            this.gameObject.name = "Market Item";

            base.Awake();
        }

        protected override void Update() {

            // Shown only while held and over a suitcase where the item fits.
            this.itemSaleLabelView.Showing = this.isHeld && this.marketAndLuggageView.luggageView.hoveredSuitcaseView != null && this.CanFitInHoveredSuitcaseAsInventoryItem();
            
            this.gameObject.name = "Inventory Item (" + this.marketItem.item.displayName + ")";
            
            opacityTween.Loop();
            canvasGroup.alpha = opacityTween.currentValue;

            base.Update();
        }

        protected override void UpdateImageSize() {
            if (this.marketAndLuggageView.luggageView.suitcases.Count > 0) {
                // Ratio of the suitcase item scale to the market grid scale; a suitcase factor of
                // 0.5 over a grid factor of 1 gives 0.5.
                float scaleFactorInSuitcase = this.marketAndLuggageView.luggageView.suitcases[0].itemContainer.scaledItemScaleFactor / this.marketAndLuggageView.marketView.marketItemGrid.itemScaleFactor;
                // At normalized distance 0.5 with a 0.5 ratio, the scale is 0.75.
                this.rectTransform.localScale = Vector3.one * Mathf.Lerp(1, scaleFactorInSuitcase, this.marketAndLuggageView.normalizedMarketSuitcaseDistance);
                // The name fades twice as fast as the distance grows; alpha reaches 0 at distance
                // 0.5.
                this.nameText.color = new Color(this.nameText.color.r, this.nameText.color.g, this.nameText.color.b, 1 - (this.marketAndLuggageView.normalizedMarketSuitcaseDistance * 2f));
            }

            base.UpdateImageSize();
        }

        public override void Release(bool allowChange = true) {
            base.Release(allowChange);

            SuitcaseView suitcaseView = this.marketAndLuggageView.luggageView.hoveredSuitcaseView;
            
            // A release with changes disallowed, or one not over a suitcase, always returns the
            // item to the market.
            if (allowChange == false || this.marketAndLuggageView.luggageView.hoveredSuitcaseView == null) {
                this.RestoreToSavedSlot();
            } else {
                SuitcasePosition suitcasePosition = this.GetSuitcasePosition();

                if (this.CanFitInSuitcaseAsInventoryItem(suitcaseView.suitcase, suitcasePosition)) {
                    this.TryBuyItem(suitcaseView, suitcasePosition);
                } else {
                    this.RestoreToSavedSlot();
                }
            }
        }

        override protected void RestoreToSavedSlot() {
            // Resets the scale to the market grid's before the base restore runs.
            this.scaleFactor = this.marketAndLuggageView.marketView.marketItemGrid.itemScaleFactor;
            base.RestoreToSavedSlot();
        }

        private void TryBuyItem(SuitcaseView suitcaseView, SuitcasePosition suitcasePosition) {
            // Buying happens only if the player accepts the purchase; a refusal sends the item
            // back.
            if (player.BuyItemFromMarket(this.item, this.marketItem.price, suitcaseView.suitcase, suitcasePosition)) {

                // Plays a coin sound only for a nonzero price and only when game audio exists.
                if (marketItem.price.pence > 0 && Game.Static.gameAudio != null) {
                    Game.Static.gameAudio.sfxController.PlayCoin(marketItem.price);
                }

                this.ConvertToInventoryItemView(suitcaseView);

                // A ghost suitcase under the drop is also bought once the item is placed in it.
                if (this.marketAndLuggageView.luggageView.hoveredSuitcaseView.ghost) {
                    this.marketAndLuggageView.luggageView.hoveredSuitcaseView.Buy();
                }

                this.marketAndLuggageView.InventoryChanged();
            } else {
                this.RestoreToSavedSlot();
            }
        }

        private void ConvertToInventoryItemView(SuitcaseView suitcaseView) {
            // Reads the suitcase's most recently added item, so this must run straight after a
            // successful buy.
            InventoryItem inventoryItem = suitcaseView.suitcase.recentlyAddedInventoryItem;
            InventoryItemView inventoryItemView = suitcaseView.CreateItemView(inventoryItem);
            // The new view starts where this one was dropped.
            inventoryItemView.transform.position = this.transform.position;

            this.marketAndLuggageView.marketView.DestroyItemSlot(this.savedSlot);
            this.marketAndLuggageView.marketView.DestroyItemView(this);
        }

        private InventoryItem GetInventoryItemFromItem(Suitcase suitcase, GameResources.Items.IItem item) {
            foreach (InventoryItem inventoryItem in suitcase.contents) {
                if (item == inventoryItem.item) {
                    return inventoryItem;
                }
            }
            Debug.LogError("MarketItemView: Shouldn't get here!");
            return null;
        }

        override protected ItemDescriptionView InstantiateItemDescription() {
            // Uses the market prefabs, so the casts in the description and sale label properties
            // succeed.
            return GameObject.Instantiate(this.marketAndLuggageView.assetDatabase.marketItemDescriptionView);
        }

        override protected ItemSaleLabelView InstantiateItemSaleLabel() {
            return GameObject.Instantiate(this.marketAndLuggageView.assetDatabase.marketItemSaleLabelView);
        }
    }
}
