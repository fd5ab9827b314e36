/*
 * Item layout variant that adds nothing to the base layout view.
 */
namespace GameViews.Item {
    public class ItemCompressedLayoutView : ItemLayoutView {
    }
}
