// represents the trolley suitcase that you carry around the world
// it's a UI element that sits at the bottom of the screen
// can be closed/opened

using Game.Luggage;
using GameData;
using GameViews.Luggage;
using GameViews.Item;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Game.Player;

namespace GameViews.Market
{
    /// <summary>
    /// Shows one suitcase view for each of the player's suitcases, plus a ghost suitcase when the
    /// market sells cases. It also tracks hover and keeps the scrolling row padded so end suitcases
    /// can reach the centre.
    /// </summary>
    public class LuggageView : MarketLuggageViewRectTransformUIBase
    {
        [HideInInspector]
        public MarketAndLuggageView marketAndLuggageView;

        /// <summary>
        /// Holds the ghost view too, because CreateSuitcaseView adds every view it creates.
        /// </summary>
        public List<SuitcaseView> suitcases;
        /// <summary>
        /// Points at the most recent ghost. After a purchase, the old ghost stays in suitcases as a
        /// normal view and this field points to the new one.
        /// </summary>
        public SuitcaseView ghostSuitcase = null;

        /// <summary>
        /// Cleared only by an exit from the same view, so an exit from another suitcase cannot wipe
        /// the current hover.
        /// </summary>
        public SuitcaseView hoveredSuitcaseView = null;

        public RectTransform suitcaseContainer;

        public PositionTween positionTween;

        public ScrollRect scrollRect;

        public LayoutElement leftBookend;
        public LayoutElement rightBookend;

        private LuggageViewShowHideController showHideController;

        /// <summary>
        /// Must run before Show, which uses the controller and the list created here.
        /// </summary>
        public void Init(MarketAndLuggageView marketAndLuggageView)
        {
            showHideController = GetComponent<LuggageViewShowHideController>();
            this.marketAndLuggageView = marketAndLuggageView;
            suitcases = new List<SuitcaseView>();
        }

        static GameData.IGameData gameData
        {
            get { return GameData.Static.gameData; }
        }

        static IPlayer player
        {
            get { return Game.Static.player; }
        }

        public void Show()
        {
            CreateSuitcaseViews();

            showHideController.Show();

            positionTween.transform.localPosition = new Vector2(0, positionTween.transform.localPosition.y);

            if (Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayOpenCaseSFX();
            }
        }

        public void Hide()
        {
            // Returns early so hiding an already hidden bar does not play the close sound again.
            if (!showHideController.isShown)
            {
                return;
            }

            showHideController.Hide();

            if (Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayCloseCaseSFX();
            }
        }

        public void Clear()
        {
            ClearSuitcaseViews();
        }

        protected override void Update()
        {
            RefreshBookends();
            // Scrolling is turned off while an item view is held, so dragging an item does not
            // scroll the row.
            scrollRect.enabled = !marketAndLuggageView.IsHoldingItemView;
            base.Update();
        }

        void RefreshBookends()
        {
            var screenWidth = ((RectTransform)marketAndLuggageView.canvas.transform).rect.width;
            var suitCaseWidth = marketAndLuggageView.assetDatabase.suitcaseView.GetComponent<LayoutElement>().preferredWidth;
            var spacing = suitcaseContainer.GetComponent<HorizontalLayoutGroup>().spacing;

            // Example: canvas width 1920, suitcase width 400, spacing 20 gives 960 - (200 + 20) =
            // 740 for each bookend.
            var sideWidth = (screenWidth * 0.5f) - (suitCaseWidth * 0.5f + spacing);

            leftBookend.preferredWidth = sideWidth;
            rightBookend.preferredWidth = sideWidth;
        }

        void CreateSuitcaseViews()
        {
            foreach (var suitcase in player.suitcases)
            {
                CreateSuitcaseView(suitcase);
            }

            // A ghost is offered only in MarketAndLuggage mode and only when the current city's
            // market sells cases.
            if (marketAndLuggageView.mode == MarketAndLuggageViewMode.MarketAndLuggage
                    && player.marketForCurrentCity.sellsCases == true)
            {
                CreateGhostSuitcase();
            }
        }

        void CreateGhostSuitcase()
        {
            // The ghost gets a new, empty Suitcase. Setting ghost to true recomputes the state,
            // which shows the ghost view and its price.
            ghostSuitcase = CreateSuitcaseView(null);
            ghostSuitcase.suitcase = new Suitcase();
            ghostSuitcase.ghost = true;
        }

        SuitcaseView CreateSuitcaseView(Suitcase suitcase)
        {
            var suitcaseView = Instantiate<SuitcaseView>(marketAndLuggageView.assetDatabase.suitcaseView);

            suitcaseView.Init(marketAndLuggageView);

            suitcaseView.luggageView = this;
            suitcaseView.transform.SetParent(suitcaseContainer, false);
            suitcaseView.suitcase = suitcase;
            // The name uses the count before the add, so the third view created is "Suitcase 3".
            suitcaseView.name = "Suitcase " + (suitcases.Count + 1);
            suitcaseView.OnEnter += HandleOnEnterSuitcase;
            suitcaseView.OnExit += HandleOnExitSuitcase;
            suitcaseView.Show();

            suitcases.Add(suitcaseView);

            ScrollToCompensateForNewSuitcase(suitcaseView);

            return suitcaseView;
        }

        // need to offset the scrollrect by the size of the suitcase and the spacing between suitcases
        void ScrollToCompensateForNewSuitcase(SuitcaseView suitcaseView)
        {
            // The content moves by half of width plus spacing. Example: width 400 and spacing 20
            // move it 210 to the right. ForceUpdateCanvases recalculates the layout now, so later
            // positions already include the new suitcase.
            HorizontalLayoutGroup layout = suitcaseView.transform.parent.GetComponent<HorizontalLayoutGroup>();

            var suitcaseWidth = suitcaseView.GetComponent<LayoutElement>().preferredWidth;
            var suitcaseOffset = suitcaseWidth + layout.spacing;

            var scrollRectTranform = scrollRect.content;
            scrollRectTranform.localPosition = scrollRectTranform.localPosition + new Vector3(suitcaseOffset * 0.5f, 0, 0);

            Canvas.ForceUpdateCanvases();
        }

        void ClearSuitcaseViews()
        {
            // Iterates backwards because DestroySuitcaseView removes each entry from the list.
            for (int i = suitcases.Count - 1; i >= 0; i--)
            {
                DestroySuitcaseView(suitcases[i]);
            }

            if (ghostSuitcase != null)
            {
               DestroySuitcaseView(ghostSuitcase);
            }
        }

        void DestroySuitcaseView(SuitcaseView suitcaseView)
        {
            // ClearAndHide drops the view's subscriptions before Unity destroys the object, which
            // happens at the end of the frame.
            suitcaseView.ClearAndHide();
            suitcaseView.OnEnter -= HandleOnEnterSuitcase;
            suitcaseView.OnExit -= HandleOnExitSuitcase;

            suitcases.Remove(suitcaseView);
            Destroy(suitcaseView.gameObject);
        }


        void HandleOnEnterSuitcase(SuitcaseView suitcaseView)
        {
            hoveredSuitcaseView = suitcaseView;
        }

        void HandleOnExitSuitcase(SuitcaseView suitcaseView)
        {
            if (hoveredSuitcaseView == suitcaseView)
            {
                hoveredSuitcaseView = null;
            }
        }

        public void RefreshIsHoveringOnSuitcases()
        {
            for (int i = suitcases.Count - 1; i >= 0; i--)
            {
                suitcases[i].UpdateHovering();
            }
        }

        /// <summary>
        /// Called by SuitcaseView.Buy after that view has stopped being a ghost.
        /// </summary>
        public void OnBuyGhostSuitcase()
        {
            CreateGhostSuitcase();
        }
    }
}
