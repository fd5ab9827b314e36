/*
 * View that starts a conversation with a cast member on a given journey.
 */
namespace GameViews.Converse
{
    using GameResources.Conversation;
    using GameResources.MapData;

    public interface IConversationView : IShowHideView {
        void StartConversationWithCharacterOnJourney(ICastMember withCharacter, IJourneyInfo journey);
    }
}
