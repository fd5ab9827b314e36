using Game.Conversation;

namespace GameViews.Converse
{
    /// <summary>
    /// Raises a topic: a city, a subject for Fogg, a reply to the character, or goodbye; labelled
    /// with the topic's display name.
    /// </summary>
    public class TopicStarterConversationOptionButton : ConversationOptionButton
    {
        private ConversationTopic _conversationTopic;
        public ConversationTopic conversationTopic
        {
            get { return _conversationTopic; }
            set
            {
                _conversationTopic = value;
                SetText(_conversationTopic.displayName);
            }
        }
    }
}
