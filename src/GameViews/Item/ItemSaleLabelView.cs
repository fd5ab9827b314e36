/*
 * Sale label that, once marked for destroy, stays on top of its siblings until its hide animation
 * ends and then removes itself.
 */
using Game.Player;
using GameData;
using GameResources.Items;
using GameViews.Market;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Item {
	public class ItemSaleLabelView : ItemLabelView {
        public Text saleText;
        public bool markedForDestroy;

        protected override void Awake() {
            base.Awake();
        }

        void Update() {
            if (markedForDestroy) {
                // Drawn last among its siblings, so the fading label is not covered by others
                // while it hides.
                this.transform.SetAsLastSibling();

                // Waits for the "Hidden" state on animator layer 0; destruction depends on the
                // controller reaching that state.
                if (this.animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden")) {
                    Destroy(this.gameObject);
                }
            }
        }
	}
}
