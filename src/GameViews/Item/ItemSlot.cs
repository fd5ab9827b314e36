/*
 * Layout slot that holds at most one item view. It tells that view when it enters or leaves the
 * slot, and it can copy the view's size so the surrounding layout reserves matching space.
 */
using UnityEngine;
using GameViews.Luggage;
using UnityEngine.UI;
using GameResources.Items;

namespace GameViews.Item {
	public class ItemSlot : MarketLuggageViewRectTransformUIBase {
        private LayoutElement layoutElement;

        public ItemView item;
        public bool IsEmpty { get { return this.item == null; } }

        protected override void Awake() {
            base.Awake();

            this.layoutElement = GetComponent<LayoutElement>();
        }

        /// <summary>
        /// Stores the view, then hands this slot to it; snapToPosition goes to the item's
        /// EnterSlot.
        /// </summary>
        public void Slot(ItemView _item, bool snapToPosition = false) {
            this.item = _item as ItemView;
            this.item.EnterSlot(this, snapToPosition);
        }

        public void Empty() {
            // Requires a slotted item; the item is told it is leaving before the reference is
            // cleared.
            this.item.ExitSlot();
            this.item = null;
        }

        /// <summary>
        /// Copies the item's size into the layout element and this rect; an item 80 by 120 makes
        /// the slot prefer 80 by 120.
        /// </summary>
        public void UpdateSize() {
            this.layoutElement.preferredWidth = this.item.rectTransform.sizeDelta.x;
            RectTransformExtensions.SetWidth(this.rectTransform, layoutElement.preferredWidth);

            this.layoutElement.preferredHeight = this.item.rectTransform.sizeDelta.y;
            RectTransformExtensions.SetHeight(this.rectTransform, layoutElement.preferredHeight);
        }
	}
}
