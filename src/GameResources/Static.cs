/*
 * Static shortcuts to the game's data components through the registered GameResources instance.
 * Each accessor returns null when no instance is registered; otherwise it returns whatever that
 * instance holds, which is also null while the hub is disabled.
 */
using GameResources.Conversation;
using GameResources.Facts;
using GameResources.Items;
using GameResources.MapData;

namespace GameResources
{
	public static class Static
	{
		public static IGameResources resources {
			get { return GameResources.instance; }
		}

		public static IConversationData conversationData {
			get { return resources != null ? resources.conversationData : null; }
		}

		public static IItemData itemData {
			get { return resources != null ? resources.itemData : null; }
		}

		/// <summary>
		/// CastMember and FactData resolve city names through this accessor, so it must be non-null
		/// while they load.
		/// </summary>
		public static IMapData mapData {
			get { return resources != null ? resources.mapData : null; }
		}

		public static IImagePlacements imagePlacements {
			get { return resources != null ? resources.imagePlacements : null; }
		}

		public static IAssetData assetData {
			get { return resources != null ? resources.assetData : null; }
		}

		public static IAudioscapeData audioscapeData {
			get { return resources != null ? resources.audioscapeData : null; }
		}

		public static IAudioStingData audioStingData {
			get { return resources != null ? resources.audioStingData : null; }
		}

		public static IFactData factData {
			get { return resources != null ? resources.factData : null; }
		}
	}
}
