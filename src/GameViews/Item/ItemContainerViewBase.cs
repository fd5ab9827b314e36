using System.Collections.Generic;
using GameViews.Luggage;
using GameViews.Market;
using UnityEngine;

namespace GameViews.Item
{
	/// <summary>
	/// A part of the market and luggage screen that holds item slots: a suitcase, the market or a
	/// row of the market grid. Show makes its item views; ClearAndHide destroys them and its slots.
	/// The item views themselves sit in the screen's item layer, not inside the container.
	/// </summary>
	public abstract class ItemContainerViewBase : MonoBehaviour
	{
		protected MarketAndLuggageView marketAndLuggageView;

		public List<ItemSlot> itemSlots = new List<ItemSlot>();

		public RectTransform rectTransform { get; private set; }

		/// <summary>
		/// Whether the mouse is over the container; SetHovering runs only when this changes.
		/// </summary>
		public bool hovering { get; private set; }

		void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

		public virtual void Init(MarketAndLuggageView marketAndLuggageView)
		{
			this.marketAndLuggageView = marketAndLuggageView;
		}

		public virtual void Show()
		{
			CreateItemViews();
		}

		/// <summary>
		/// A container left while the mouse is over it stops hovering, so listeners hear it was
		/// left.
		/// </summary>
		public virtual void ClearAndHide()
		{
			foreach (ItemView itemView in GetItemViews())
			{
				DestroyItemView(itemView);
			}

			// Walks backwards because DestroyItemSlot removes from this list.
			for (int i = itemSlots.Count - 1; i >= 0; i--)
			{
				DestroyItemSlot(itemSlots[i]);
			}

			if (hovering)
			{
				SetHovering(false);
			}
		}

		public virtual void DestroyItemView(ItemView itemView)
		{
			Destroy(itemView.gameObject);
		}

		public virtual void DestroyItemSlot(ItemSlot itemSlot)
		{
			itemSlots.Remove(itemSlot);
			Destroy(itemSlot.gameObject);
		}

		protected virtual void Update()
		{
			UpdateHovering();
		}

		public void UpdateHovering()
		{
			bool mouseOver = MarketLuggageViewRectTransformUIBase.ContainsMousePosition(rectTransform);

			if (mouseOver != hovering)
			{
				SetHovering(mouseOver);
			}
		}

		protected virtual void SetHovering(bool _hovering)
		{
			hovering = _hovering;
		}

		protected virtual void CreateItemViews()
		{
		}

		/// <summary>
		/// The new slot belongs to this container; the caller places it.
		/// </summary>
		protected ItemSlot CreateItemSlot()
		{
			ItemSlot itemSlot = Instantiate<ItemSlot>(marketAndLuggageView.assetDatabase.itemSlot);
			itemSlots.Add(itemSlot);

			return itemSlot;
		}

		/// <summary>
		/// Moves the view into the screen's item layer without moving it on screen, since it may
		/// already have been put at its slot.
		/// </summary>
		protected ItemView InitItemView(ItemView itemView)
		{
			itemView.marketAndLuggageView = marketAndLuggageView;

			Vector3 position = itemView.transform.position;
			itemView.transform.SetParent(marketAndLuggageView.itemViewContainer, false);
			itemView.transform.position = position;

			return itemView;
		}

		/// <summary>
		/// The item views in this container's slots, in slot order; a held item still counts for
		/// the slot it came from.
		/// </summary>
		protected List<ItemView> GetItemViews()
		{
			List<ItemView> itemViews = new List<ItemView>();

			foreach (ItemSlot itemSlot in itemSlots)
			{
				if (!itemSlot.IsEmpty)
				{
					itemViews.Add(itemSlot.item);
				}
			}

			return itemViews;
		}
	}
}
