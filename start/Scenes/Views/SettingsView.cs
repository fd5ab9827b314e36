// The settings. The outer object holds the canvas; the inner one, of the same name, is the view, with the settings
// cog (shown by the game once the trip is under way; it opens the menu) and the animated menu "SettingsMenu": the
// last-saved time, the volume, text speed and scroll sensitivity sliders, the close, credits, reset and quit buttons,
// and the button that opens the graphics panel. The panel (a subview) holds the resolution, full-screen and vsync
// settings, each with its buttons and its value's text, above its Apply button at ScrollContents/Contents/ApplyButton.
using UnityEngine;
using UnityEngine.UI;
using GameViews.Settings;
using GameViews.Settings.Impl;

namespace Start {
	public static partial class Views {
		public static GameObject SettingsView( GameObject parent ) {
			var root = Build.Ui( "SettingsView", parent );
			root.AddComponent<Canvas>();

			var inner = Build.Ui( "SettingsView", root );
			ViewParts.Fill( inner );

			// The cog is off until the game shows it.
			var cog = ViewParts.ButtonObj( "SettingsCog", inner, null );
			ViewParts.Place( cog.gameObject, new Vector2( 0f, 1f ), new Vector2( 0f, 1f ), new Vector2( 0f, 1f ), new Vector2( 60f, 60f ) );
			cog.onClick.AddListener( () => global::Game.Static.gameController.ShowSettingsView() );
			cog.gameObject.SetActive( false );

			var menu = Build.Ui( "SettingsMenu", inner );
			ViewParts.Size( menu, 500f, 600f );
			menu.AddComponent<Image>();
			Build.ShowHideAnimator( menu ).updateMode = AnimatorUpdateMode.UnscaledTime;
			var items = Build.Ui( "Items", menu );
			ViewParts.Fill( items );
			var layout = items.AddComponent<VerticalLayoutGroup>();
			layout.childForceExpandHeight = false;
			layout.spacing = 10f;

			var lastSaved = ViewParts.Label( "LastSavedTimeText", items, "", 460f, 30f ).gameObject.AddComponent<LastSavedTimeText>();

			var volume = SettingsParts.SliderRow<VolumeSlider>( "VolumeSlider", items, "VOLUME", 0f, 1f );
			volume.slider.onValueChanged.AddListener( value => volume.script.OnSliderChanged() );
			var textSpeed = SettingsParts.SliderRow<TextSpeedSlider>( "TextSpeedSlider", items, "TEXT SPEED", 0.5f, 2f );
			textSpeed.slider.onValueChanged.AddListener( value => textSpeed.script.OnSliderChanged() );
			var scroll = SettingsParts.SliderRow<ScrollSensitivitySlider>( "ScrollSensitivitySlider", items, "SCROLL SENSITIVITY", 0.2f, 3f );
			ViewParts.Label( "ValueText", scroll.script.gameObject, "" );
			scroll.slider.onValueChanged.AddListener( value => scroll.script.OnSliderValueChanged() );

			var graphicsButton = ViewParts.ButtonObj( "GraphicsButton", items, "GRAPHICS" );
			var creditsButton = ViewParts.ButtonObj( "CreditsButton", items, "CREDITS" );
			var resetButton = ViewParts.ButtonObj( "ResetButton", items, "RESTART TRIP" );
			var quitButton = ViewParts.ButtonObj( "QuitButton", items, "QUIT" );
			quitButton.onClick.AddListener( () => ( (global::Game.Game)global::Game.Static.game ).Exit() );
			var closeButton = ViewParts.ButtonObj( "CloseButton", items, "CLOSE" );

			var graphics = SettingsParts.GraphicsPanel( menu );
			graphicsButton.onClick.AddListener( graphics.Show );

			var view = inner.AddComponent<global::GameViews.Settings.SettingsView>();
			view.settingsCog = cog.gameObject;
			view.subviews = new[] { graphics };
			view.lastSavedTimeTexts = new[] { lastSaved };
			creditsButton.onClick.AddListener( view.ClickCreditsButton );
			resetButton.onClick.AddListener( view.ClickResetButton );
			closeButton.onClick.AddListener( view.ClickCloseButton );
			return root;
		}

		static class SettingsParts {
			public struct SliderParts<T> {
				public T script;
				public Slider slider;
			}

			/// A caption and a child "Slider", with the script that reads and stores its value on the row.
			public static SliderParts<T> SliderRow<T>( string name, GameObject parent, string caption, float min, float max ) where T : Component {
				var row = Build.Ui( name, parent );
				ViewParts.Size( row, 460f, 50f );
				row.AddComponent<LayoutElement>().preferredHeight = 50f;
				ViewParts.Label( "Caption", row, caption );
				var slider = Build.Ui<Slider>( "Slider", row );
				ViewParts.Size( slider.gameObject, 240f, 20f );
				slider.minValue = min;
				slider.maxValue = max;
				slider.value = 1f;
				return new SliderParts<T> { script = row.AddComponent<T>(), slider = slider };
			}

			/// A caption and a child "ValueText", with the graphics setting's script on the row.
			static T GraphicsRow<T>( string name, GameObject parent, string caption ) where T : Component {
				var row = Build.Ui( name, parent );
				ViewParts.Size( row, 460f, 50f );
				row.AddComponent<LayoutElement>().preferredHeight = 50f;
				ViewParts.Label( "Caption", row, caption );
				ViewParts.Label( "ValueText", row, "" );
				return row.AddComponent<T>();
			}

			/// The graphics panel: hidden (transparent, so it switches itself off as it wakes) until opened.
			public static SettingsSubview GraphicsPanel( GameObject menu ) {
				var panel = Build.Ui( "GraphicsSettings", menu );
				ViewParts.Fill( panel );
				panel.AddComponent<Image>();
				panel.AddComponent<CanvasGroup>().alpha = 0f;
				var scrollContents = Build.Ui( "ScrollContents", panel );
				ViewParts.Fill( scrollContents );
				var contents = Build.Ui( "Contents", scrollContents );
				ViewParts.Fill( contents );
				contents.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
				var resolution = GraphicsRow<ResolutionSetting>( "ResolutionSetting", contents, "RESOLUTION" );
				ViewParts.ButtonObj( "PreviousResolutionButton", resolution.gameObject, "<" ).onClick.AddListener( resolution.OnPreviousClicked );
				ViewParts.ButtonObj( "NextResolutionButton", resolution.gameObject, ">" ).onClick.AddListener( resolution.OnNextClicked );
				var fullScreen = GraphicsRow<FullScreenSetting>( "FullScreenSetting", contents, "FULL SCREEN" );
				ViewParts.ButtonObj( "FullScreenButton", fullScreen.gameObject, "CHANGE" ).onClick.AddListener( fullScreen.OnToggleClicked );
				var vSync = GraphicsRow<VSyncSetting>( "VSyncSetting", contents, "VSYNC" );
				ViewParts.ButtonObj( "VSyncButton", vSync.gameObject, "CHANGE" ).onClick.AddListener( vSync.OnToggleClicked );
				var apply = ViewParts.ButtonObj( "ApplyButton", contents, "APPLY" );
				var applyChanges = apply.gameObject.AddComponent<ApplyGraphicsChanges>();
				applyChanges.graphicsSettings = new[] {
					new IApplyableGraphicsSettingsContainer { Result = resolution },
					new IApplyableGraphicsSettingsContainer { Result = fullScreen },
					new IApplyableGraphicsSettingsContainer { Result = vSync }
				};
				apply.onClick.AddListener( applyChanges.Apply );
				var close = ViewParts.ButtonObj( "CloseButton", panel, "BACK" );
				ViewParts.Place( close.gameObject, Vector2.zero, Vector2.zero, Vector2.zero, new Vector2( 120f, 40f ) );
				var subview = panel.AddComponent<SettingsSubview>();
				close.onClick.AddListener( subview.OnCloseClicked );
				return subview;
			}
		}
	}
}
