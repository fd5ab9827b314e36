/*
 * Contract for the conversation cast store: it loads asynchronously, then exposes the Fogg cast
 * member, tags and cast members by name.
 */
namespace GameResources.Conversation
{
	using System.Collections.ObjectModel;
	using U3D.Threading.Tasks;

	public interface IConversationData {
		bool hasFinishedLoading { get; }
		Task asyncLoadTask { get; }
		ICastMember fogg { get; }
		ReadOnlyCollection<string> tags { get; }
		Utils.ReadOnlyDictionary<string, ICastMember> castMembers { get; }
		ICastMember GetCastMember(string name);

	}
}
