// The departure view: the panel shown before leaving on a journey, with the journey's name, destination, time,
// transport and price, a close button, and a list of rows (countdown, warnings, luggage, health, buttons) that the
// view fills from its row prefabs.
using UnityEngine;
using UnityEngine.UI;
using GameViews.Departure.SubViews;

namespace Start {
	public static partial class Views {
		public static GameObject DepartureView( GameObject parent ) {
			var root = Build.Obj( "DepartureView", parent );
			var canvas = Build.Ui( "DepartureViewCanvas", root );
			// The view script goes on root, above this canvas; everything drawn hangs below the
			// canvas.
			canvas.AddComponent<Canvas>();

			var animated = Build.Ui( "DepartureView", canvas );
			var animatedRect = (RectTransform)animated.transform;
			// Anchors at 0 and 1 with a zero sizeDelta stretch this layer to fill the canvas
			// exactly.
			animatedRect.anchorMin = Vector2.zero;
			animatedRect.anchorMax = Vector2.one;
			animatedRect.sizeDelta = Vector2.zero;
			// The show/hide animator sits on the full-size layer that holds the panel, not on the
			// panel itself.
			Build.ShowHideAnimator( animated );

			// The panel grows to the summed height of its rows.
			var panel = Build.Ui( "Panel", animated );
			var panelRect = (RectTransform)panel.transform;
			// With a top-centre pivot, a change of height keeps the panel's top edge in place and
			// grows it downward.
			panelRect.pivot = new Vector2( 0.5f, 1f );
			// The width matches the 400-wide rows below; the 300 height holds only until the panel
			// is resized.
			panelRect.sizeDelta = new Vector2( 400f, 300f );
			panel.AddComponent<Image>();
			var panelLayout = panel.AddComponent<VerticalLayoutGroup>();
			// Children keep their LayoutElement minHeight instead of sharing out spare height, so
			// the fixed rows stay 40, 30, 30, 100, 30 and 40.
			panelLayout.childForceExpandHeight = false;

			var journeyName = DepartureParts.Label( "JourneyNameText", panel, 40f );
			var destinationName = DepartureParts.Label( "DestinationNameText", panel, 30f );
			var departureTime = DepartureParts.Label( "DepartureTimeText", panel, 30f );
			var transportImage = Build.Ui<Image>( "TransportImage", panel );
			transportImage.gameObject.AddComponent<LayoutElement>().minHeight = 100f;
			var cost = DepartureParts.Label( "CostText", panel, 30f );
			var extraContents = Build.Ui<VerticalLayoutGroup>( "ExtraContents", panel );
			// Rows added here at runtime also keep their own heights: 30, 40, 60 or 80.
			extraContents.childForceExpandHeight = false;
			var closeButton = Build.Ui<Image>( "CloseButton", panel ).gameObject;
			closeButton.AddComponent<LayoutElement>().minHeight = 40f;
			var close = closeButton.AddComponent<Button>();
			// The resizer is given extraContents, the part whose rows vary, to size the panel
			// from.
			panel.AddComponent<DepartureViewAutoResizer>().extraContents = extraContents;

			var view = root.AddComponent<global::GameViews.Departure.DepartureView>();
			// The close handler is wired in code here, before the serialized fields are filled.
			close.onClick.AddListener( view.OnCloseButtonClicked );
			// The strings must match the view's serialized field names.
			Build.Serialized( view, "_journeyNameText", journeyName );
			Build.Serialized( view, "_costText", cost );
			Build.Serialized( view, "_transportImage", transportImage );
			Build.Serialized( view, "_destinationNameText", destinationName );
			Build.Serialized( view, "_departureTimeText", departureTime );
			Build.Serialized( view, "_closeButtonObj", closeButton );
			Build.Serialized( view, "_extraContentsObj", extraContents.gameObject );

			// Each prefab is built once here; the view makes its rows from these.
			view.departureCountdownPrefab = DepartureParts.CountdownPrefab();
			view.goButtonPrefab = DepartureParts.GoButtonPrefab();
			view.healthInfoPrefab = DepartureParts.HealthInfoPrefab();
			view.luggageInfoPrefab = DepartureParts.LuggageInfoPrefab();
			view.doubleChevronPrefab = DepartureParts.DoubleChevronPrefab();
			view.textBlockPrefab = DepartureParts.TextBlockPrefab();
			view.extraButtonPrefab = DepartureParts.ExtraButtonPrefab();
			return root;
		}

		/// The parts of the departure view: its row prefabs.
		static class DepartureParts {
			/// A text of a fixed height, for a row of a vertical layout.
			public static Text Label( string name, GameObject parent, float height ) {
				var text = Build.Ui<Text>( name, parent );
				// A minHeight is needed because the layouts here do not force-expand child
				// heights.
				text.gameObject.AddComponent<LayoutElement>().minHeight = height;
				return text;
			}

			static GameObject Row( string name, float height ) {
				var row = Build.Prefab( name, true );
				( (RectTransform)row.transform ).sizeDelta = new Vector2( 400f, height );
				// sizeDelta is the row's own size; minHeight is what the vertical layouts go by.
				row.AddComponent<LayoutElement>().minHeight = height;
				return row;
			}

			public static DepartureCountdown CountdownPrefab() {
				var row = Row( "DepartureCountdown", 30f );
				row.AddComponent<Text>();
				return row.AddComponent<DepartureCountdown>();
			}

			/// A row with a button; with a caption, the button's text is a ButtonText child.
			static Button ButtonRow( string name, string caption ) {
				var row = Row( name, 40f );
				row.AddComponent<Image>();
				// A null caption makes no ButtonText child (the double chevron); ExtraButton's
				// empty caption still makes one.
				if( caption != null ) {
					Build.Ui<Text>( "ButtonText", row ).text = caption;
				}
				return row.AddComponent<Button>();
			}

			public static GoButton GoButtonPrefab() {
				var button = ButtonRow( "GoButton", "GO" );
				var script = button.gameObject.AddComponent<GoButton>();
				// Wired on the prefab itself; the view's rows are instances made from it.
				button.onClick.AddListener( script.OnClicked );
				return script;
			}

			public static DoubleChevron DoubleChevronPrefab() {
				var button = ButtonRow( "DoubleChevron", null );
				var script = button.gameObject.AddComponent<DoubleChevron>();
				button.onClick.AddListener( script.OnClicked );
				return script;
			}

			public static ExtraButton ExtraButtonPrefab() {
				var button = ButtonRow( "ExtraButton", "" );
				var script = button.gameObject.AddComponent<ExtraButton>();
				button.onClick.AddListener( script.OnClicked );
				return script;
			}

			public static HealthInfo HealthInfoPrefab() {
				var row = Row( "HealthInfo", 80f );
				var body = Build.Ui<Text>( "BodyText", row );
				var healthInfo = Build.Ui<Text>( "HealthInfoText", row );
				var script = row.AddComponent<HealthInfo>();
				// These point at the row's own children, so each instance refers to its own texts.
				script.bodyTextUI = body;
				script.healthInfoTextUI = healthInfo;
				return script;
			}

			public static LuggageInfo LuggageInfoPrefab() {
				var row = Row( "LuggageInfo", 80f );
				var counter = Build.Ui<Text>( "CounterText", row );
				var body = Build.Ui<Text>( "BodyText", row );
				var script = row.AddComponent<LuggageInfo>();
				script.counterTextUI = counter;
				script.bodyTextUI = body;
				return script;
			}

			public static TextBlock TextBlockPrefab() {
				var row = Row( "TextBlock", 60f );
				Build.Ui<Text>( "Text", row );
				return row.AddComponent<TextBlock>();
			}
		}
	}
}
