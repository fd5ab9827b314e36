using System.Collections.Generic;
using GameViews.Item;
using UnityEngine;

namespace GameViews.Market
{
	/// <summary>
	/// Lays the market's items out in rows: each item goes into the first row with room for its
	/// size, and a new row is added below when none has room.
	/// </summary>
	public class MarketItemGrid : MonoBehaviour
	{
		/// <summary>
		/// Scale factor of every item shown in the grid.
		/// </summary>
		public float itemScaleFactor = 1f;

		public List<ItemGridRow> rows = new List<ItemGridRow>();

		public RectTransform rectTransform { get; private set; }

		private MarketAndLuggageView marketAndLuggageView;

		void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

		public void Init(MarketAndLuggageView marketAndLuggageView)
		{
			this.marketAndLuggageView = marketAndLuggageView;
		}

		/// <summary>
		/// Items are placed in list order.
		/// </summary>
		public void Arrange(List<ItemView> itemViews)
		{
			foreach (ItemView itemView in itemViews)
			{
				AddItem(itemView);
			}
		}

		public void AddItem(ItemView itemView)
		{
			itemView.scaleFactor = itemScaleFactor;

			ItemGridRow row = rows.Find(r => r.CanFitItemInRow(itemView));

			if (row == null)
			{
				row = CreateRow();
			}

			row.AddItemToRow(itemView);
		}

		/// <summary>
		/// Removes the rows and the slots in them; the item views are left alone.
		/// </summary>
		public void DestroyGridLayout()
		{
			foreach (ItemGridRow row in rows)
			{
				Destroy(row.gameObject);
			}

			rows.Clear();
		}

		private ItemGridRow CreateRow()
		{
			ItemGridRow row = Instantiate<ItemGridRow>(marketAndLuggageView.assetDatabase.itemContainerRow);
			row.Init(marketAndLuggageView);
			row.transform.SetParent(rectTransform, false);
			rows.Add(row);

			return row;
		}
	}
}
