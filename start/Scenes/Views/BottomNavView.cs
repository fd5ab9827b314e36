// The bottom bar: Fogg's panel with his health, the button that focuses the camera on the player, and the anchor
// where his speech bubbles appear (made from the bubble prefab, with its plain and bribe button prefabs).
// ViewParts, at the end, holds the UI pieces the views of this set share.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GameViews.BottomNav;

namespace Start {
	public static partial class Views {
		public static GameObject BottomNavView( GameObject parent ) {
			var root = Build.Obj( "BottomNavView", parent );
			var canvas = ViewParts.CanvasObj( "BottomNavViewCanvas", root );

			// The animated bar runs along the bottom of the screen.
			var animated = Build.Ui( "BottomNavView", canvas );
			ViewParts.Place( animated, new Vector2( 0f, 0f ), new Vector2( 1f, 0f ), new Vector2( 0.5f, 0f ), new Vector2( 0f, 120f ) );
			Build.ShowHideAnimator( animated );

			var panel = Build.Ui( "FoggPanel", animated );
			ViewParts.Place( panel, Vector2.zero, Vector2.zero, Vector2.zero, new Vector2( 400f, 120f ) );
			panel.AddComponent<CanvasGroup>();

			var foggButton = ViewParts.ButtonObj( "FoggButton", panel, null );
			ViewParts.Size( foggButton.gameObject, 100f, 100f );

			var healthObj = Build.Ui( "Health", panel );
			ViewParts.Size( healthObj, 80f, 40f );
			var healthBackground = healthObj.AddComponent<Image>();
			var healthText = ViewParts.Label( "HealthText", healthObj, "" );
			var health = healthObj.AddComponent<BottomNavViewHealth>();
			health.backgroundImage = healthBackground;
			health.healthText = healthText;

			// Bubbles hang above the panel.
			var bubbleAnchor = Build.Ui( "BubbleAnchor", panel );
			ViewParts.Place( bubbleAnchor, new Vector2( 0.5f, 1f ), new Vector2( 0.5f, 1f ), new Vector2( 0.5f, 0f ), Vector2.zero );

			var foggPanel = panel.AddComponent<FoggPanelView>();
			foggPanel.health = health;
			foggPanel.bubbleAnchor = bubbleAnchor;
			foggPanel.speechBubbleViewPrefab = BottomNavParts.SpeechBubblePrefab();
			foggButton.onClick.AddListener( foggPanel.ClickFogg );

			root.AddComponent<global::GameViews.BottomNav.BottomNavView>();
			return root;
		}

		/// The speech bubble prefab and its button prefabs.
		static class BottomNavParts {
			public static FoggSpeechBubbleView SpeechBubblePrefab() {
				var bubble = Build.Prefab( "FoggSpeechBubble", true );
				ViewParts.Size( bubble, 320f, 140f );
				bubble.AddComponent<Image>();
				var button = bubble.AddComponent<Button>();
				Build.ShowHideAnimator( bubble );

				// The speech text is the bubble's first Text, which the view takes as its speech.
				var speech = ViewParts.Label( "SpeechText", bubble, "" );
				ViewParts.Fill( speech.gameObject );
				var funds = ViewParts.Label( "AdditionalFundsText", bubble, "" );
				funds.gameObject.SetActive( false );
				var extraContents = Build.Ui( "ExtraContents", bubble );
				ViewParts.Place( extraContents, Vector2.zero, new Vector2( 1f, 0f ), new Vector2( 0.5f, 1f ), new Vector2( 0f, 40f ) );
				extraContents.AddComponent<HorizontalLayoutGroup>().spacing = 10f;
				extraContents.SetActive( false );

				var view = bubble.AddComponent<FoggSpeechBubbleView>();
				view.buttonPrefab = ButtonPrefab();
				view.bribeButtonPrefab = BribeButtonPrefab();
				view.extraContents = extraContents.transform;
				view.additionalFundsText = funds;
				var colors = ColorBlock.defaultColorBlock;
				colors.normalColor = new Color( 0.85f, 0.85f, 0.85f, 1f );
				colors.highlightedColor = new Color( 0.95f, 0.95f, 0.95f, 1f );
				view.marketViewOpenColors = colors;
				button.onClick.AddListener( view.OnClick );
				// While the pointer is over the bubble, a press doesn't clear it.
				Build.Trigger( bubble, EventTriggerType.PointerEnter, view.OnEnter );
				Build.Trigger( bubble, EventTriggerType.PointerExit, view.OnExit );
				return view;
			}

			static FoggSpeechBubbleButtonView ButtonPrefab() {
				var obj = Build.Prefab( "FoggSpeechBubbleButton", true );
				ViewParts.Size( obj, 120f, 40f );
				var button = ViewParts.ButtonOn( obj, "" );
				var view = obj.AddComponent<FoggSpeechBubbleButtonView>();
				view.text = obj.FindChildWithName( "Text" ).GetComponent<Text>();
				button.onClick.AddListener( view.OnClickButton );
				return view;
			}

			static FoggSpeechBubbleBribeButtonView BribeButtonPrefab() {
				var obj = Build.Prefab( "FoggSpeechBubbleBribeButton", true );
				ViewParts.Size( obj, 120f, 60f );
				var button = ViewParts.ButtonOn( obj, "" );
				var departure = ViewParts.Label( "DepartureText", obj, "" );
				var view = obj.AddComponent<FoggSpeechBubbleBribeButtonView>();
				view.text = obj.FindChildWithName( "Text" ).GetComponent<Text>();
				view.departureText = departure;
				button.onClick.AddListener( view.OnClickButton );
				return view;
			}
		}

		/// UI pieces shared by the views of this set.
		static class ViewParts {
			/// A UI object holding a canvas (a root canvas, fitted to the screen).
			public static GameObject CanvasObj( string name, GameObject parent ) {
				var obj = Build.Ui( name, parent );
				obj.AddComponent<Canvas>();
				return obj;
			}

			public static RectTransform Place( GameObject obj, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 sizeDelta ) {
				var rect = (RectTransform)obj.transform;
				rect.anchorMin = anchorMin;
				rect.anchorMax = anchorMax;
				rect.pivot = pivot;
				rect.sizeDelta = sizeDelta;
				return rect;
			}

			/// Stretched over its parent.
			public static RectTransform Fill( GameObject obj ) {
				return Place( obj, Vector2.zero, Vector2.one, new Vector2( 0.5f, 0.5f ), Vector2.zero );
			}

			public static RectTransform Size( GameObject obj, float width, float height ) {
				var rect = (RectTransform)obj.transform;
				rect.sizeDelta = new Vector2( width, height );
				return rect;
			}

			public static Text Label( string name, GameObject parent, string text, float width = 200f, float height = 30f ) {
				var label = Build.Ui<Text>( name, parent );
				label.text = text;
				Size( label.gameObject, width, height );
				return label;
			}

			/// An image and a button on obj; with a caption, the button's text is a child "Text".
			public static Button ButtonOn( GameObject obj, string caption ) {
				var image = obj.AddComponent<Image>();
				var button = obj.AddComponent<Button>();
				button.targetGraphic = image;
				if( caption != null ) {
					Fill( Label( "Text", obj, caption ).gameObject );
				}
				return button;
			}

			public static Button ButtonObj( string name, GameObject parent, string caption ) {
				var obj = Build.Ui( name, parent );
				Size( obj, 160f, 40f );
				return ButtonOn( obj, caption );
			}

			/// A silent clip of the given length, standing for the scene's sound asset.
			public static AudioClip Clip( string name, float seconds ) {
				const int frequency = 44100;
				return AudioClip.Create( name, (int)( seconds * frequency ), 1, frequency, false );
			}
		}
	}
}
