using System.Collections.Generic;
using GameResources.Items;
using Game.Conversation;

/// <summary>
/// A conversation as the conversation screen shows it: the latest line from each side, a
/// subheading, and the choices open to the player. The choice lists may be null when there is
/// nothing of that kind to offer. Reading the choices can clear the subheading, so it is read
/// after them.
/// </summary>
public interface IConversation {
	string playerDialog { get; }
	string characterDialog { get; }
	string subHeading { get; }
	bool conversationIsDone { get; }
	IList<IItem> itemButtonsForUI { get; }
	IList<ConversationTopic> topicsForUI { get; }
	IList<ConverseLink> linksForUI { get; }
	string goodbyeForUI { get; }
	void UseItemInConversation(IItem item);
	void ContinueWithTopic(ConversationTopic playersTopic);
	void ContinueWithLink(ConverseLink playersLink);
}
