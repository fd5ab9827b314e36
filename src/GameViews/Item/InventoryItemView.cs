/*
 * Drives an item that is dragged between suitcases on the luggage screen. While it is held, each
 * position update asks the luggage view which suitcase is hovered and whether the item fits there,
 * and stores the target in the validHovered fields. Release then does one of three things. It
 * moves the item within or between suitcases, buying a suitcase the player doesn't own first. It
 * sells or discards the item if it was dropped outside all suitcases. Otherwise it snaps the item
 * back to its saved slot. A discarded item becomes a market item view when the market is showing
 * and the current city's market stocks it.
 */
using System.Collections.Generic;
using UnityEngine;
using GameData;
using Game.Luggage;
using Game.Player;
using GameResources.Items;
using GameViews.Luggage;
using GameViews.Market;

namespace GameViews.Item
{
	public class InventoryItemView : ItemView
	{
		static private IGameData gameData { get { return GameData.Static.gameData; } }
		static private Game.IGame game { get { return Game.Static.game; } }
		static private IPlayer player { get { return Game.Static.player; } }

		private InventoryItem inventoryItem;
		public InventoryItem InventoryItem
		{
			get
			{
				return inventoryItem;
			}

			set
			{
				inventoryItem = value;
				// Keeps the base item in step with the inventory item. The name colour changes
				// only when the item is valuable here.
				item = inventoryItem.item;
				
				if (inventoryItem.isValuableHere)
				{
					nameText.color = "ffea5f".HexToColor();
				}
			}
		}

		private InventoryItemDescriptionView itemDescriptionView
		{
			get
			{
				return _itemDescriptionView as InventoryItemDescriptionView;
			}
		}

		private InventoryItemSaleLabelView itemSaleLabelView
		{
			get
			{
				return _itemSaleLabelView as InventoryItemSaleLabelView;
			}
		}

		private SuitcaseView _suitcaseView;
		public SuitcaseView suitcaseView
		{
			get
			{
				return _suitcaseView;
			}

			// Moves the position-change subscription from the old suitcase view to the new one, so
			// the handler is attached only to the current view. Assigning null just unsubscribes.
			set
			{
				if (suitcaseView != null)
				{
					suitcaseView.OnChangePosition -= HandleOnChangePosition;
				}

				_suitcaseView = value;

				if (suitcaseView != null)
				{
					suitcaseView.OnChangePosition += HandleOnChangePosition;
				}
			}
		}

		private SuitcasePosition validHoveredSuitcasePosition;
		private SuitcaseView validHoveredSuitcaseView;
		private bool validDrop;

		protected override void Awake()
		{
			gameObject.name = "Inventory Item";

			base.Awake();
		}

		protected override void Update()
		{
			// The sale prompt shows only while the item is held and the pointer is over neither a
			// suitcase nor the luggage area. This is the same case in which Release sells or drops
			// the item.
			itemSaleLabelView.Showing = isHeld && marketAndLuggageView.luggageView.hoveredSuitcaseView == null && !marketAndLuggageView.luggageView.hovering;
			gameObject.name = "Inventory Item (" + inventoryItem.item.displayName + ")";

			base.Update();
		}

		protected override void OnDestroy ()
		{
			// Going through the setter unsubscribes from the suitcase view's event before the
			// object is destroyed.
			suitcaseView = null;

			base.OnDestroy();
		}

		private void HandleOnChangePosition(Vector2 deltaPosition)
		{
		}

		protected override void UpdateHeldPosition()
		{
			base.UpdateHeldPosition();
			UpdateValidHoveredProperties();
		}

		private void UpdateValidHoveredProperties ()
		{
			// Reset first so that every early return leaves the drop invalid. The stored view and
			// position are overwritten only when the item fits, and they may keep older values
			// otherwise.
			validDrop = false;

			marketAndLuggageView.luggageView.RefreshIsHoveringOnSuitcases();

			if (marketAndLuggageView.luggageView.hoveredSuitcaseView == null)
			{
				return;
			}

			SuitcasePosition suitcasePosition = GetSuitcasePosition();

			if (!suitcasePosition.IsValid())
			{
				return;
			}

			bool canFit = false;

			// Hack
			if (marketAndLuggageView.luggageView.hoveredSuitcaseView == suitcaseView)
			{
				// When the item is over its own suitcase, its current position is also passed to
				// CanFitItem. Other suitcases are checked without it.
				canFit = marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase.CanFitItem(item, suitcasePosition, InventoryItem.position);
			}
			else
			{
				canFit = marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase.CanFitItem(item, suitcasePosition);
			}

			if (canFit)
			{
				validHoveredSuitcaseView = marketAndLuggageView.luggageView.hoveredSuitcaseView;
				validHoveredSuitcasePosition = suitcasePosition;
				validDrop = true;
			}
		}

		protected override Vector3 GetTargetDragPosition()
		{
			// Centres items that span several blocks by shifting half of (size - 1) block widths
			// to the right. For example, a size 3 item with 40-unit blocks is shifted 40 units.
			return slot.transform.position + new Vector3(suitcaseView.itemContainer.itemBlockSize.x * (InventoryItem.item.stats.size - 1) * 0.5f, 0, 0);
		}

		private void SellOrDropItem()
		{
			MoneyValue sellPrice = inventoryItem.SellPriceIfPossible();

			// A positive price sells the item: the profit is noted before the money is added, and
			// the coin sound plays only if audio exists. A zero price just drops it.
			if (sellPrice.pence > 0)
			{
				player.NoteProfitIfProfitableSelling(item, sellPrice);
				player.GainMoney(sellPrice);
				itemSaleLabelView.Sell();

				if (game.gameAudio != null)
				{
					game.gameAudio.sfxController.PlayCoin(sellPrice);
				}

				Debug.Log("Sold " + inventoryItem.item.name + " for " + sellPrice);
			}
			else
			{
				itemSaleLabelView.Drop();
				Debug.Log("Dropped " + inventoryItem.item.name + " because it was worthless");
			}

			// After either branch, the full quantity leaves the player's inventory and the
			// market/luggage view is told that the inventory changed.
			player.DropInventoryItem(InventoryItem, InventoryItem.quantity);
			marketAndLuggageView.InventoryChanged();

			// While the market is shown, a discarded item that the local market stocks goes back to the
			// market grid instead of vanishing.
			if (marketAndLuggageView.mode == MarketAndLuggageViewMode.MarketAndLuggage && MarketItemExistsForItem(item))
			{
				ConvertToMarketItemView();
			}
			else
			{
				DestroyThisItem();
			}
		}

		public override void Release(bool allowChange = true)
		{
			// Recomputed here because the pointer may have moved since the last held-position
			// update.
			UpdateValidHoveredProperties();

			if (allowChange && validDrop)
			{
				if (validHoveredSuitcaseView != suitcaseView)
				{
					Suitcase s = marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase;
					// A hovered suitcase that isn't in the player's list must be bought first. If
					// the player can't afford it, the item stays where it was, and a speech bubble
					// is queued when the player has two suitcases or fewer.
					bool isNotOwned = !player.suitcases.Contains(s);

					if (isNotOwned && !player.BuyAndAddSuitcase(s))
					{
						Debug.Log("We cannot afford the extra suitcase");
						if (player.numberOfSuitcases <= 2)
						{
							DynamicEvent.Raise("AddFoggSpeechBubbleToQueue", new Dictionary<string, object>
								{
									{ "string", "We cannot afford the extra suitcase we'd need to carry the " + item.displayName }
								});
						}
					}
					else
					{
						inventoryItem.position = validHoveredSuitcasePosition;

						// A ghost suitcase is bought when the item is dropped on it. The coin
						// sound uses the current city's suitcase price and plays only when that
						// price is positive.
						if (validHoveredSuitcaseView.ghost)
						{
							validHoveredSuitcaseView.Buy();
							GameResources.MapData.ICityInfo c = Game.Static.player.currentCity;
							if (c != null)
							{
								if (GameData.Static.markets.PriceOfSuitcaseInMarket(c).pence > 0)
								{
									game.gameAudio.sfxController.PlayCoin(GameData.Static.markets.PriceOfSuitcaseInMarket(c));
								}
							}
						}

						// remove from old
						suitcaseView.suitcase.RemoveInventoryItem(InventoryItem);
						// These removals must run before suitcaseView is reassigned below, because
						// both of them go through the old view.
						suitcaseView.itemSlots.Remove(savedSlot);

						// add to new
						suitcaseView = validHoveredSuitcaseView;
						suitcaseView.suitcase.AddInventoryItem(InventoryItem);

						suitcaseView.itemSlots.Add(savedSlot);
						// Reparents the saved slot under the new suitcase's item container and
						// keeps its local transform values, since worldPositionStays is false.
						savedSlot.transform.SetParent(suitcaseView.itemContainer.rectTransform, false);

						validHoveredSuitcaseView.TweenScrollRectToSuitcase();
					}
				}
				else
				{
					inventoryItem.position = validHoveredSuitcasePosition;
				}

				// Every valid-drop path ends here, including a failed purchase. The item returns
				// to its slot, which is placed from the item's position in its current suitcase.
				RestoreToSavedSlot();
				slot.transform.localPosition = suitcaseView.itemContainer.ItemToLocalPosition(InventoryItem);
			}
			else 
			{
				// A drop outside every suitcase and outside the luggage area sells or discards the
				// item. Any other invalid drop, or a release with allowChange false, snaps the
				// item back.
				if (allowChange && marketAndLuggageView.luggageView.hoveredSuitcaseView == null && !marketAndLuggageView.luggageView.hovering)
				{
					SellOrDropItem();
				}
				else
				{
					RestoreToSavedSlot();
					slot.transform.localPosition = suitcaseView.itemContainer.ItemToLocalPosition(InventoryItem);
				}
			}

			base.Release(allowChange);
		}

		private void ConvertToMarketItemView()
		{
			player.DropInventoryItem(InventoryItem, InventoryItem.quantity);

			MarketItem marketItem = GetMarketItemFromItem(item);

			MarketItemView marketItemView = marketAndLuggageView.marketView.CreateItemView(marketItem, false);
			marketAndLuggageView.marketView.marketItemGrid.AddItem(marketItemView);
			marketItemView.transform.position = transform.position;
			// Takes the market grid's scale factor before this view is destroyed.
			scaleFactor = marketAndLuggageView.marketView.marketItemGrid.itemScaleFactor;

			DestroyThisItem();
		}

		private void DestroyThisItem()
		{
			// Both calls go through the owning suitcase view, so suitcaseView must still be set
			// here.
			suitcaseView.DestroyItemSlot(savedSlot);
			suitcaseView.DestroyItemView(this);
		}

		private MarketItem GetMarketItemFromItem(IItem item)
		{
			foreach (var m in player.marketForCurrentCity.items)
			{
				if (item == m.item)
				{
					return m;
				}
			}

			// The only caller checks MarketItemExistsForItem first. An empty MarketItem is
			// returned only if no match is found.
			Debug.LogError("Shouldn't get here!");
			return new MarketItem();
		}

		private bool MarketItemExistsForItem(IItem item)
		{
			foreach (var m in player.marketForCurrentCity.items)
			{
				if (item == m.item)
				{
					return true;
				}
			}

			return false;
		}

		private MarketItem CreateMarketItemFromItem()
		{
			return new MarketItem(item, item.stats.basePrice);
		}

		protected override void DestroyItemSaleLabel()
		{
			if (_itemSaleLabelView == null)
			{
				return;
			}

			// Without a player, or in London, the label is destroyed at once. Otherwise, if its
			// animator is active, Slow is set instead of destroying it; if the animator is
			// inactive, the label is destroyed.
			if (player == null ||
				(player.currentCity != null && player.currentCity.isLondon))
			{
				Destroy(_itemSaleLabelView.gameObject);
			}
			else if (_itemSaleLabelView.animator.isActiveAndEnabled)
			{
				_itemSaleLabelView.animator.SetBool("Slow", true);
			}
			else
			{
				Destroy(_itemSaleLabelView.gameObject);
			}

			base.DestroyItemSaleLabel();
		}

		protected override ItemDescriptionView InstantiateItemDescription()
		{
			return Instantiate(marketAndLuggageView.assetDatabase.inventoryItemDescriptionView);
		}

		protected override ItemSaleLabelView InstantiateItemSaleLabel()
		{
			return Instantiate(marketAndLuggageView.assetDatabase.inventoryItemSaleLabelView);
		}
	}
}
