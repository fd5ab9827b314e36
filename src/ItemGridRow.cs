/*
 * One row of an item grid with a fixed number of columns. The occupied width is the sum of the
 * item sizes and is recomputed on every access. For example, items of size 2 and 2 in a 5-column
 * row leave room only for a size 1 item.
 */
using UnityEngine;
using GameViews.Item;
using System.Collections.Generic;

public class ItemGridRow : ItemContainerViewBase
{
	public int columnsSize = 5;

	public int currentColumnsSize
	{
		get
		{
			List<ItemView> itemViews = GetItemViews ();
			int size = 0;

			foreach (ItemView itemView in itemViews)
			{
				size += itemView.item.stats.size;
			}

			return size;
		}
	}

	public bool CanFitItemInRow (ItemView itemView)
	{
		return (currentColumnsSize + itemView.item.stats.size) <= columnsSize;
	}

	public void AddItemToRow (ItemView itemView)
	{
		ItemSlot itemSlot = CreateItemSlot ();
		itemSlot.transform.SetParent (rectTransform, false);
		itemSlot.Slot (itemView);
	}
}
