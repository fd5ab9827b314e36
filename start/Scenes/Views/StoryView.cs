// The story view: the panel that shows the story text, its choices and the continue button, with the prefabs of
// those elements. The view and its contents script sit on the top object; the panel is found by name below it.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameViews.Story;

namespace Start {
	public static partial class Views {
		/// The object holding the Story that the story view reads; set it before calling StoryView.
		public static GameObject storyOwner;

		public static GameObject StoryView( GameObject parent ) {
			var root = Build.Obj( "StoryView", parent );
			var canvas = Build.Ui( "StoryViewCanvas", root );
			canvas.AddComponent<Canvas>();

			// The animated object fills the canvas; its controller adds the prologue's fade states to Hidden and Shown.
			var animated = Build.Ui( "StoryView", canvas );
			StoryViewParts.Fill( animated, Vector2.zero );
			animated.AddComponent<Animator>().runtimeAnimatorController = StoryViewParts.StoryViewController();

			var panel = Build.Ui( "StoryViewPanel", animated );
			( (RectTransform)panel.transform ).sizeDelta = new Vector2( 600f, 250f );
			panel.AddComponent<Image>();
			panel.AddComponent<Mask>();
			panel.AddComponent<AnimatableRect>();
			panel.AddComponent<StoryViewPanelLayoutSelfController>();

			// The scroll view fills the panel within a margin; the contents hang from its top edge at its full width.
			var scrollView = Build.Ui( "ScrollView", panel );
			StoryViewParts.Fill( scrollView, new Vector2( -40f, -40f ) );
			var scrollRect = scrollView.AddComponent<ScrollRect>();
			scrollRect.horizontal = false;
			var contents = Build.Ui( "ScrollContents", scrollView );
			var contentsRect = (RectTransform)contents.transform;
			contentsRect.anchorMin = new Vector2( 0f, 1f );
			contentsRect.anchorMax = new Vector2( 1f, 1f );
			contentsRect.pivot = new Vector2( 0.5f, 1f );
			contentsRect.sizeDelta = Vector2.zero;
			contents.AddComponent<AnimatableRect>();
			contents.AddComponent<StoryTextLayoutController>();
			scrollRect.content = contentsRect;

			var view = root.AddComponent<global::GameViews.Story.StoryView>();
			view.storyOwner = storyOwner;
			var viewContents = root.AddComponent<StoryViewContents>();

			// The scroll hint along the panel's bottom edge; clicking it scrolls to the end.
			var indicator = Build.Ui( "ScrollIndicator", panel );
			var indicatorRect = (RectTransform)indicator.transform;
			indicatorRect.anchorMin = Vector2.zero;
			indicatorRect.anchorMax = new Vector2( 1f, 0f );
			indicatorRect.pivot = new Vector2( 0.5f, 0f );
			indicatorRect.sizeDelta = new Vector2( 0f, 30f );
			indicator.AddComponent<CanvasGroup>();
			indicator.AddComponent<Image>();
			indicator.AddComponent<Button>().onClick.AddListener( viewContents.OnScrollIndicatorClicked );
			indicator.AddComponent<ScrollIndicator>().scrollRect = scrollRect;

			viewContents.storySentenceElementPrefab = StoryViewParts.SentencePrefab( "StorySentenceElement" ).GetComponent<StorySentenceElement>();
			viewContents.storyChoiceElementPrefab = StoryViewParts.ChoicePrefab();
			viewContents.storyChoiceDividerElementPrefab = StoryViewParts.DividerPrefab();
			viewContents.storyContinueElementPrefab = StoryViewParts.ContinuePrefab();
			viewContents.headingElementPrefab = StoryViewParts.HeadingPrefab( "StoryHeadingElement", 24, 40f );
			viewContents.newspaperTitlePrefab = StoryViewParts.HeadingPrefab( "NewspaperTitle", 40, 60f );
			viewContents.newspaperHeadlinePrefab = StoryViewParts.HeadingPrefab( "NewspaperHeadline", 28, 44f );
			return root;
		}

		/// The parts of the story view: its animator controller and the prefabs of the story elements.
		static class StoryViewParts {
			/// Hidden and Shown as Show changes, or, while FadeMode is set (the prologue), Show_AsFadeIn and
			/// Hide_AsFadeOut. A transition takes one condition, so showing passes through ShowChosen, which picks the
			/// way in by FadeMode.
			public static RuntimeAnimatorController StoryViewController() {
				const float duration = 0.5f;
				return new RuntimeAnimatorController()
					.AddState( "Hidden" )
					.AddState( "ShowChosen" )
					.AddState( "Shown" )
					.AddState( "Show_AsFadeIn" )
					.AddState( "Hide_AsFadeOut" )
					.AddBool( "Show", false )
					.AddBool( "FadeMode", false )
					.AddTransition( "Hidden", "ShowChosen", "Show", true, 0f )
					.AddTransition( "Hide_AsFadeOut", "ShowChosen", "Show", true, 0f )
					.AddTransition( "ShowChosen", "Hidden", "Show", false, 0f )
					.AddTransition( "ShowChosen", "Show_AsFadeIn", "FadeMode", true, duration )
					.AddTransition( "ShowChosen", "Shown", "FadeMode", false, duration )
					.AddTransition( "Shown", "Hidden", "Show", false, duration )
					.AddTransition( "Show_AsFadeIn", "Hide_AsFadeOut", "Show", false, duration );
			}

			/// Stretches a UI object over its parent, grown by sizeDelta.
			public static void Fill( GameObject obj, Vector2 sizeDelta ) {
				var rect = (RectTransform)obj.transform;
				rect.anchorMin = Vector2.zero;
				rect.anchorMax = Vector2.one;
				rect.sizeDelta = sizeDelta;
			}

			/// A sentence: one word object per word, laid out left to right and wrapped by its SentenceLayoutController.
			public static GameObject SentencePrefab( string name ) {
				var sentence = Build.Prefab( name, true );
				sentence.AddComponent<AnimatableRect>();
				sentence.AddComponent<SentenceLayoutController>();
				var element = sentence.AddComponent<StorySentenceElement>();
				element.simpleFadeDuration = 1f;

				var word = Build.Prefab( "StoryWord", true );
				var wordRect = (RectTransform)word.transform;
				wordRect.anchorMin = new Vector2( 0f, 1f );
				wordRect.anchorMax = new Vector2( 0f, 1f );
				wordRect.pivot = new Vector2( 0f, 1f );
				word.AddComponent<Text>();
				word.AddComponent<CanvasGroup>();
				word.AddComponent<AnimatableRect>();
				element.wordPrefab = word;
				return sentence;
			}

			/// A choice is a sentence that can be clicked; its animator pulses it while Pulsing is set.
			public static StoryChoiceElement ChoicePrefab() {
				var choice = SentencePrefab( "StoryChoiceElement" );
				choice.AddComponent<Image>();
				var choiceElement = choice.AddComponent<StoryChoiceElement>();
				choiceElement.colorAfterChoosing = new Color( 0.6f, 0.6f, 0.6f, 1f );
				choice.AddComponent<Button>().onClick.AddListener( choiceElement.OnClicked );
				choice.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
					.AddState( "Still" )
					.AddState( "Pulsing" )
					.AddBool( "Pulsing", false )
					.AddTransition( "Still", "Pulsing", "Pulsing", true, 0.25f )
					.AddTransition( "Pulsing", "Still", "Pulsing", false, 0.25f );
				return choiceElement;
			}

			public static GameObject DividerPrefab() {
				var divider = Build.Prefab( "StoryChoiceDividerElement", true );
				( (RectTransform)divider.transform ).sizeDelta = new Vector2( 100f, 10f );
				divider.AddComponent<CanvasGroup>();
				divider.AddComponent<Image>();
				divider.AddComponent<StoryViewElement>().simpleFadeDuration = 0.5f;
				return divider;
			}

			public static StoryContinueElement ContinuePrefab() {
				var button = Build.Prefab( "StoryContinueElement", true );
				( (RectTransform)button.transform ).sizeDelta = new Vector2( 100f, 50f );
				button.AddComponent<CanvasGroup>();
				button.AddComponent<Image>();
				var element = button.AddComponent<StoryContinueElement>();
				element.simpleFadeDuration = 0.5f;
				element.additionalDelay = 0.5f;
				element.lightColors = ColorBlock.defaultColorBlock;
				var dark = ColorBlock.defaultColorBlock;
				dark.normalColor = new Color( 0.1f, 0.1f, 0.1f, 1f );
				dark.highlightedColor = new Color( 0.2f, 0.2f, 0.2f, 1f );
				dark.pressedColor = new Color( 0.3f, 0.3f, 0.3f, 1f );
				element.darkColors = dark;
				button.AddComponent<Button>().onClick.AddListener( element.OnClicked );
				Build.Trigger( button, EventTriggerType.PointerEnter, element.OnEnter );
				Build.Trigger( button, EventTriggerType.PointerExit, element.OnExit );
				Build.Trigger( button, EventTriggerType.PointerDown, element.OnDown );
				Build.Trigger( button, EventTriggerType.PointerUp, element.OnUp );
				return element;
			}

			public static StoryHeadingElement HeadingPrefab( string name, int fontSize, float height ) {
				var heading = Build.Prefab( name, true );
				( (RectTransform)heading.transform ).sizeDelta = new Vector2( 100f, height );
				heading.AddComponent<Text>().fontSize = fontSize;
				var element = heading.AddComponent<StoryHeadingElement>();
				element.simpleFadeDuration = 1f;
				return element;
			}
		}
	}
}
