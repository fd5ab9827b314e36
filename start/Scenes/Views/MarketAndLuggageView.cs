// The market and luggage screen. The outer object holds the canvas; the inner one, of the same name, is the view
// and its animator. Under it: the market (title, subtitle and the grid its rows are made in), the row of suitcases
// in a side-scrolling view (between two bookends that let the end suitcases sit centred), the close button, the
// layer where all item views and their labels sit, and the slot that follows the mouse. The prefabs the parts make
// items, labels, slots, rows and suitcases from are held by the AssetDatabase.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameViews.Item;
using GameViews.Luggage;
using GameViews.Market;

namespace Start {
	public static partial class Views {
		public static GameObject MarketAndLuggageView( GameObject parent ) {
			var root = Build.Ui( "MarketAndLuggageView", parent );
			root.AddComponent<Canvas>();

			var inner = Build.Ui( "MarketAndLuggageView", root );
			ViewParts.Fill( inner );
			Build.ShowHideAnimator( inner );

			// The market sits in the upper part; its height follows its texts and grid.
			var market = Build.Ui( "MarketView", inner );
			ViewParts.Place( market, new Vector2( 0.5f, 1f ), new Vector2( 0.5f, 1f ), new Vector2( 0.5f, 1f ), new Vector2( 800f, 500f ) );
			market.AddComponent<CanvasGroup>().alpha = 0f;
			var marketLayout = market.AddComponent<VerticalLayoutGroup>();
			marketLayout.childForceExpandHeight = false;
			var title = ViewParts.Label( "TitleText", market, "", 800f, 50f );
			var subtitle = ViewParts.Label( "SubtitleText", market, "", 800f, 30f );
			var grid = Build.Ui( "MarketItemGrid", market );
			ViewParts.Size( grid, 800f, 420f );
			var gridLayout = grid.AddComponent<VerticalLayoutGroup>();
			gridLayout.childForceExpandHeight = false;
			gridLayout.spacing = 10f;
			var itemGrid = grid.AddComponent<MarketItemGrid>();
			var marketView = market.AddComponent<MarketView>();
			marketView.titleText = title;
			marketView.subtitleText = subtitle;
			marketView.marketItemGrid = itemGrid;

			var luggageView = MarketParts.Luggage( inner );

			var close = ViewParts.ButtonObj( "CloseButton", inner, "DONE" );
			ViewParts.Place( close.gameObject, Vector2.one, Vector2.one, Vector2.one, new Vector2( 120f, 50f ) );

			var itemViewContainer = Build.Ui( "ItemViewContainer", inner );
			var itemViewRect = ViewParts.Fill( itemViewContainer );

			var cursor = Build.Ui( "CursorItemSlot", inner );
			cursor.AddComponent<LayoutElement>();
			var cursorSlot = cursor.AddComponent<CursorItemSlot>();

			var assetDatabase = Build.Obj( "AssetDatabase", inner ).AddComponent<AssetDatabase>();
			assetDatabase.marketItemView = MarketParts.MarketItemViewPrefab();
			assetDatabase.marketItemDescriptionView = MarketParts.DescriptionPrefab<MarketItemDescriptionView>( "MarketItemDescriptionView", false );
			assetDatabase.marketItemSaleLabelView = MarketParts.SaleLabelPrefab<MarketItemSaleLabelView>( "MarketItemSaleLabelView" );
			assetDatabase.inventoryItemView = MarketParts.InventoryItemViewPrefab();
			assetDatabase.inventoryItemDescriptionView = MarketParts.DescriptionPrefab<InventoryItemDescriptionView>( "InventoryItemDescriptionView", true );
			assetDatabase.inventoryItemSaleLabelView = MarketParts.SaleLabelPrefab<InventoryItemSaleLabelView>( "InventoryItemSaleLabelView" );
			assetDatabase.suitcaseView = MarketParts.SuitcasePrefab();
			assetDatabase.itemContainerRow = MarketParts.RowPrefab();
			assetDatabase.itemSlot = MarketParts.SlotPrefab();

			var view = inner.AddComponent<global::GameViews.Market.MarketAndLuggageView>();
			view.luggageView = luggageView;
			view.marketView = marketView;
			view.assetDatabase = assetDatabase;
			view.cursorItemSlot = cursorSlot;
			view.itemViewContainer = itemViewRect;
			cursorSlot.marketAndLuggageView = view;
			close.onClick.AddListener( view.ClickCloseButton );
			return root;
		}

		/// The luggage row and the prefabs of the market and luggage screen.
		static class MarketParts {
			/// The suitcases scroll sideways along the bottom; the row slides in and out with its own animator.
			public static LuggageView Luggage( GameObject inner ) {
				var luggage = Build.Ui( "LuggageView", inner );
				ViewParts.Place( luggage, Vector2.zero, new Vector2( 1f, 0f ), new Vector2( 0.5f, 0f ), new Vector2( 0f, 300f ) );
				Build.ShowHideAnimator( luggage );
				luggage.AddComponent<LuggageViewShowHideController>();
				var scrollRect = luggage.AddComponent<ScrollRect>();
				scrollRect.vertical = false;

				var viewport = Build.Ui( "Viewport", luggage );
				var viewportRect = ViewParts.Fill( viewport );
				viewport.AddComponent<Image>();
				viewport.AddComponent<Mask>();

				var content = Build.Ui( "Content", viewport );
				var contentRect = ViewParts.Place( content, new Vector2( 0f, 0.5f ), new Vector2( 0f, 0.5f ), new Vector2( 0f, 0.5f ), new Vector2( 0f, 280f ) );
				var contentLayout = content.AddComponent<HorizontalLayoutGroup>();
				contentLayout.childForceExpandWidth = false;
				var leftBookend = Build.Ui<LayoutElement>( "LeftBookend", content );
				var suitcaseContainer = Build.Ui( "SuitcaseContainer", content );
				var suitcaseLayout = suitcaseContainer.AddComponent<HorizontalLayoutGroup>();
				suitcaseLayout.childForceExpandWidth = false;
				suitcaseLayout.spacing = 20f;
				var rightBookend = Build.Ui<LayoutElement>( "RightBookend", content );
				scrollRect.content = contentRect;
				scrollRect.viewport = viewportRect;

				var positionTween = luggage.AddComponent<PositionTween>();
				positionTween.content = contentRect;

				var luggageView = luggage.AddComponent<LuggageView>();
				luggageView.suitcaseContainer = (RectTransform)suitcaseContainer.transform;
				luggageView.positionTween = positionTween;
				luggageView.scrollRect = scrollRect;
				luggageView.leftBookend = leftBookend;
				luggageView.rightBookend = rightBookend;
				return luggageView;
			}

			/// An item's picture with its name under it, one block (120 by 100) wide at scale 1.
			static GameObject ItemPrefab( string name, out Image image, out Text nameText ) {
				var obj = Build.Prefab( name, true );
				ViewParts.Size( obj, 120f, 100f );
				image = Build.Ui<Image>( "Image", obj );
				ViewParts.Fill( image.gameObject );
				nameText = ViewParts.Label( "NameText", obj, "", 120f, 24f );
				ViewParts.Place( nameText.gameObject, Vector2.zero, new Vector2( 1f, 0f ), new Vector2( 0.5f, 1f ), new Vector2( 0f, 24f ) );
				return obj;
			}

			public static MarketItemView MarketItemViewPrefab() {
				Image image;
				Text nameText;
				var obj = ItemPrefab( "MarketItemView", out image, out nameText );
				var group = obj.AddComponent<CanvasGroup>();
				var view = obj.AddComponent<MarketItemView>();
				view.image = image;
				view.nameText = nameText;
				view.canvasGroup = group;
				return view;
			}

			public static InventoryItemView InventoryItemViewPrefab() {
				Image image;
				Text nameText;
				var obj = ItemPrefab( "InventoryItemView", out image, out nameText );
				var view = obj.AddComponent<InventoryItemView>();
				view.image = image;
				view.nameText = nameText;
				return view;
			}

			/// The description shown while the pointer rests on an item; the inventory one tells what it sells for.
			public static T DescriptionPrefab<T>( string name, bool sellFor ) where T : ItemDescriptionView {
				var obj = Build.Prefab( name, true );
				ViewParts.Size( obj, 260f, 140f );
				obj.AddComponent<Image>();
				Build.ShowHideAnimator( obj, 0.25f );
				var layout = obj.AddComponent<VerticalLayoutGroup>();
				layout.childForceExpandHeight = false;
				var description = ViewParts.Label( "DescriptionText", obj, "", 260f, 60f );
				var effect = ViewParts.Label( "EffectText", obj, "", 260f, 30f );
				var sellForText = sellFor ? ViewParts.Label( "SellForText", obj, "Sell for", 260f, 20f ) : null;
				var price = ViewParts.Label( "PriceText", obj, "", 260f, 30f );
				var view = obj.AddComponent<T>();
				view.descriptionText = description;
				view.effectText = effect;
				view.priceText = price;
				if( sellFor ) {
					( (InventoryItemDescriptionView)(ItemDescriptionView)view ).sellForText = sellForText;
				}
				return view;
			}

			/// The offer to buy, sell or drop, shown while an item is carried; it waits in Hidden before it goes,
			/// and its "Slow" exit takes longer.
			public static T SaleLabelPrefab<T>( string name ) where T : ItemSaleLabelView {
				var obj = Build.Prefab( name, true );
				ViewParts.Size( obj, 260f, 40f );
				obj.AddComponent<Image>();
				obj.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
					.AddState( "Hidden" )
					.AddState( "Shown" )
					.AddBool( "Show", false )
					.AddBool( "Slow", false )
					.AddTransition( "Shown", "Hidden", "Slow", true, 1.5f )
					.AddTransition( "Hidden", "Shown", "Show", true, 0.25f )
					.AddTransition( "Shown", "Hidden", "Show", false, 0.25f );
				var saleText = ViewParts.Label( "SaleText", obj, "", 260f, 40f );
				ViewParts.Fill( saleText.gameObject );
				var view = obj.AddComponent<T>();
				view.saleText = saleText;
				return view;
			}

			/// A suitcase: a picture for each of its states, the ghost's price, and the 4 by 2 block area its items sit in.
			public static SuitcaseView SuitcasePrefab() {
				var obj = Build.Prefab( "SuitcaseView", true );
				ViewParts.Size( obj, 520f, 260f );
				var layoutElement = obj.AddComponent<LayoutElement>();
				layoutElement.preferredWidth = 520f;
				layoutElement.preferredHeight = 260f;

				var purchasedIdle = StateView<SuitcaseStateView>( "PurchasedIdle", obj );
				var purchasedHovered = StateView<SuitcaseStateView>( "PurchasedHovered", obj );
				// The empty states are not hidden by the suitcase's Init, so they start switched off.
				var emptyIdle = StateView<SuitcaseStateView>( "EmptyIdle", obj );
				emptyIdle.gameObject.SetActive( false );
				var emptyHovered = StateView<SuitcaseStateView>( "EmptyHovered", obj );
				emptyHovered.gameObject.SetActive( false );
				var ghostIdle = StateView<SuitcaseGhostIdleStateView>( "GhostIdle", obj );
				ghostIdle.priceText = ViewParts.Label( "PriceText", ghostIdle.gameObject, "" );
				var ghostHovered = StateView<SuitcaseStateView>( "GhostHovered", obj );

				var itemArea = Build.Ui( "ItemContainer", obj );
				ViewParts.Size( itemArea, 480f, 200f );
				var itemContainer = itemArea.AddComponent<SuitcaseViewItemContainer>();

				var view = obj.AddComponent<SuitcaseView>();
				view.itemContainer = itemContainer;
				view.purchasedIdleView = purchasedIdle;
				view.purchasedHoveredView = purchasedHovered;
				view.emptyIdleView = emptyIdle;
				view.emptyHoveredView = emptyHovered;
				view.ghostIdleView = ghostIdle;
				view.ghostHoveredView = ghostHovered;
				Build.Trigger( obj, EventTriggerType.PointerClick, view.OnPointerClick );
				return view;
			}

			static T StateView<T>( string name, GameObject suitcase ) where T : SuitcaseStateView {
				var obj = Build.Ui( name, suitcase );
				ViewParts.Fill( obj );
				obj.AddComponent<Image>();
				return obj.AddComponent<T>();
			}

			/// A row of the market grid, five blocks wide.
			public static ItemGridRow RowPrefab() {
				var obj = Build.Prefab( "ItemGridRow", true );
				ViewParts.Size( obj, 800f, 110f );
				var layout = obj.AddComponent<HorizontalLayoutGroup>();
				layout.childForceExpandWidth = false;
				layout.spacing = 10f;
				obj.AddComponent<LayoutElement>().preferredHeight = 110f;
				var row = obj.AddComponent<ItemGridRow>();
				row.columnsSize = 5;
				return row;
			}

			/// A slot sizes itself to its item through its layout element.
			public static ItemSlot SlotPrefab() {
				var obj = Build.Prefab( "ItemSlot", true );
				obj.AddComponent<LayoutElement>();
				return obj.AddComponent<ItemSlot>();
			}
		}
	}
}
