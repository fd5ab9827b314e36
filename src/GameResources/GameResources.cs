/*
 * A MonoBehaviour hub that exposes the game's data components through one interface. OnEnable
 * registers this component as the static instance and gathers each data component by its interface
 * through GetComponentWhichImplements. OnDisable clears both the fields and the registration.
 * Static's accessors read through this hub, so they return null while no instance is enabled.
 */
using System;
using UnityEngine;
using U3D.Threading.Tasks;
using GameResources.Conversation;
using GameResources.Items;
using GameResources.MapData;
using GameResources.Facts;

namespace GameResources
{
	public class GameResources : MonoBehaviour, IGameResources
	{
		/// <summary>
		/// Holds the currently enabled hub; Static reads from it through instance.
		/// </summary>
		static WeakReference<GameResources> _instance = new WeakReference<GameResources>();
		IConversationData _conversationData;
		IItemData _itemData;
		IMapData _mapData;
		IImagePlacements _imagePlacements;
		IAssetData _assetData;
		IAudioscapeData _audioscapeData;
		IAudioStingData _audioStingData;
		IFactData _factData;

		public static IGameResources instance {
			// Returns the registered component, which is null after OnDisable.
			get { return _instance != null ? _instance.Target : null; }
		}

		public IConversationData conversationData
		{
			get { return _conversationData; }
		}

		public IItemData itemData
		{
			get { return _itemData; }
		}

		public IMapData mapData
		{
			get { return _mapData; }
		}

		public IImagePlacements imagePlacements {
			get { return _imagePlacements; }
		}

		public IAssetData assetData {
			get { return _assetData; }
		}

		public IAudioscapeData audioscapeData {
			get { return _audioscapeData; }
		}

		public IAudioStingData audioStingData {
			get { return _audioStingData; }
		}

		public IFactData factData {
			get { return _factData; }
		}

		void OnEnable() {
			// The hub registers itself before gathering its components, so instance is already set
			// while the lookups run.
			_instance.Target = this;

			_conversationData = this.GetComponentWhichImplements<IConversationData> ();
			_itemData = this.GetComponentWhichImplements<IItemData> ();
			_mapData = this.GetComponentWhichImplements<IMapData> ();
			_imagePlacements = this.GetComponentWhichImplements<IImagePlacements>();
			_assetData = this.GetComponentWhichImplements<IAssetData>();
			_audioscapeData = this.GetComponentWhichImplements<IAudioscapeData>();
			_audioStingData = this.GetComponentWhichImplements<IAudioStingData>();
			_factData = this.GetComponentWhichImplements<IFactData>();
		}

		void OnDisable() {
			// The registration is cleared only if it points at this component, so disabling a
			// second copy leaves another enabled hub registered.
			if (_instance.Target == this) {
				_instance.Target = null;
			}

			// The references are cleared so that every accessor returns null while the hub is
			// disabled.
			_conversationData = null;
			_itemData = null;
			_mapData = null;
			_imagePlacements = null;
			_assetData = null;
			_audioscapeData = null;
			_audioStingData = null;
			_factData = null;
		}
	}
}
