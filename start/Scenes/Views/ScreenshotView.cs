// The screenshot. The outer object holds the canvas; the inner one, of the same name, is the view: the picture
// taken (its animator shows and hides the view), the white flash over the screen with its curve and sound, and the
// screenshot button (shown by the game once the trip is under way), which fades in and out with its own animator.
using UnityEngine;
using UnityEngine.UI;
using GameViews.Screenshot;

namespace Start {
	public static partial class Views {
		public static GameObject ScreenshotView( GameObject parent ) {
			var root = Build.Ui( "ScreenshotView", parent );
			root.AddComponent<Canvas>();

			var inner = Build.Ui( "ScreenshotView", root );
			ViewParts.Fill( inner );

			var picture = Build.Ui( "ScreenshotImage", inner );
			ViewParts.Size( picture, 480f, 270f );
			var screenshotImage = picture.AddComponent<Image>();
			Build.ShowHideAnimator( picture ).updateMode = AnimatorUpdateMode.UnscaledTime;

			var flashObj = Build.Ui( "CameraFlash", inner );
			ViewParts.Fill( flashObj );
			var flashImage = flashObj.AddComponent<Image>();
			flashImage.color = new Color( 1f, 1f, 1f, 0f );
			var flash = flashObj.AddComponent<ScreenshotCameraFlash>();
			flash.image = flashImage;
			// Up to full white at once, then fading out over half a second.
			flash.flashCurve = new AnimationCurve( new Keyframe( 0f, 0f ), new Keyframe( 0.05f, 1f ), new Keyframe( 0.5f, 0f ) );
			flash.cameraCaptureSFX = ViewParts.Clip( "CameraCapture", 0.5f );

			var buttonObj = Build.Ui( "ScreenshotButton", inner );
			ViewParts.Place( buttonObj, new Vector2( 0f, 1f ), new Vector2( 0f, 1f ), new Vector2( 0f, 1f ), new Vector2( 60f, 60f ) );
			( (RectTransform)buttonObj.transform ).anchoredPosition = new Vector2( 70f, 0f );
			var button = ViewParts.ButtonOn( buttonObj, null );
			Build.ShowHideAnimator( buttonObj );
			var screenshotButton = buttonObj.AddComponent<ScreenshotButton>();
			button.onClick.AddListener( screenshotButton.OnClicked );

			var view = inner.AddComponent<global::GameViews.Screenshot.ScreenshotView>();
			view.screenshotButton = screenshotButton;
			view.cameraFlash = flash;
			view.screenshotImage = screenshotImage;
			return root;
		}
	}
}
