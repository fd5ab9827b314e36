/*
 * Base layout that shows an item's icon and display name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Item {
    public class ItemLayoutView : MonoBehaviour {
        [HideInInspector] public RectTransform rectTransform;
        public Image image;
        public Text nameText;

        protected virtual void Awake() {
            // Cached so layouts and subclasses can read the size without looking up the component
            // again.
            this.rectTransform = this.GetComponent<RectTransform>();
        }

        public virtual void SetItem(GameResources.Items.IItem item) {
            this.image.sprite = item.icon;
            this.nameText.text = item.displayName;
        }
    }
}
