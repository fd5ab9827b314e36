using GameResources.Items;

namespace GameViews.Converse
{
    /// <summary>
    /// Offers an item to the character; labelled with the item's name.
    /// </summary>
    public class ItemConversationOptionButton : ConversationOptionButton
    {
        private IItem _item;
        public IItem item
        {
            get { return _item; }
            set
            {
                _item = value;
                SetText(_item.displayName);
            }
        }
    }
}
