/*
 * Builds one game item from its JSON entry and exposes it through read-only properties. The
 * constructor fills the display texts with fallbacks and reads the sale stats, type, market and
 * continent limits and set name. It reads NPC and Fogg usage data only when a "usage" block
 * exists. The icon sprite is loaded from Resources on first access and cached. The set is looked
 * up through the owning ItemData on each read.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using GameResources.MapData;
using Resource = UnityEngine.Resources;

namespace GameResources.Items
{
	public class Item : IItem
	{
		const string kItemIconsFolder = "Items";

		ItemData _owner;
		string _name;
		string _displayName;
		string _shortDisplayName;
		string _clueDisplayName;
		string _descriptionOfItem;
		string _article;
		bool _isPlural;
		IItemSaleStats _stats;
		ItemType _type;
		Sprite _icon;
		string _timetableRegionText;
		/// <summary>
		/// A value of -1 marks the item as in the London market on every playthrough; see
		/// inLondonMarketOnAllPlaythroughs.
		/// </summary>
		int _inLondonMarketOnPlaythrough;
		/// <summary>
		/// Null means no limit, so CanBePurchasedInContinent returns true for any continent.
		/// </summary>
		HashSet<string> _purchaseContinents;
		ReadOnlyCollection<string> _hardCodedPurchaseMarkets;
		ReadOnlyCollection<string> _hardCodedSaleMarkets;
		string _nameOfSet;
		bool _canBeUsed;
		bool _isConsumedByNPC;
		string _necessaryCondition;
		ReadOnlyCollection<string> _npcTypes;
		string _dialogueToUseWithNPC;
		int _healthBoostInConversationWithFogg;

		public Item (ItemData owner, string name, JToken itemData)
		{
			_owner = owner;
			_name = name;

			_displayName = itemData.ChildAsObject<string> ("name");
			_shortDisplayName = itemData.ChildAsObject<string> ("shortName");
			if (_shortDisplayName == null) {
				// Falls back to displayName, which can itself be null.
				_shortDisplayName = displayName;
			}

			_clueDisplayName = itemData.ChildAsObject<string> ("pluralisedDescriptor");
			_descriptionOfItem = itemData.ChildAsObject<string> ("description");
			// The article defaults to "a" when the key is absent.
			_article = itemData.ChildAsObject<string> ("article") ?? "a";
			_isPlural = itemData.ChildAsObject<bool> ("isPlural");
			// ItemSaleStats receives this item while construction is still running, so the type,
			// markets and usage fields below are not yet set at that point.
			_stats = new ItemSaleStats (this, itemData ["stats"]);

			_type = GetTypeFromTypeString (itemData.ChildAsObject<string> ("itemType"));

			_timetableRegionText = itemData.ChildAsObject<string> ("regionText");
			_inLondonMarketOnPlaythrough = itemData.ChildAsObject<int> ("inLondonOnPlaythrough");

			var continents = itemData.ChildAsObject<List<string>> ("continents");
			_purchaseContinents = continents != null ? new HashSet<string> (continents.AsReadOnly ()) : null;

			var markets = itemData.ChildAsObject<List<string>> ("purchaseMarkets");
			_hardCodedPurchaseMarkets = markets != null ? markets.AsReadOnly () : null;

			var saleMarkets = itemData.ChildAsObject<List<string>> ("saleMarkets");
			_hardCodedSaleMarkets = saleMarkets != null ? saleMarkets.AsReadOnly () : null;

			_nameOfSet = itemData.ChildAsObject<string> ("partOfSet");

			var usage = itemData ["usage"];
			if (usage != null) {
				// The presence of a "usage" block alone makes the item usable.
				_canBeUsed = true;

				// The item is consumed unless "nonConsumable" is true.
				_isConsumedByNPC = !usage.ChildAsObject<bool> ("nonConsumable");

				_necessaryCondition = usage.ChildAsObject<string> ("condition");

				var npcData = usage ["npc"];
				if (npcData != null) {
					_npcTypes = npcData.ChildAsObject<List<string>> ("npcTypes").AsReadOnly ();
					_dialogueToUseWithNPC = npcData.ChildAsObject<string> ("dialogue");
					if (_dialogueToUseWithNPC == null) {
						// The default line keeps a {0} format placeholder.
						_dialogueToUseWithNPC = "Can I offer you something, {0}?";
					}
				}

				var foggData = usage ["fogg"];
				if (foggData != null) {
					_healthBoostInConversationWithFogg = foggData.ChildAsObject<int> ("healthBoost");
				}
			}
		}
		
		public IItemData owner {
			get { return _owner; }
		}

		public string name {
			get { return _name; }
		}

		public string displayName {
			get { return _displayName; }
		}

		public string clueDisplayName {
			get { return _clueDisplayName; }
		}

		public string description {
			get { return name; }
		}

		public string displayDescription {
			get { return descriptionOfItem; }
		}

		public string descriptionOfItem {
			get { return _descriptionOfItem; }
		}

		public string shortDisplayName {
			get { return _shortDisplayName; }
		}

		public string article {
			get { return _article; }
		}

		public bool isPlural {
			get { return _isPlural; }
		}

		public IItemSaleStats stats {
			get { return _stats; }
		}

		public ItemType type {
			get { return _type; }
		}
		
		public string iconPath {
			get {
				// For example, the name "tea" gives "Items" joined with "tea@2x".
				return Utils.Resource.PathCombine (kItemIconsFolder, name + "@2x");
			}
		}

		public Sprite icon {
			get {
				// When no sprite is found, the field stays null and the next read tries the load
				// again.
				if (_icon == null) {
					_icon = LoadIcon ();
				}
				return _icon;
			}
		}

		public bool uniqueItem {
			get {
				return 
					type == ItemType.Precious || 
					type == ItemType.Story || 
					type == ItemType.Timetable;
			}
		}

		public string timetableRegionText {
			get { return _timetableRegionText; }
		}

		public int inLondonMarketOnPlaythrough {
			get { return _inLondonMarketOnPlaythrough; }
		}

		public bool inLondonMarketOnAllPlaythroughs {
			// Compares against the -1 marker read from "inLondonOnPlaythrough".
			get { return inLondonMarketOnPlaythrough == -1; }
		}

		public bool CanBePurchasedInContinent (string continent)
		{
			if (_purchaseContinents != null) {
				return _purchaseContinents.Contains (continent);
			}

			return true;
		}

		public ReadOnlyCollection<string> hardCodedPurchaseMarkets {
			get { return _hardCodedPurchaseMarkets; }
		}

		public ReadOnlyCollection<string> hardCodedSaleMarkets {
			get { return _hardCodedSaleMarkets; }
		}

		public IItemSet set {
			get { return _owner.FindItemSetForItem (this); }
		}

		public string nameOfSet {
			get { return _nameOfSet; }
		}

		public bool canBeUsed {
			get { return _canBeUsed; }
		}

		public ReadOnlyCollection<string> npcTypes {
			get { return _npcTypes; }
		}

		public string dialogueToUseWithNPC {
			get { return _dialogueToUseWithNPC; }
		}

		public int healthBoostInConversationWithFogg
		{
			get { return _healthBoostInConversationWithFogg; }
		}

		public bool DoesItemWorkOnCharacterWithCharacteristics (ReadOnlyCollection<string> tags)
		{
			// For example, npcTypes {sailor, merchant} and tags {merchant, posh} intersect to
			// {merchant}, so the count is 1 and the result is true. This needs npcTypes, which is
			// set only by an npc usage block.
			var characterTypes = new HashSet<string> (npcTypes);
			characterTypes.IntersectWith (tags);
			return characterTypes.Count > 0;
		}

		public bool isConsumedByNPC {
			get { return _isConsumedByNPC; }
		}

		/// <summary>
		/// Checks in order: an unusable item gives false, an item with no condition gives true, and
		/// otherwise the journey's tags must contain the condition.
		/// </summary>
		public bool IsUseableOnJourney (IJourneyInfo journey)
		{
			if (!canBeUsed) {
				return false;
			}

			if (_necessaryCondition == null) {
				return true;
			}

			if (journey.info.tags.Contains (_necessaryCondition)) {
				return true;
			}
			return false;
		}

		public string SaleMarketForItem (string purchaseCityName)
		{
			return null;
		}

		/// <summary>
		/// When the string doesn't parse, the type falls back to Social.
		/// </summary>
		ItemType GetTypeFromTypeString (string typeString)
		{
			ItemType itemType;
			if (Utils.Enum.TryParseEnum<ItemType> (typeString, out itemType)) {
				return itemType;
			}

			return ItemType.Social;
		}

		Sprite LoadIcon ()
		{
			Sprite sprite = Resource.Load<Sprite> (iconPath);
			return sprite;
		}
	}
}
