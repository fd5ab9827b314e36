/*
 * Item layout that also shows the item's description under the name and icon set by the base
 * layout.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Item {
    public class ItemExpandedLayoutView : ItemLayoutView {
        public Text descriptionText;

        protected override void Awake() {
            base.Awake();
        }

        public override void SetItem(GameResources.Items.IItem item) {
            // The base call sets the icon and name first; this adds only the description.
            base.SetItem(item);
            this.descriptionText.text = item.displayDescription;
        }
    }
}
