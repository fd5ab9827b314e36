using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Screenshot
{
	/// <summary>
	/// Takes a picture of the screen, shows it with a camera flash, and puts it away after
	/// displayDuration real seconds. The view also holds the screenshot button.
	/// </summary>
	public class ScreenshotView : ShowHideViewUsingAnimatorBase, IScreenshotView
	{
		public ScreenshotButton screenshotButton;
		public ScreenshotCameraFlash cameraFlash;
		/// <summary>
		/// Shows the picture; its animator plays the view's show and hide.
		/// </summary>
		public Image screenshotImage;
		public float displayDuration = 3f;

		Texture2D _screenshotTexture;
		float _hideAtRealtime;

		public bool showScreenshotButton {
			get { return screenshotButton.isShown; }
			set { screenshotButton.isShown = value; }
		}

		/// <summary>
		/// A new picture replaces one still on show, and its display time starts again.
		/// </summary>
		public void TakeScreenshotAndDisplay()
		{
			StartCoroutine(TakeScreenshotAndDisplayCoroutine());
		}

		void Awake()
		{
			showHideAnimator = screenshotImage.GetComponent<Animator>();
		}

		/// <summary>
		/// The screen is read once the frame has been drawn.
		/// </summary>
		IEnumerator TakeScreenshotAndDisplayCoroutine()
		{
			yield return new WaitForEndOfFrame();

			// The previous picture is let go, as it is not shown any more.
			if (_screenshotTexture != null) {
				Destroy(screenshotImage.sprite);
				Destroy(_screenshotTexture);
			}
			var width = Screen.width;
			var height = Screen.height;
			_screenshotTexture = new Texture2D(width, height);
			_screenshotTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
			_screenshotTexture.Apply();
			screenshotImage.sprite = Sprite.Create(_screenshotTexture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));

			cameraFlash.Flash();
			isShown = true;
			_hideAtRealtime = Time.realtimeSinceStartup + displayDuration;
		}

		protected override void OnViewUpdate()
		{
			if (isShown && Time.realtimeSinceStartup >= _hideAtRealtime) {
				isShown = false;
			}
		}
	}
}
