using Game.Conversation;

namespace GameViews.Converse
{
    /// <summary>
    /// Asks about a way from one city to another; labelled "From to To".
    /// </summary>
    public class LinkConversationOptionButton : ConversationOptionButton
    {
        private ConverseLink _link;
        public ConverseLink link
        {
            get { return _link; }
            set
            {
                _link = value;
                SetText(_link.sourceConversationTopic.displayName + " to " + _link.targetConversationTopic.displayName);
            }
        }
    }
}
