// displays the items sold by the market of the current city
using UnityEngine.UI;
using UnityEngine;
using GameData;
using Game.Player;
using System.Collections.Generic;
using GameViews.Item;

namespace GameViews.Market
{
    /// <summary>
    /// Lists the current city's market items as item views and arranges them in a grid. It resizes
    /// itself to fit the title, subtitle and grid every frame.
    /// </summary>
    public class MarketView : ItemContainerViewBase
    {
        public Text titleText;
        public Text subtitleText;

        public MarketItemGrid marketItemGrid;

        /// <summary>
        /// Created in Init. InitItemView adds to it and DestroyItemView removes from it, so it must
        /// exist before any item view is made.
        /// </summary>
        List<ItemView> itemViews;

        CanvasGroup canvasGroup;

        public IMarket Market
        {
            get { return player.marketForCurrentCity; }
        }

        static IGameData gameData
        {
            get { return GameData.Static.gameData; }
        }

        static IPlayer player
        {
            get { return Game.Static.player; }
        }

        protected override void Update()
        {
            // Example: a title of 40, subtitle of 30 and grid of 500 give a height of 570.
            float newHeight = titleText.rectTransform.GetHeight() + subtitleText.rectTransform.GetHeight() + marketItemGrid.rectTransform.GetHeight();
            rectTransform.SetHeight(newHeight);

            base.Update();
        }

        public override void Init(MarketAndLuggageView marketAndLuggageView)
        {
            itemViews = new List<ItemView>();

            base.Init(marketAndLuggageView);
            marketItemGrid.Init(this.marketAndLuggageView);
            canvasGroup = GetComponent<CanvasGroup>();
        }

        public override void Show()
        {
            titleText.text = Market.displayName.ToUpper();
            subtitleText.text = Market.displayDescription;
            // The subtitle is hidden when the market has no description.
            subtitleText.gameObject.SetActive(!subtitleText.text.IsNullOrEmpty());

            // Becomes visible here. ClearAndHide sets the alpha back to 0.
            canvasGroup.alpha = 1f;

            base.Show();
        }

        public override void ClearAndHide()
        {
            // Item views are destroyed before the grid layout is torn down.
            ClearItemViews();

            marketItemGrid.DestroyGridLayout();

            canvasGroup.alpha = 0f;

            base.ClearAndHide();
        }

        protected void ClearItemViews()
        {
            // Iterates backwards because DestroyItemView removes each view from itemViews.
            for (int i = itemViews.Count - 1; i >= 0; i--)
            {
                DestroyItemView(itemViews[i]);
            }

            itemViews.Clear();
        }

        protected override void CreateItemViews()
        {
            foreach (var marketItem in Market.items)
            {
                CreateItemView(marketItem, true);
            }

            // Arranged once, after every market item has its view.
            marketItemGrid.Arrange(itemViews);
        }

        public MarketItemView CreateItemView(MarketItem marketItem, bool onOpen)
        {
            var newItemView = InstantiateItemView();
            InitItemView(newItemView, marketItem);

            if (onOpen)
            {
                // The fade tweens from 0 to 1 using a curve that is linear from (0.5, 0) to (1,
                // 1). Alpha is set to 0 first so the item starts invisible.
                newItemView.opacityTween.Tween(0, 1, 0.25f, AnimationCurve.Linear(0.5f, 0f, 1, 1));
                newItemView.canvasGroup.alpha = 0f;
            }

            return newItemView;
        }

        MarketItemView InstantiateItemView()
        {
            return Instantiate<MarketItemView>(marketAndLuggageView.assetDatabase.marketItemView);
        }

        ItemView InitItemView(MarketItemView itemView, MarketItem marketItem)
        {
            itemView.MarketItem = marketItem;
            itemViews.Add(itemView);

            return InitItemView(itemView);
        }

        public override void DestroyItemView(ItemView itemView)
        {
            itemViews.Remove(itemView);
            base.DestroyItemView(itemView);
        }


        /// <summary>
        /// The slot is removed from the grid row that holds it. The base method handles it only
        /// when no row contains it.
        /// </summary>
        public override void DestroyItemSlot(ItemSlot itemSlot)
        {
            foreach (var row in marketItemGrid.rows)
            {
                if (row.itemSlots.Contains(itemSlot))
                {
                    row.DestroyItemSlot(itemSlot);
                    return;
                }
            }

            base.DestroyItemSlot(itemSlot);
        }
    }
}
