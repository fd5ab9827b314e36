/*
 * Draws one suitcase in the luggage bar. It picks one of six state views from three inputs: the
 * ghost flag, the Empty flag, and whether the pointer is over it while an item view is held. It
 * swaps the visible state view and raises state, ghost, hover and position events. It also tells a
 * short press-and-release apart from a drag and then tweens the bar's scroll content to centre
 * this suitcase. It builds inventory item views from the suitcase contents. Init must run before
 * Show, and Show creates the click timer that Update ticks. ClearAndHide undoes Show's
 * subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.Luggage;
using GameViews.Item;

namespace GameViews.Luggage
{
    public class SuitcaseView : ItemContainerViewBase
    {
        /// <summary>
        /// Assigned by LuggageView.CreateSuitcaseView after Init. TweenScrollRectToSuitcase reaches
        /// the scroll content's position tween through it.
        /// </summary>
        public global::GameViews.Market.LuggageView luggageView;

        /// <summary>
        /// Sizes and places the item grid. Its scale is recomputed in Show and on every Update, and
        /// InitItemView reads it when placing new item views.
        /// </summary>
        public SuitcaseViewItemContainer itemContainer;

        /// <summary>
        /// States come in idle/hovered pairs. GetState returns a hovered variant only while the
        /// pointer is over the suitcase and an item view is being held.
        /// </summary>
        public enum SuitcaseState
        {
            Normal,
            NormalHovered,
            Empty,
            EmptyHovered,
            Ghost,
            GhostHovered
        };

        /// <summary>
        /// Writing this field directly skips the view swap and the event. Other code goes through
        /// the state property.
        /// </summary>
        [SerializeField]
        private SuitcaseState _state = SuitcaseState.Normal;

        private bool _ghost = false;

        public Suitcase suitcase { get; set; }

        public SuitcaseState state
        {
            get { return _state; }
            // There is no equality check here, unlike ghost and Empty. Every assignment re-applies
            // the view (hide then show) and raises OnStateChange, even if the value is unchanged.
            set
            {
                _state = value;
                SetViewFromState(state);
                if (OnStateChange != null)
                {
                    OnStateChange(state);
                }
            }
        }

        public delegate void OnStateChangeEvent(SuitcaseState suitcaseState);
        public event OnStateChangeEvent OnStateChange;

        public delegate void OnChangeGhostStateEvent(bool ghostState);
        public event OnChangeGhostStateEvent OnChangeGhostState;
        /// <summary>
        /// Acts only on a real change. OnChangeGhostState fires before the state is recomputed, so
        /// handlers see the new flag while the old state view is still shown.
        /// </summary>
        public bool ghost
        {
            get { return _ghost; }
            set
            {
                if (_ghost != value)
                {
                    _ghost = value;

                    // Copying the delegate to a local means an unsubscription between the null
                    // check and the call cannot leave it null.
                    var ghostStateHandler = OnChangeGhostState;
                    if(ghostStateHandler != null)
                    {
                        ghostStateHandler.Invoke(_ghost);
                    }

                    state = GetState();
                }
            }
        }

        bool empty = false;

        /// <summary>
        /// Has no event of its own. A change reaches listeners only through the state recompute and
        /// OnStateChange.
        /// </summary>
        public bool Empty
        {
            get { return empty; }
            set
            {
                if (empty != value)
                {
                    empty = value;
                    state = GetState();
                }
            }
        }

        private SuitcaseStateView _currentStateView;
        /// <summary>
        /// Hides the previous view before showing the new one. The value must not be null, because
        /// Show is called on it without a check.
        /// </summary>
        public SuitcaseStateView currentStateView
        {
            get { return _currentStateView; }
            set
            {
                if (_currentStateView != null)
                {
                    _currentStateView.Hide();
                }
                _currentStateView = value;
                _currentStateView.Show();
            }
        }

        public SuitcaseStateView purchasedIdleView;
        public SuitcaseStateView purchasedHoveredView;

        public SuitcaseStateView emptyIdleView;
        public SuitcaseStateView emptyHoveredView;

        /// <summary>
        /// Typed as the ghost subclass so that its Show can write the market's case price.
        /// </summary>
        public SuitcaseGhostIdleStateView ghostIdleView;
        public SuitcaseStateView ghostHoveredView;

        /// <summary>
        /// Each SuitcaseStateView.Init hides its view, so no state view is visible until Show sets
        /// a state. The last position is recorded so the first delta does not report a jump.
        /// </summary>
        public override void Init(global::GameViews.Market.MarketAndLuggageView marketAndLuggageView)
        {
            base.Init(marketAndLuggageView);
            purchasedIdleView.Init(this);
            purchasedHoveredView.Init(this);
            ghostIdleView.Init(this);
            ghostHoveredView.Init(this);
            UpdateLastPosition();
        }

        public override void Show()
        {
            // += adds another subscription on every call, so each Show needs a matching
            // ClearAndHide, or the handlers run more than once.
            marketAndLuggageView.OnHoldItem += HandleOnHoldItem;
            marketAndLuggageView.OnReleaseItem += HandleOnReleaseItem;

            itemContainer.CalculateItemScale();

            // Applies the current flags right away, which activates exactly one state view.
            state = GetState();

            // A new timer is created on every Show. ClearAndHide removes the handler from
            // whichever timer is current.
            validClickTimer = new Timer();
            validClickTimer.OnComplete += this.HandleOnCompleteValidClickTimer;

            // Any movement while the suitcase was hidden is not reported as a delta on the next
            // Update.
            UpdateLastPosition();

            base.Show();
        }

        public override void ClearAndHide()
        {
            marketAndLuggageView.OnHoldItem -= HandleOnHoldItem;
            marketAndLuggageView.OnReleaseItem -= HandleOnReleaseItem;

            validClickTimer.OnComplete -= this.HandleOnCompleteValidClickTimer;

            base.ClearAndHide();
        }

        void HandleOnCompleteValidClickTimer()
        {
            clickDownValid = false;
        }

        /// <summary>
        /// Clearing ghost turns this view into a normal suitcase. LuggageView then creates a new
        /// ghost, which is added to the container and shifts the scroll content. The tween runs
        /// once now and once more at end of frame, after the layout has placed the new suitcase, so
        /// the target uses the settled position.
        /// </summary>
        public void Buy()
        {
            ghost = false;
            marketAndLuggageView.luggageView.OnBuyGhostSuitcase();
            TweenScrollRectToSuitcase();

            StartCoroutine(WaitFrameAndTweenScrollRectToSuitcase());
        }

        IEnumerator WaitFrameAndTweenScrollRectToSuitcase()
        {
            yield return new WaitForEndOfFrame();
            TweenScrollRectToSuitcase();
        }

        /// <summary>
        /// Set to true on a press over the suitcase. It is cleared when the timer completes or when
        /// any item is held or released. A release counts as a click only while it is still true.
        /// </summary>
        bool clickDownValid = false;
        Vector2 clickDownMousePosition;
        Timer validClickTimer = null;

        /// <summary>
        /// Computed as last minus current, so the sign is reversed: moving right by 10 gives (-10,
        /// 0).
        /// </summary>
        public Vector2 deltaPosition;
        private Vector2 lastPosition;

        protected override void Update()
        {
            base.Update();
            itemContainer.CalculateItemScale();

            validClickTimer.Loop();

            // A press starts a click window only over this suitcase and only while no item view is
            // being held.
            if (hovering && Input.GetMouseButtonDown(0) && !marketAndLuggageView.IsHoldingItemView)
            {
                clickDownValid = true;
                clickDownMousePosition = Input.mousePosition;
                // When the timer completes, HandleOnCompleteValidClickTimer clears clickDownValid
                // and ends the window.
                validClickTimer.Set(0.2f, 1);
                validClickTimer.Start();
            }

            if (hovering && Input.GetMouseButtonUp(0) && !marketAndLuggageView.IsHoldingItemView)
            {
                if (clickDownValid)
                {
                    // Mouse positions are in screen pixels. A press at (100,50) and release at
                    // (120,70) gives a distance of about 28.3, which counts as a click. A release
                    // at (130,50) gives exactly 30, which does not.
                    if (Vector2.Distance(clickDownMousePosition, Input.mousePosition) < 30f)
                    {
                        OnPointerClick();
                    }
                }
            }

            UpdateDeltaPosition();
        }

        public delegate void OnChangePositionEvent(Vector2 deltaPosition);
        public event OnChangePositionEvent OnChangePosition;

        public void UpdateDeltaPosition()
        {
            // Example: last (200,0) and now (150,0) give a delta of (50,0) and raise
            // OnChangePosition. An unmoved suitcase raises nothing.
            deltaPosition = lastPosition - (Vector2)transform.localPosition;
            UpdateLastPosition();
            if (deltaPosition != Vector2.zero)
            {
                var handler = OnChangePosition;
                if (handler != null)
                {
                    handler(deltaPosition);
                }
            }
        }

        void UpdateLastPosition()
        {
            lastPosition = (Vector2)transform.localPosition;
        }

        public delegate void OnEnterEvent(SuitcaseView suitcaseView);
        public event OnEnterEvent OnEnter;

        public delegate void OnExitEvent(SuitcaseView suitcaseView);
        public event OnExitEvent OnExit;

        /// <summary>
        /// LuggageView uses OnEnter and OnExit to track hoveredSuitcaseView. The state is
        /// recomputed afterwards because hovering decides the hovered variants.
        /// </summary>
        protected override void SetHovering(bool _hovering)
        {
            base.SetHovering(_hovering);

            if (hovering)
            {
                if(OnEnter != null)
                {
                    OnEnter(this);
                }
            }
            else
            {
                if (OnExit != null)
                {
                    OnExit(this);
                }
            }

            state = GetState();
        }

        /// <summary>
        /// Picking up an item cancels any pending click, so a drag that starts here is not taken as
        /// a click. Holding also feeds the hovered states.
        /// </summary>
        void HandleOnHoldItem(global::GameViews.Item.ItemView itemView)
        {
            clickDownValid = false;
            state = GetState();
        }

        /// <summary>
        /// Releasing also cancels the click and recomputes state, because IsHoldingItemView has
        /// changed.
        /// </summary>
        void HandleOnReleaseItem(global::GameViews.Item.ItemView itemView)
        {
            clickDownValid = false;
            state = GetState();
        }

        public void OnPointerClick()
        {
            TweenScrollRectToSuitcase();
        }

        public void TweenScrollRectToSuitcase()
        {
            // The target content x is the negative of the suitcase's local x, which puts the
            // suitcase at the content origin. Example: suitcase x 480 gives target x -480, with y
            // kept.
            float scrollX = -rectTransform.localPosition.x;
            var startLocalPosition = luggageView.positionTween.content.localPosition;
            var endLocalPosition = new Vector2(scrollX, startLocalPosition.y);
            luggageView.positionTween.tween.Tween(luggageView.positionTween.content.localPosition, endLocalPosition, 0.6f, AnimationCurveX.easeOut);
        }

        // ITEM VIEWS

        protected override void CreateItemViews()
        {
            // A view with no suitcase creates no items. Ghost views get a new, empty Suitcase from
            // LuggageView.
            if (suitcase == null)
            {
                return;
            }
            foreach (var inventoryItem in suitcase.contents)
            {
                CreateItemView(inventoryItem);
            }
        }

        public InventoryItemView CreateItemView(InventoryItem inventoryItem)
        {
            var itemView = InstantiateItemView(inventoryItem);
            InitItemView(itemView, inventoryItem);

            return itemView;
        }

        InventoryItemView InstantiateItemView(InventoryItem inventoryItem)
        {
            return Instantiate<InventoryItemView>(marketAndLuggageView.assetDatabase.inventoryItemView);
        }

        /// <summary>
        /// Uses the container's scaledItemScaleFactor, so CalculateItemScale must already have run.
        /// The slot is placed from the item's grid position before the base overload finishes the
        /// setup.
        /// </summary>
        protected ItemView InitItemView(InventoryItemView newItemView, InventoryItem inventoryItem)
        {
            newItemView.InventoryItem = inventoryItem;
            newItemView.suitcaseView = this;
            newItemView.scaleFactor = itemContainer.scaledItemScaleFactor;

            var itemSlot = CreateItemSlot();
            // Passing false keeps the slot's local transform instead of preserving its world
            // position.
            itemSlot.transform.SetParent(itemContainer.rectTransform, false);
            itemSlot.Slot(newItemView, true);
            itemSlot.transform.localPosition = itemContainer.ItemToLocalPosition(newItemView.InventoryItem);

            return InitItemView(newItemView);
        }

        /// <summary>
        /// Ghost takes precedence over Empty, and Empty over Normal. For example, a suitcase that
        /// is both ghost and empty returns Ghost, or GhostHovered while hovered with an item held.
        /// </summary>
        private SuitcaseState GetState()
        {
            if (ghost)
            {
                if (hovering && marketAndLuggageView.IsHoldingItemView)
                {
                    return SuitcaseState.GhostHovered;
                }
                return SuitcaseState.Ghost;
            }
            else
            {
                if (Empty)
                {
                    if (hovering && marketAndLuggageView.IsHoldingItemView)
                    {
                        return SuitcaseState.EmptyHovered;
                    }
                    return SuitcaseState.Empty;

                }

                if (hovering && marketAndLuggageView.IsHoldingItemView)
                {
                    return SuitcaseState.NormalHovered;
                }

                return SuitcaseState.Normal;
            }
        }

        /// <summary>
        /// Every enum value has a case, so each state assignment swaps currentStateView.
        /// </summary>
        void SetViewFromState(SuitcaseState suitcaseState)
        {
            switch (suitcaseState)
            {
                case SuitcaseState.Ghost:
                    currentStateView = ghostIdleView;
                    break;
                case SuitcaseState.GhostHovered:
                    currentStateView = ghostHoveredView;
                    break;
                case SuitcaseState.Empty:
                    currentStateView = emptyIdleView;
                    break;
                case SuitcaseState.EmptyHovered:
                    currentStateView = emptyHoveredView;
                    break;
                case SuitcaseState.Normal:
                    currentStateView = purchasedIdleView;
                    break;
                case SuitcaseState.NormalHovered:
                    currentStateView = purchasedHoveredView;
                    break;
            }
        }
    }
}
