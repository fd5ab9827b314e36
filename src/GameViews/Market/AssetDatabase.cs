/*
 * Holds the prefabs that the market and luggage screens instantiate, assigned in the inspector.
 * InventoryItemView, for example, creates its description and sale label views from here.
 */
using GameViews.Item;
using GameViews.Luggage;
using UnityEngine;

namespace GameViews.Market
{
	public class AssetDatabase : MonoBehaviour
	{
		public MarketItemView marketItemView;
		public MarketItemDescriptionView marketItemDescriptionView;
		public MarketItemSaleLabelView marketItemSaleLabelView;
		public InventoryItemView inventoryItemView;
		public InventoryItemDescriptionView inventoryItemDescriptionView;
		public InventoryItemSaleLabelView inventoryItemSaleLabelView;
		public SuitcaseView suitcaseView;
		public ItemGridRow itemContainerRow;
		public ItemSlot itemSlot;
	}
}
