// The info card view: a strip of cards (clues, departures, ghosts) that scrolls sideways under a title, with a
// bookend at each end so that either end card can come to the centre, and the prefabs of the four kinds of card.
using UnityEngine;
using UnityEngine.UI;
using GameViews.InfoCard;

namespace Start {
	public static partial class Views {
		public static GameObject InfoCardView( GameObject parent ) {
			var root = Build.Obj( "InfoCardView", parent );
			var canvas = Build.Ui( "InfoCardCanvas", root );
			canvas.AddComponent<Canvas>();

			var animated = Build.Ui( "InfoCardView", canvas );
			InfoCardParts.Fill( animated, Vector2.zero );
			Build.ShowHideAnimator( animated );

			var title = Build.Ui( "TitleText", animated );
			InfoCardParts.Place( title, new Vector2( 0.5f, 1f ), new Vector2( 600f, 40f ) );
			title.AddComponent<Text>().fontSize = 24;

			// The strip along the bottom of the screen; the contents are moved by the scroll rect and by the tween.
			var scrollView = Build.Ui( "ScrollView", animated );
			var scrollRect = (RectTransform)scrollView.transform;
			scrollRect.anchorMin = Vector2.zero;
			scrollRect.anchorMax = new Vector2( 1f, 0f );
			scrollRect.pivot = new Vector2( 0.5f, 0f );
			scrollRect.sizeDelta = new Vector2( 0f, 240f );
			var scroll = scrollView.AddComponent<CustomScrollRect>();
			scroll.vertical = false;

			var contents = Build.Ui( "ScrollContents", scrollView );
			var contentsRect = (RectTransform)contents.transform;
			contentsRect.anchorMin = new Vector2( 0.5f, 0f );
			contentsRect.anchorMax = new Vector2( 0.5f, 1f );
			contentsRect.sizeDelta = Vector2.zero;
			var contentsLayout = contents.AddComponent<HorizontalLayoutGroup>();
			contentsLayout.spacing = 20f;
			contentsLayout.childAlignment = TextAnchor.MiddleCenter;
			contentsLayout.childForceExpandWidth = false;
			contents.AddComponent<PositionTween>().content = contentsRect;
			scroll.content = contentsRect;

			Build.Ui<LayoutElement>( "Left Bookend", contents );
			var cards = Build.Ui<HorizontalLayoutGroup>( "Info Cards", contents );
			cards.spacing = 20f;
			cards.childForceExpandWidth = false;
			Build.Ui<LayoutElement>( "Right Bookend", contents );

			var view = root.AddComponent<InfoCardsView>();
			scroll.onBeginDrag.AddListener( view.Drag );
			scroll.onEndDrag.AddListener( view.EndDrag );
			view.clueCardPrefab = InfoCardParts.ClueCardPrefab();
			view.embarkCardPrefab = InfoCardParts.EmbarkCardPrefab();
			view.departureCardPrefab = InfoCardParts.DepartureCardPrefab();
			view.ghostCardPrefab = InfoCardParts.GhostCardPrefab();
			return root;
		}

		/// The parts of the info card view: the card prefabs, each a clickable card of a fixed width with the texts
		/// and images its script looks up by name.
		static class InfoCardParts {
			public static void Fill( GameObject obj, Vector2 sizeDelta ) {
				var rect = (RectTransform)obj.transform;
				rect.anchorMin = Vector2.zero;
				rect.anchorMax = Vector2.one;
				rect.sizeDelta = sizeDelta;
			}

			/// Anchors a UI object at a point of its parent, with that size.
			public static void Place( GameObject obj, Vector2 anchor, Vector2 size ) {
				var rect = (RectTransform)obj.transform;
				rect.anchorMin = anchor;
				rect.anchorMax = anchor;
				rect.pivot = anchor;
				rect.sizeDelta = size;
			}

			static T Card<T>( string name ) where T : global::GameViews.InfoCard.InfoCardView {
				var card = Build.Prefab( name, true );
				( (RectTransform)card.transform ).sizeDelta = new Vector2( 300f, 200f );
				var layout = card.AddComponent<LayoutElement>();
				layout.minWidth = layout.preferredWidth = 300f;
				layout.minHeight = layout.preferredHeight = 200f;
				card.AddComponent<Image>();
				var view = card.AddComponent<T>();
				card.AddComponent<Button>().onClick.AddListener( view.OnClicked );
				return view;
			}

			static Text Label( string name, GameObject parent ) {
				return Build.Ui<Text>( name, parent );
			}

			public static ClueCardView ClueCardPrefab() {
				var view = Card<ClueCardView>( "ClueCard" );
				Label( "ClueText", view.gameObject );
				return view;
			}

			public static EmbarkCardView EmbarkCardPrefab() {
				var view = Card<EmbarkCardView>( "EmbarkCard" );
				Label( "TransportNameText", view.gameObject );
				var embark = Build.Ui<Image>( "EmbarkButton", view.gameObject ).gameObject;
				embark.AddComponent<Button>().onClick.AddListener( view.OnClickedEmbark );
				Build.Ui<Image>( "TransportImage", embark );
				Label( "LuggageText", embark );
				Label( "HeartText", embark );
				return view;
			}

			public static DepartureCardView DepartureCardPrefab() {
				var view = Card<DepartureCardView>( "DepartureCard" );
				Label( "InfoText", view.gameObject );
				Build.Ui<Image>( "TransportImage", view.gameObject );
				Label( "LuggageText", view.gameObject );
				Label( "HeartText", view.gameObject );
				return view;
			}

			public static GhostCardView GhostCardPrefab() {
				var view = Card<GhostCardView>( "GhostCard" );
				view.selectedColor = new Color( 0.3f, 0.3f, 0.3f, 1f );
				view.defaultColor = new Color( 0.1f, 0.1f, 0.1f, 1f );
				Build.Ui<Image>( "Background", view.gameObject );
				Label( "DayNumbersText", view.gameObject );
				Label( "WhenUpdatedText", view.gameObject );
				Label( "MoneyText", view.gameObject );
				var health = Build.Ui<HorizontalLayoutGroup>( "HealthLayout", view.gameObject ).gameObject;
				Label( "HealthText", health );
				return view;
			}
		}
	}
}
