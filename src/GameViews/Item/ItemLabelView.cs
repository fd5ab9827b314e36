/*
 * Floating label that sits above an item view and is shown or hidden through an animator flag. A
 * subclass fills in text by overriding RefreshText. That runs once when an item view is attached
 * and again on each inventory change of the attached view's market-and-luggage view. Awake must
 * run before Showing is set, because the setter uses the animator it finds.
 */
using Game.Player;
using GameData;
using GameResources.Items;
using GameViews.Market;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Item {
	public class ItemLabelView : MonoBehaviour {
        private bool showing;
        public ItemView itemView { get; set; }
        public RectTransform rectTransform { get; set; }
        public Animator animator { get; set; }
        public bool Showing {
            get {
                return this.showing;
            }
            
            set {
                // The animator is touched only when the value changes, so callers can assign it
                // every frame without setting the same bool again and again.
                if (this.showing == value) {
                    return;
                }
                this.showing = value;
                this.animator.SetBool("Show", this.showing);
            }
        }

        protected IGameData gameData { get { return GameData.Static.gameData; } }
        protected IPlayer player { get { return Game.Static.player; } }

        protected virtual void Awake() {
            this.rectTransform = GetComponent<RectTransform>();
            this.animator = this.GetComponent<Animator>();
		}

        protected virtual void LateUpdate() {
            if (this.itemView != null) {
                // Places the label 20 units above the item's top edge; for an item 60 high, the
                // offset is 20 + 30 = 50 above the item's centre.
                this.transform.localPosition = this.itemView.transform.localPosition + Vector3.up * (20f + (RectTransformExtensions.GetHeight(this.itemView.rectTransform) / 2f));
            }
        }

        protected virtual void OnInventoryChange() {
            if (this.itemView != null) {
                this.RefreshText();
            }
        }

        protected virtual void RefreshText() {

        }

        public virtual void SetItemView(ItemView _itemView) {
            this.itemView = _itemView;
            // Each call adds a handler to the inventory event, then fills the text once right
            // away.
            this.itemView.marketAndLuggageView.OnInventoryChanged += this.OnInventoryChange;
            this.RefreshText();
        }
    }
}
