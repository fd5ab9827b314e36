using GameViews.Item;
using UnityEngine;

namespace GameViews.Market
{
	/// <summary>
	/// The market and luggage screen: the city's market above the player's suitcases, or the
	/// suitcases alone for packing. It keeps the item being carried between them and tells the
	/// parts when an item is picked up or put down and when the inventory has changed. Closing is
	/// asked for with an event; the listener then hides the view.
	/// </summary>
	public class MarketAndLuggageView : ShowHideViewUsingAnimatorBase, IMarketAndLuggageView
	{
		public LuggageView luggageView;
		public MarketView marketView;
		public AssetDatabase assetDatabase;

		/// <summary>
		/// A direct child of this view that follows the mouse; a carried item sits in it.
		/// </summary>
		public CursorItemSlot cursorItemSlot;

		/// <summary>
		/// The layer over the market and the suitcases where all item views and their labels sit.
		/// </summary>
		public RectTransform itemViewContainer;

		private ItemView heldItemView;

		public Canvas canvas { get; private set; }

		public MarketAndLuggageViewMode mode { get; private set; }

		public bool IsHoldingItemView { get { return heldItemView != null; } }

		/// <summary>
		/// The mouse position in this view's local space.
		/// </summary>
		public Vector3 localWorldMousePosition
		{
			get
			{
				Vector2 localMousePosition;
				RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, Input.mousePosition, canvas.worldCamera, out localMousePosition);
				return localMousePosition;
			}
		}

		/// <summary>
		/// How far the mouse has come from the market grid toward the suitcases, from 0 at the grid
		/// to 1 at the suitcases, measured upright; 0 while nothing is carried.
		/// </summary>
		public float normalizedMarketSuitcaseDistance
		{
			get
			{
				if (!IsHoldingItemView)
				{
					return 0f;
				}

				float marketY = transform.InverseTransformPoint(marketView.marketItemGrid.rectTransform.position).y;
				float suitcaseY = transform.InverseTransformPoint(luggageView.suitcaseContainer.position).y;

				return Mathf.InverseLerp(marketY, suitcaseY, localWorldMousePosition.y);
			}
		}

		public delegate void OnItemViewEvent(ItemView itemView);
		public event OnItemViewEvent OnHoldItem;
		public event OnItemViewEvent OnReleaseItem;

		public delegate void OnInventoryChangedEvent();
		public event OnInventoryChangedEvent OnInventoryChanged;

		void Awake()
		{
			showHideAnimator = GetComponent<Animator>();
			canvas = gameObject.GetComponentRecursiveParents<Canvas>();
			cursorItemSlot.marketAndLuggageView = this;

			luggageView.Init(this);
			marketView.Init(this);
		}

		public void ShowMarketAndLuggageViews()
		{
			ShowViews(MarketAndLuggageViewMode.MarketAndLuggage);
		}

		public void ShowLuggageView()
		{
			ShowViews(MarketAndLuggageViewMode.Luggage);
		}

		/// <summary>
		/// Showing again while shown, or while still hiding, first clears what is there.
		/// </summary>
		private void ShowViews(MarketAndLuggageViewMode newMode)
		{
			PutDownHeldItem();
			marketView.ClearAndHide();
			luggageView.Clear();

			// The mode is set first: the luggage view offers a spare suitcase only at the market.
			mode = newMode;

			if (mode == MarketAndLuggageViewMode.MarketAndLuggage)
			{
				marketView.Show();
			}
			luggageView.Show();

			isShown = true;
		}

		/// <summary>
		/// The market goes at once; the suitcases slide away and are removed when the view is
		/// fully hidden.
		/// </summary>
		protected override void OnShownValueChanged()
		{
			base.OnShownValueChanged();

			if (!isShown)
			{
				PutDownHeldItem();
				marketView.ClearAndHide();
				luggageView.Hide();
			}
		}

		protected override void OnFullyHiddenBegin()
		{
			luggageView.Clear();

			base.OnFullyHiddenBegin();
		}

		/// <summary>
		/// A carried item goes back where it came from, changing nothing.
		/// </summary>
		private void PutDownHeldItem()
		{
			if (IsHoldingItemView)
			{
				heldItemView.Release(false);
			}
		}

		public void HoldItem(ItemView itemView)
		{
			heldItemView = itemView;

			if (OnHoldItem != null)
			{
				OnHoldItem(itemView);
			}
		}

		public void ReleaseItem(ItemView itemView)
		{
			heldItemView = null;

			if (OnReleaseItem != null)
			{
				OnReleaseItem(itemView);
			}
		}

		public void InventoryChanged()
		{
			if (OnInventoryChanged != null)
			{
				OnInventoryChanged();
			}
		}

		/// <summary>
		/// Listeners close the screen on the event: the market's when buying, the luggage's when
		/// packing.
		/// </summary>
		public void ClickCloseButton()
		{
			if (Game.Static.gameAudio != null) Game.Static.gameAudio.sfxController.PlayUIClickSFX();

			if (mode == MarketAndLuggageViewMode.MarketAndLuggage)
			{
				DynamicEvent.Raise(Constants.kEvent_MarketRequestedClose);
			}
			else
			{
				DynamicEvent.Raise(Luggage.Constants.kEvent_LuggageViewControllerRequestedClose);
			}
		}

		/// <summary>
		/// Enter finishes with the screen, as the close button does.
		/// </summary>
		public void PressEnterKey()
		{
			ClickCloseButton();
		}

		public void PressBackKey()
		{
			ClickCloseButton();
		}
	}
}
