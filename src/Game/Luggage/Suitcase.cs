using System;
using System.Collections;
using System.Collections.Generic; // List<>
using System.Collections.ObjectModel; // ReadOnlyCollection<>
using System.Linq;
using Game.Player;
using GameData;
using GameResources.Items;
using Newtonsoft.Json; // JsonProperty
using UnityEngine; // Debug

namespace Game.Luggage
{
	/// <summary>
	/// A simple value-type representing a rectangular position on a 2D grid.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public struct SuitcasePosition
	{
		#region Enums and Constants
		/// <summary>
		/// The grid has 4 columns and 2 rows, so 8 slots in all.
		/// </summary>
		public const int kNumColumns = 4;
		public const int kNumRows = 2;
		#endregion
		
		#region Instance Properties
		[JsonProperty]
		private int _x;
		
		[JsonProperty]
		private int _y;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="SuitcasePosition"/> struct.
		/// </summary>
		public SuitcasePosition(int x, int y)
		{
			_x = x;
			_y = y;
		}
		#endregion
		
		#region Class Properties
		/// <summary>
		/// (-1,-1) fails IsValid and never matches a stored position. CanFitItem relies on this to
		/// mean "ignore nothing".
		/// </summary>
		public static SuitcasePosition invalid
		{ 
			get { return new SuitcasePosition() { _x = -1, _y = -1 }; }
		}
		#endregion
		
		#region Instance Properties
		public int x { get { return _x; } }
		public int y { get { return _y; } } 
		#endregion
		
		#region Public Members
		/// <summary>
		/// Slots are numbered row by row, kNumColumns to a row. For example, (1,1) gives 5.
		/// </summary>
		public int slotIndex { get { return (kNumColumns * y) + x; } }
		
		public bool IsValid()
		{
			return (0 <= x && x < kNumColumns) &&
				(0 <= y && y < kNumRows);
		}
		#endregion
	

		#region Operators and Methods
		public static bool operator==(SuitcasePosition lhs, SuitcasePosition rhs)
		{ 
			return (lhs.x == rhs.x) && (lhs.y == rhs.y);
		}

		public static bool operator!=(SuitcasePosition lhs, SuitcasePosition rhs)
		{ 
			return !(lhs == rhs);
		}
		
		
		public override bool Equals(object other)
		{
			if (other is SuitcasePosition)
			{
				return (this == (SuitcasePosition)other);
			}
			return false;
		}

		public override int GetHashCode() 
		{ 
			return Utils.Hash.Combine(x, y);
		}

		/// <summary>
		/// Compares this object to another object of the same type.  Result
		/// is similar to String.Compare(), returns less than zero if this
		/// object 'comes first', zero if they are equal, and more than
		/// zero if this object 'comes last'.
		/// <param name="other">The other suitcase position to compare against.</param>
		/// </summary>
		public int CompareTo(SuitcasePosition other)
		{
			// Indices lie between 0 and 7, so the subtraction cannot overflow.
			return slotIndex - other.slotIndex;
		}

		/// <summary>
		/// Returns a SuitcasePosition constructed from each coordinate in the input Vector2,
		/// using the Mathf.Round() function to round each value to the nearest Int.
		/// </summary>
		/// <param name="vector"> The position information to construct a new 
		/// SuitcasePosition from.</param>
		public static SuitcasePosition FromVector2(Vector2 vector)
		{
			// Mathf.RoundToInt sends .5 to the even integer, so (2.5, 0.6) becomes (2,1). The
			// result is not checked with IsValid.
			return new SuitcasePosition(
				Mathf.RoundToInt(vector.x),
				Mathf.RoundToInt(vector.y)
			);
		}
		
		/// <summary>
		/// Returns a Vector2 corresponding the input SuitcasePosition, by converting each
		/// integer coordinate in SuitcasePosition to a floating point number.
		/// </summary>
		/// <param name="suitcasePosition"> The position information to construct a new
		/// Vector2 from.</param>
		public static Vector2 ToVector2(SuitcasePosition suitcasePosition)
		{
			return new Vector2(suitcasePosition.x, suitcasePosition.y);
		}
		
		/// <summary>
		/// Returns a SuitcasePosition constructed from the values of each coordinate in the input
		/// Vector2, where each is rounded to the nearest integer.
		/// </summary>
		/// <param name="src"> The Vector2 position to construct a new
		/// SuitcasePosition from.</param>
		public static implicit operator SuitcasePosition(Vector2 src)
		{
			return FromVector2(src);
		}
		
		/// <summary>
		/// Returns a Vector2 constructed from the individual x and y coordinates of the input
		/// SuitcasePosition.
		/// </summary>
		/// <param name="src"> The SuitcasePosition to construct a new Vector2 from.</param>
		public static implicit operator Vector2(SuitcasePosition src)
		{
			return ToVector2(src);
		}

		public override string ToString()
		{
			return "(" + x + "," + y + ")";
		}
		#endregion
	}

	[JsonObject(MemberSerialization.OptIn)]
	public class InventoryItem
	{
		#region Instance Fields
		/// <summary>
		/// This is not saved directly. It is restored from the name through itemName.
		/// </summary>
		private IItem _item;
		
		[JsonProperty]
		private int _quantity;
		
		[JsonProperty]
		private SuitcasePosition _position;
		#endregion
			
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="InventoryItem"/> class.
		/// </summary>
		public InventoryItem()
		{
			_item = null;
			_quantity = 0;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="InventoryItem"/> class.
		/// </summary>
		public InventoryItem(global::GameResources.Items.IItem item, int quantity)
		{
			_item = item;
			_quantity = quantity;
		}
		#endregion
		
		#region Instance Properties
		public IItem item
		{
			get { return _item; }
		}
		
		public int quantity
		{
			get { return _quantity; }
		}
		
		public int maxQuantity
		{
			get { return item.stats.baseQuantity; }
		}
		
		public SuitcasePosition position
		{
			get { return _position; }
			set { _position = value; }
		}
		#endregion
		
		#region Public Members
		public bool isEmpty
		{
			get { return quantity <= 0; }
		}
		
		/// <summary>
		/// Returns true if the player is in a city other than London and the item is worth selling in that city.
		/// </summary>
		public bool isValuableHere
		{
		    get
            {
                var player = Static.player;
                var currentCity = player.currentCity;
                return currentCity != null && !currentCity.isLondon &&
                       player.ItemsWorthSellingIn(currentCity, GenerousCriteria.Generous).Contains(item);
            }
		}
		
		/// <summary>
		/// Neither method bounds the quantity. AddItem and RemoveItem do the clamping against
		/// maxQuantity and zero.
		/// </summary>
		public void IncreaseQuantity(int increase)
		{
			_quantity += increase;
		}
		
		public void DecreaseQuantity(int decrease)
		{
			_quantity -= decrease;
		}
		#endregion
		
		#region Property Serialization
		[JsonProperty]
		private string itemName
		{
			get { return _item.name; }
			set { _item = itemData.items[value]; }
		}
		#endregion
		
		#region Helper Methods
		private static GameResources.Items.IItemData itemData
		{
			get { return GameResources.Static.itemData; }
		}
		#endregion

		/// <summary>
		/// Returns the sale price of the item if the player is currently in a market, or Zero otherwise.
		/// </summary>
		public MoneyValue SellPriceIfPossible()
		{
			// For example, a unit price of 12 with 3 held gives 36. Outside a city with a market
			// it gives zero.
			var canSell = player.state == PlayerState.City && player.currentCityHasMarket;
			if (!canSell)
			{
				return MoneyValue.zero;
			}
			var salePriceOfItemInCity = GameData.Static.markets.SalePriceOfItemInCity (item, player.currentCity);
			var returnValue = salePriceOfItemInCity * (long)quantity;
			return returnValue;
		}
		
		private static global::Game.Player.IPlayer player
		{
			get { return Static.player; }
		}
	}
	
	#region Implementation of IList
	/// <summary>
	/// A simple list of items that is controlled by the player.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Suitcase 
	{
		/// <summary>
		/// This is kept in slot order only because AddInventoryItem sorts after each add.
		/// </summary>
		[JsonProperty]
		public List<InventoryItem> _contents = new List<InventoryItem>();
		
		// Used to get the last item that was added to the Suitcase, because this is used often
		// when a new item is added to report to the player.
		[JsonProperty]
		private InventoryItem _recentlyAddedInventoryItem;
		
		public Suitcase()
		{
		}

		/// <summary>
		/// RemoveItem replaces _contents with a new list, so a wrapper taken before that still
		/// shows the old list.
		/// </summary>
		public ReadOnlyCollection<InventoryItem> contents { get { return _contents.AsReadOnly(); } }
		public bool isEmpty { get { return contents.Count == 0; } }
		public InventoryItem recentlyAddedInventoryItem
		{
			get { return _recentlyAddedInventoryItem; }
			private set { _recentlyAddedInventoryItem = value; }
		}

        /// <summary>
        /// Adds a single item to the suitcase, first topping up an existing slot of the same
        /// item, otherwise using the first free slot. The function will return false 
        /// if the item was not added, and will return true otherwise. It will not add an item 
        /// to a 'slot' which will result in its x coordinate exceeding the number of columns in 
        /// a suitcase.
        /// </summary>
        public bool AddItem(GameResources.Items.IItem item)
        {
            return AddItem(item, 1) > 0;
        }

		/// <summary>
		/// Add the given Item to the suitcase, filling suitcase slots 
		/// until it is full.  Returns the quantity that was successfully
		/// added.
		/// </summary>
		/// <param name="item">The item to add (or add to an existing slot</param>
		/// <param name="quantity">The maximum number of this item to add into the suitcase</param>
		public int AddItem(GameResources.Items.IItem item, int quantity)
		{
			// Get an Amount to fill, "maximally."
			int amountRemaining = quantity;

			// First, fill existing slots of this item's type, if present.
			foreach (InventoryItem inventoryItem in contents) 
			{
				// Casting to object forces a reference comparison, so only the same item instance
				// counts as a match.
				if (((object)inventoryItem.item == (object)item) && inventoryItem.quantity < inventoryItem.maxQuantity) 
				{
					// This inventoryItem is of the kind the player wants, and has room remaining.
					int itemRemaining = inventoryItem.maxQuantity - inventoryItem.quantity;
					int fillAmount = Mathf.Min(amountRemaining, itemRemaining);
					inventoryItem.IncreaseQuantity(fillAmount);
					amountRemaining -= fillAmount;
					if (amountRemaining <= 0) 
					{
						break;
					}
				}
			}

			// Are we done yet?
			for (int y = 0; y < SuitcasePosition.kNumRows && amountRemaining > 0; ++y) 
			{
				for (int x = 0; x < SuitcasePosition.kNumColumns && amountRemaining > 0; ++x) 
				{
					// A position that cannot take the item returns 0, and the scan moves on to the
					// next slot.
					var amountAdded = AddItem(item, amountRemaining, new SuitcasePosition(x, y));
					amountRemaining -= amountAdded;
				}
			}

			var amountAddedTotal = quantity - amountRemaining;

			return amountAddedTotal;
		}

		/// <summary>
		/// Adds the item to the given position if there is space for it.  If there is not
		/// enough space at that location the function will return 0 (and not add
		/// anything).  If there is space at the location for some quantity (equal to or less
		/// that the quantity specified), that quantity will be added and the quantity added (i.e. 
		/// amount less than or equal to the quantity specified) will be returned.
		/// </summary>
		/// <param name="item">The item to add.</param>
		/// <param name="quantity">The maximum quantity to add.</param>
		public int AddItem(GameResources.Items.IItem item, int quantity, SuitcasePosition position)
		{
			// This never merges into a stack at that position. An occupied start cell fails
			// CanFitItem.
			if (!CanFitItem(item, position))
			{
				return 0;
			}
			
			var numberToAddMax = item.stats.baseQuantity;
			var numberToAdd = Mathf.Min (quantity, numberToAddMax);
			
			var inventoryItem = new InventoryItem(item, numberToAdd);
			inventoryItem.position = position;
			AddInventoryItem(inventoryItem);
			return numberToAdd;
		}

		/// <summary>
		/// Directly adds an inventory item to the Suitcase. This function should only
		/// be called externally from code which performs checks before calling to ensure
		/// that this will not overlap an existing item in the contents.
		/// </summary>
		public void AddInventoryItem(InventoryItem inventoryItem)
		{
			_contents.Add (inventoryItem);
			// The list is re-sorted on every add, so contents stay ordered by slotIndex.
			SortContents();
			recentlyAddedInventoryItem = inventoryItem;
		}

		/// <summary>
		/// Returns the inventory item at the given position.
		/// </summary>
		public InventoryItem ItemAtPosition(SuitcasePosition position)
		{
			// Iterate through the contents and compare the posiiton of each,
			// instead of iterating through every possible position,
			// because linear time instead of O(n^2).
			var contents = this.contents;
			// Only the cell where an item starts matches. A cell covered by the rest of a wider
			// item returns null.
			foreach (InventoryItem inventoryItem in contents) 
			{
				if (inventoryItem.position == position) 
				{
					return inventoryItem;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns true if an item can fit at the specified postion.
		/// </summary>
		public bool CanFitItem(GameResources.Items.IItem item, SuitcasePosition position)
		{
		    return CanFitItem(item, position, SuitcasePosition.invalid);
		}

		/// <summary>
		/// Returns true if an item can fit at the specified position in the suitcase, excluding
		/// items which stand at the ignored position (generally because they are being moved.)
		/// </summary>
		public bool CanFitItem(GameResources.Items.IItem item, SuitcasePosition position, SuitcasePosition ignorePosition)
		{
		   // An item takes size columns in one row, starting at position.x. For example, an item
		   // at x=1 with size 2 covers columns 1 and 2. A new item at x=2 with size 2 collides,
		   // while one at x=3 with size 1 fits.
		   var size = item.stats.size;
		    var resultRange = Enumerable.Range(position.x, size);
		    var finalTakenSlot = position.x + size - 1;

		    // See if the new item would go of the end of the available space
		    if (finalTakenSlot >=  SuitcasePosition.kNumColumns)
		    {
		        return false;
		    }
            
		    // See if the position we want to insert the item is available
		    foreach (var inventoryItem in contents)
		    {
		        // If the inventory item being checked is the item being moved then skip it
		        // and continue to the next item
		        if (ignorePosition == inventoryItem.position)
		        {
		            continue;
		        }

		        if (inventoryItem.position.y == position.y)
		        {
		            var inventoryItemRange = Enumerable.Range(inventoryItem.position.x, inventoryItem.item.stats.size);
		            var inventoryCollision = Enumerable.Intersect(resultRange, inventoryItemRange).Count() > 0;                
		
		            if (inventoryCollision) 
		            {
		                return false;
		            }
		        }
		    }           
		    return true;
		}

		/// <summary>
		/// Remove items from this bag.  Tries to remove quantity items, removes as many as are there, returns the number actually removed.
		/// </summary>
		public int RemoveItem(GameResources.Items.IItem item, int quantity)
		{
			// Get an Amount to remove, "maximally."
			int amountRemaining = quantity;
			
			var inventoryItemsToRemove = new List<InventoryItem>();

			// First, remove from existing slots of this item's type, if present.
			foreach (InventoryItem inventoryItem in contents)
			{
				// Stacks are drained in slot order, so earlier slots empty first.
				if ((object)item == (object)inventoryItem.item)
				{
					int fillAmount = Mathf.Min(amountRemaining, inventoryItem.quantity);
					inventoryItem.DecreaseQuantity(fillAmount);
					amountRemaining -= fillAmount;
					if (inventoryItem.isEmpty)
					{
						inventoryItemsToRemove.Add(inventoryItem);
					}
					if (amountRemaining <= 0)
					{
						break;
					}
				}
			}
			
			//Remove the items that are empty
			_contents = contents.Except(inventoryItemsToRemove).ToList();
			
			var amountAddedTotal = quantity - amountRemaining;
			return amountAddedTotal;
		}
		
		/// <summary>
		/// Remove an Inventory 
		/// </summary>
		public bool RemoveInventoryItem(InventoryItem inventoryItem)
		{
			if (_contents.Contains(inventoryItem))
			{
				// Matching is by reference, since InventoryItem does not override Equals.
				_contents.Remove(inventoryItem);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Tries to remove the item at the given position, and returns the item if it was in the suitcase in the first place.
		/// </summary>
		public InventoryItem RemoveItemAtPosition(SuitcasePosition position)
		{
			InventoryItem item;
			// Only the start cell matches. Removing from a sorted list leaves it sorted.
			for (int i = 0; i < contents.Count; i = i + 1) {
				item = contents[i];
				if (item.position == position) {
					_contents.RemoveAt (i);
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Ensures that the Suitcase's stored contents array are always
		/// in increasing order of their position, so that their overall
		/// order is 
		/// { slot[0][0], slot[1][0], ... , slot[y][x], ... 
		///                , slot[Row][Column-1] }
		/// </summary>
		private void SortContents()
		{
			// Ties cannot arise while every stack starts at a distinct position.
			_contents.Sort(delegate(InventoryItem lhs, InventoryItem rhs) 
			{
				return lhs.position.CompareTo(rhs.position);
			});
		}
	}
	#endregion
}
