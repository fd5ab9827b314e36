/*
 * Loads all items and item sets from one JSON resource in Awake, keyed by name. Items link to sets
 * through each item's nameOfSet, resolved only when asked. Unlike the conversation and fact data,
 * no task is involved, so items and sets are readable as soon as Awake has run. The map data
 * reference sits in a serialisable container field and is reached through its Result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using GameData;
using GameResources.MapData;
using U3D.Threading.Tasks;
using Resources = UnityEngine.Resources;
using StringUtils = Utils.StringUtils;
using ProfilingTimer = Utils.Profiling.Timer;

namespace GameResources.Items
{
	/// <summary>
	/// A closed, serialisable subclass of the generic container for IItemData, so it can be used as
	/// a field type.
	/// </summary>
	[System.Serializable]
	public class IItemDataContainer : IUnifiedContainer<IItemData> {}
	
	public class ItemData : MonoBehaviour, IItemData
	{
		public IMapDataContainer _mapData;
		const string kItemDataResourceLocation = "Imported/GameData/itemsdata";
		Dictionary<string, IItem> _items;
		Dictionary<string, IItemSet> _itemSets;

		public IMapData mapData
		{
			get { return _mapData.Result; }
			set { _mapData.Result = value; }
		}

		public Utils.ReadOnlyDictionary<string, IItem> items
		{
			get { return _items.AsReadOnly (); }
		}

		public Utils.ReadOnlyDictionary<string, IItemSet> itemSets
		{
			get { return _itemSets.AsReadOnly (); }
		}

		public void Awake ()
		{
			var timer = new ProfilingTimer ();

			var contentsFileText = Resources.Load<TextAsset> (kItemDataResourceLocation).text;
			var itemsDataJSON = Utils.JSON.Deserialise (contentsFileText);

			// Items are read before sets, but neither step depends on the other, because set
			// lookup happens later through FindItemSetForItem.
			_items = ReadItems (itemsDataJSON ["items"]);
			_itemSets = ReadItemSets (itemsDataJSON ["sets"]);
		}

		/// <summary>
		/// Scans every item and compares names on each call, so the cost grows with the size of the
		/// item table.
		/// </summary>
		public List<IItem> FindItemsInSet (IItemSet itemSet)
		{
			var itemSetName = itemSet.name;

			var foundItems = new List<IItem> ();

			foreach (var item in items.Values) {
				if (item.nameOfSet == itemSetName) {
					foundItems.Add (item);
				}
			}

			return foundItems;
		}

		public IItemSet FindItemSetForItem (IItem item)
		{
			// Looks up the set by the item's nameOfSet; a name that isn't among the sets gets the
			// dictionary default.
			return itemSets.GetOrDefault (item.nameOfSet);
		}

		Dictionary<string, IItem> ReadItems (JToken itemsData)
		{
			var itemsFromFile = new Dictionary<string, IItem> ();

			var itemsDataJson = (JObject)itemsData;
			foreach (var item in itemsDataJson) {
				var itemName = item.Key;
				var itemData = item.Value;

				// Each Item receives this ItemData as its owner, which it later uses to find its
				// set.
				var itemToAdd = new Item (this, itemName, itemData);
				itemsFromFile [itemName] = itemToAdd;
			}

			return itemsFromFile;
		}

		Dictionary<string, IItemSet> ReadItemSets (JToken itemSetsData)
		{
			var itemSetsFromFile = new Dictionary<string, IItemSet> ();

			var json = (JObject)itemSetsData;
			foreach (var item in json) {
				var itemName = item.Key;
				var setDetails = item.Value;

				var itemToAdd = new ItemSet (this, itemName, setDetails);
				itemSetsFromFile [itemName] = itemToAdd;
			}

			return itemSetsFromFile;
		}
	}
}
