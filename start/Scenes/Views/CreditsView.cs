// The credits: a scroll view whose contents scroll up by themselves after a moment, and a close button that fades
// in once the credits are fully shown. The game's time may be paused behind it, so its animator runs on unscaled time.
using UnityEngine;
using UnityEngine.UI;

namespace Start {
	public static partial class Views {
		public static GameObject CreditsView( GameObject parent ) {
			var root = Build.Obj( "CreditsView", parent );
			var canvas = ViewParts.CanvasObj( "Canvas", root );

			var animated = Build.Ui( "CreditsView", canvas );
			ViewParts.Fill( animated );
			animated.AddComponent<Image>();
			Build.ShowHideAnimator( animated ).updateMode = AnimatorUpdateMode.UnscaledTime;

			var scrollView = Build.Ui( "ScrollView", animated );
			ViewParts.Size( scrollView, 700f, 600f );
			var scrollRect = scrollView.AddComponent<ScrollRect>();
			scrollRect.horizontal = false;
			var viewport = Build.Ui( "Viewport", scrollView );
			var viewportRect = ViewParts.Fill( viewport );
			viewport.AddComponent<Image>();
			viewport.AddComponent<Mask>();

			// The contents hang from the top of the viewport, taller than it, so there is something to scroll.
			var content = Build.Ui( "Content", viewport );
			var contentRect = ViewParts.Place( content, new Vector2( 0f, 1f ), Vector2.one, new Vector2( 0.5f, 1f ), new Vector2( 0f, 1500f ) );
			var layout = content.AddComponent<VerticalLayoutGroup>();
			layout.childForceExpandHeight = false;
			var heading = ViewParts.Label( "Heading", content, "CREDITS", 700f, 60f );
			heading.alignment = TextAnchor.MiddleCenter;
			ViewParts.Label( "CreditsText", content, "", 700f, 1400f );
			var autoScroll = content.AddComponent<LayoutAutoScroll>();
			scrollRect.content = contentRect;
			scrollRect.viewport = viewportRect;

			var close = ViewParts.ButtonObj( "CloseButton", animated, "CLOSE" );
			ViewParts.Place( close.gameObject, Vector2.one, Vector2.one, Vector2.one, new Vector2( 120f, 50f ) );
			var closeGroup = close.gameObject.AddComponent<CanvasGroup>();
			closeGroup.alpha = 0f;

			var view = root.AddComponent<global::GameViews.Credits.CreditsView>();
			view.autoScroll = autoScroll;
			view.scrollRect = scrollRect;
			view.closeButtonCanvasGroup = closeGroup;
			close.onClick.AddListener( view.ClickCloseButton );
			return root;
		}
	}
}
