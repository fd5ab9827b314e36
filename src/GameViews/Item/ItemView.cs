using Game.Luggage;
using GameResources.Items;
using GameViews.Luggage;
using GameViews.Market;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Item
{
	/// <summary>
	/// An item on the market and luggage screen. The view sits in the screen's item layer, beside
	/// its description and sale labels, and moves each frame toward the slot it is in. Pressing on
	/// it picks it up into the cursor slot, which follows the mouse; letting go calls Release,
	/// where each kind of item decides what the drop means. The slot it came from stays its saved
	/// slot, kept for it, until it is put somewhere else.
	/// </summary>
	public abstract class ItemView : MonoBehaviour
	{
		/// <summary>
		/// How quickly the view closes on its slot: at 20, a frame of 1/30 s covers two thirds of
		/// the distance left.
		/// </summary>
		const float kFollowSpeed = 20f;

		public Text nameText;
		public Image image;

		/// <summary>
		/// The size of an item one block wide at scale factor 1; an item of size 2 is twice as wide.
		/// </summary>
		public Vector2 defaultItemSize = new Vector2(120, 100);

		public MarketAndLuggageView marketAndLuggageView { get; set; }
		public RectTransform rectTransform { get; private set; }
		public ItemSlot slot { get; private set; }
		public ItemSlot savedSlot { get; private set; }
		public bool isHeld { get; private set; }

		protected ItemDescriptionView _itemDescriptionView;
		protected ItemSaleLabelView _itemSaleLabelView;

		protected ItemDescriptionView itemDescription { get { return _itemDescriptionView; } }
		protected ItemSaleLabelView itemSaleLabel { get { return _itemSaleLabelView; } }

		private IItem _item;
		/// <summary>
		/// Setting the item shows its name and icon.
		/// </summary>
		public IItem item
		{
			get
			{
				return _item;
			}

			set
			{
				_item = value;
				nameText.text = _item.displayName;
				image.sprite = _item.icon;
			}
		}

		private float _scaleFactor = 1f;
		/// <summary>
		/// The item is resized as soon as this is set, so the item must be set first.
		/// </summary>
		public float scaleFactor
		{
			get
			{
				return _scaleFactor;
			}

			set
			{
				_scaleFactor = value;
				UpdateImageSize();
			}
		}

		private bool hovering
		{
			get { return MarketLuggageViewRectTransformUIBase.ContainsMousePosition(rectTransform); }
		}

		protected virtual void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

		/// <summary>
		/// The labels are made once the view has its item and screen, and share the view's parent,
		/// since they place themselves from its local position.
		/// </summary>
		void Start()
		{
			_itemDescriptionView = InstantiateItemDescription();
			_itemDescriptionView.transform.SetParent(transform.parent, false);
			_itemDescriptionView.SetItemView(this);

			_itemSaleLabelView = InstantiateItemSaleLabel();
			_itemSaleLabelView.transform.SetParent(transform.parent, false);
			_itemSaleLabelView.SetItemView(this);
		}

		protected virtual void Update()
		{
			if (isHeld)
			{
				UpdateHeldPosition();
				UpdateImageSize();
			}
			else
			{
				MoveTowardsTarget();
			}

			// The description shows while the mouse rests on the item and nothing is being carried.
			_itemDescriptionView.Showing = hovering && !marketAndLuggageView.IsHoldingItemView;

			if (isHeld)
			{
				if (Input.GetMouseButtonUp(0))
				{
					Release();
				}
			}
			else if (hovering && Input.GetMouseButtonDown(0) && !marketAndLuggageView.IsHoldingItemView)
			{
				Hold();
			}
		}

		protected virtual void OnDestroy()
		{
			DestroyItemSaleLabel();

			if (_itemDescriptionView != null)
			{
				Destroy(_itemDescriptionView.gameObject);
			}
		}

		/// <summary>
		/// The saved slot keeps the item while it is carried, so its place stays open for it.
		/// </summary>
		private void Hold()
		{
			isHeld = true;
			marketAndLuggageView.cursorItemSlot.Slot(this);
			marketAndLuggageView.HoldItem(this);
		}

		/// <summary>
		/// Subclasses decide where the item goes; the base only ends the carrying. A release with
		/// allowChange false must leave everything as it was.
		/// </summary>
		public virtual void Release(bool allowChange = true)
		{
			isHeld = false;
			marketAndLuggageView.ReleaseItem(this);
		}

		/// <summary>
		/// Takes the item out of the cursor slot and back into its saved slot.
		/// </summary>
		protected virtual void RestoreToSavedSlot()
		{
			slot.Empty();
			savedSlot.Slot(this);
		}

		/// <summary>
		/// A slot entered while the item is not carried becomes its saved slot and takes its size.
		/// Snapping puts the view on the slot at once instead of moving it there.
		/// </summary>
		public void EnterSlot(ItemSlot itemSlot, bool snap)
		{
			slot = itemSlot;

			if (!isHeld)
			{
				savedSlot = itemSlot;
				savedSlot.UpdateSize();
			}

			if (snap)
			{
				transform.position = GetTargetDragPosition();
			}
		}

		public void ExitSlot()
		{
			slot = null;
		}

		protected virtual void UpdateHeldPosition()
		{
			MoveTowardsTarget();
		}

		private void MoveTowardsTarget()
		{
			transform.position = Vector3.Lerp(transform.position, GetTargetDragPosition(), Mathf.Min(1f, kFollowSpeed * Time.unscaledDeltaTime));
		}

		/// <summary>
		/// Where the view's centre should be: on its slot.
		/// </summary>
		protected virtual Vector3 GetTargetDragPosition()
		{
			return slot.transform.position;
		}

		/// <summary>
		/// An item is as many blocks wide as its size, scaled by scaleFactor.
		/// </summary>
		protected virtual void UpdateImageSize()
		{
			rectTransform.sizeDelta = new Vector2(defaultItemSize.x * item.stats.size, defaultItemSize.y) * scaleFactor;
		}

		/// <summary>
		/// The label is hidden and then removes itself once its animator is back in "Hidden".
		/// </summary>
		protected virtual void DestroyItemSaleLabel()
		{
			if (_itemSaleLabelView == null)
			{
				return;
			}

			_itemSaleLabelView.markedForDestroy = true;
			_itemSaleLabelView.Showing = false;
			_itemSaleLabelView = null;
		}

		/// <summary>
		/// Only call while a suitcase is hovered. The view's centre is its target; the item's
		/// first block lies half the extra width to the left of it, and that block's place in the
		/// hovered suitcase, rounded to the nearest block, is the answer (possibly outside the
		/// suitcase).
		/// </summary>
		public SuitcasePosition GetSuitcasePosition()
		{
			SuitcaseViewItemContainer itemContainer = marketAndLuggageView.luggageView.hoveredSuitcaseView.itemContainer;
			Vector2 firstBlockPosition = (Vector2)GetTargetDragPosition() - new Vector2(itemContainer.itemBlockSize.x * (item.stats.size - 1) * 0.5f, 0f);

			return itemContainer.TransformWorldPositionToSuitcasePosition(firstBlockPosition);
		}

		/// <summary>
		/// Only call while a suitcase is hovered.
		/// </summary>
		public bool CanFitInHoveredSuitcaseAsInventoryItem()
		{
			return CanFitInSuitcaseAsInventoryItem(marketAndLuggageView.luggageView.hoveredSuitcaseView.suitcase, GetSuitcasePosition());
		}

		/// <summary>
		/// A position outside the suitcase never fits.
		/// </summary>
		public bool CanFitInSuitcaseAsInventoryItem(Suitcase suitcase, SuitcasePosition suitcasePosition)
		{
			return suitcasePosition.IsValid() && suitcase.CanFitItem(item, suitcasePosition);
		}

		protected abstract ItemDescriptionView InstantiateItemDescription();

		protected abstract ItemSaleLabelView InstantiateItemSaleLabel();
	}
}
