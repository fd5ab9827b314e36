/*
 * A continue prompt that advances the story when it is clicked or when Space, Enter or a number
 * key is pressed, playing a click sound if game audio exists. Its image color is driven by a
 * ColorTween, which the pointer enter, exit, down and up handlers retarget over 0.1 s toward the
 * matching color of the light or dark color block. The base class's timed fade still runs after
 * this.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace GameViews.Story {
	public class StoryContinueElement: StoryViewElement {
		[HideInInspector]
		public StoryViewContents storyViewContents;

		public float additionalDelay = 0;

		public bool useDarkSkin {
			get {
				return _useDarkSkin;
			}
			// This needs Awake to have run, because _button is only assigned there.
			set {
				_useDarkSkin = value;
				if (useDarkSkin) {
					_button.colors = darkColors;
				} else {
					_button.colors = lightColors;
				}

				colorTween.currentValue = colors.normalColor;
			}
		}
		private ColorBlock colors {
			get {
				return (useDarkSkin ? darkColors : lightColors);
			}
		}
		private bool _useDarkSkin = false;

		[Header("Light Colors")]
		public ColorBlock lightColors;

		[Header("Dark Colors")]
		public ColorBlock darkColors;

		public ColorTween colorTween;

		public void OnClicked () {
			storyViewContents.OnContinueSelected();
			if (Game.Static.gameAudio != null) {
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
		}

		protected override void Awake ()
		{
			base.Awake();
			image = base.GetComponentInChildren<Image>();
			_button = base.GetComponent<Button>();
			// Replaces any tween assigned in the inspector with a fresh one.
			colorTween = new ColorTween();
		}

		protected override void Update ()
		{
			colorTween.Loop();
			image.color = colorTween.currentValue;

			if (
				Input.GetKeyDown(KeyCode.Space) ||
				Input.GetKeyDown(KeyCode.KeypadEnter) ||
				Input.GetKeyDown(KeyCode.Return) ||
				Input.GetKeyDown(KeyCode.Return) ||
				InputX.GetNumberKey() != -1
			) {
				OnClicked();
			}

			base.Update();
		}

		public void OnEnter () {
			colorTween.Tween(colors.highlightedColor, 0.1f);
		}

		public void OnExit () {
			colorTween.Tween(colors.normalColor, 0.1f);
		}

		public void OnDown () {
			colorTween.Tween(colors.pressedColor, 0.1f);
		}

		public void OnUp () {
			colorTween.Tween(colors.highlightedColor, 0.1f);
		}

		private Image image;
		private Button _button;
	}
}
