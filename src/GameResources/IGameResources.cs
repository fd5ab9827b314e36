/*
 * Groups the loaded resource sets: conversation, item, map, image placement, asset, audioscape,
 * audio sting and fact data.
 */
namespace GameResources
{
	public interface IGameResources
	{
		Conversation.IConversationData conversationData { get; }
		Items.IItemData itemData { get; }
		MapData.IMapData mapData { get; }
		IImagePlacements imagePlacements { get; }
		IAssetData assetData { get; }
		IAudioscapeData audioscapeData { get; }
		IAudioStingData audioStingData { get; }
		Facts.IFactData factData { get; }
	}
}
