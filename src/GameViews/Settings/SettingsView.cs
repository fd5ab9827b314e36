using UnityEngine;
using GameViews.Settings.Impl;

namespace GameViews.Settings
{
	/// <summary>
	/// The game menu, opened from the settings cog. Its panels open from the menu and all close
	/// with it. The animated menu is the child "SettingsMenu".
	/// </summary>
	public class SettingsView : ShowHideViewUsingAnimatorBase, ISettingsView
	{
		public GameObject settingsCog;
		public SettingsSubview[] subviews = new SettingsSubview[0];
		public LastSavedTimeText[] lastSavedTimeTexts = new LastSavedTimeText[0];

		public bool showSettingsCog {
			get { return settingsCog.activeSelf; }
			set { settingsCog.SetActive(value); }
		}

		/// <summary>
		/// Enter leaves the menu, as its close button does.
		/// </summary>
		public void PressEnterKey()
		{
			ClickCloseButton();
		}

		/// <summary>
		/// Back closes the open panel, or the menu when no panel is open.
		/// </summary>
		public void PressBackKey()
		{
			foreach (var subview in subviews) {
				if (subview.isShown) {
					subview.OnCloseClicked();
					return;
				}
			}
			ClickCloseButton();
		}

		public void ClickCloseButton()
		{
			PlayClickSound();
			isShown = false;
			DynamicEvent.Raise(GameMenu.Constants.kEvent_GameMenuRequestedClose);
		}

		public void ClickCreditsButton()
		{
			PlayClickSound();
			DynamicEvent.Raise(GameMenu.Constants.kEvent_GameMenuRequestedCredits);
		}

		public void ClickResetButton()
		{
			PlayClickSound();
			DynamicEvent.Raise(GameMenu.Constants.kEvent_GameMenuRequestedGameReset);
		}

		void Awake()
		{
			showHideAnimator = gameObject.FindChildWithName("SettingsMenu").GetComponent<Animator>();
		}

		/// <summary>
		/// Opening refreshes the last-saved texts; closing closes every panel too.
		/// </summary>
		protected override void OnShownValueChanged()
		{
			base.OnShownValueChanged();

			if (isShown) {
				foreach (var lastSavedTimeText in lastSavedTimeTexts) {
					lastSavedTimeText.Refresh();
				}
			} else {
				foreach (var subview in subviews) {
					subview.Hide();
				}
			}
		}

		static void PlayClickSound()
		{
			if (Game.Static.gameAudio != null) Game.Static.gameAudio.sfxController.PlayUIClickSFX();
		}
	}
}
