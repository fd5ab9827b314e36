/*
 * Finds each UI view under one scene object and exposes them all through a single registry. When
 * enabled, the component records itself as the current instance. It then walks its child hierarchy
 * by name and keeps the component on each found object that implements the requested type. When
 * disabled, it drops the instance and the cached views. Static reads the current instance on every
 * access and returns null for a view when no instance is set, so its callers need not check the
 * registry first.
 */
using System;
using UnityEngine;

namespace GameViews {
	public class GameViews : MonoBehaviour, IGameViews {
		/// <summary>
		/// Reads the static holder on every access. It is null before any OnEnable and after the
		/// current instance is disabled.
		/// </summary>
		public static IGameViews instance { get { return _instance.Target; } }
		public BottomNav.IBottomNavView bottomNavView { get { return _bottomNavView; } }
		public IShowHideView clockView { get { return _clockView; } }
		public Cloud.ICloudView cloudView { get { return _cloudView; } }
		public Converse.IConversationView converseView { get { return _conversationView; } }
		public Departure.IDepartureView departureView { get { return _departureView; } }
		public IShowHideView fadeOutView { get { return _fadeOutView; } }
		public FullScreenQuestion.IFullScreenQuestionView fullScreenQuestionView { get { return _fullScreenQuestionView; } }
		public Globe.IGlobeView globeView { get { return _globeView; } }
		public InfoCard.IInfoCardsView infoCardView { get { return _infoCardView; } }
		public Intro.IIntroView introView { get { return _introView; } }
		public LargeTitle.ILargeTitleView largeTitleView { get { return _largeTitleView; } }
		public Settings.ISettingsView settingsView { get { return _settingsView; } }
		public Credits.ICreditsView creditsView { get { return _creditsView; } }
		public Market.IMarketAndLuggageView marketAndLuggageView { get { return _marketAndLuggageView; } }
		public Overview.IOverviewView overviewView { get { return _overviewView; } }
		public Story.IStoryView storyView { get { return _storyView; } }
		public UIBackground.IUIBackgroundView uiBackgroundView { get { return _uiBackgroundView; } }
		public CameraControls.ICameraControlsView cameraControlsView { get { return _cameraControlsView; } }
		public Tooltip.ITooltipManagerView tooltipManagerView { get { return _tooltipManagerView; } }
		public Screenshot.IScreenshotView screenshotView { get { return _screenshotView; } }
		public Utils.Debug.Views.IDebugViewController debugViewController { get { return _debugViewController; } }

		/// <summary>
		/// Shared by every GameViews in the scene, so the last one enabled wins. OnDisable only
		/// clears it when it still points at the object being disabled.
		/// </summary>
		static WeakReference<GameViews> _instance = new WeakReference<GameViews>();
		BottomNav.IBottomNavView _bottomNavView;
		/// <summary>
		/// Held as the concrete ClockView, so its lookup matches that class only. It is exposed
		/// through clockView as IShowHideView.
		/// </summary>
		ClockView _clockView;
		Cloud.ICloudView _cloudView;
		Converse.IConversationView _conversationView;
		Departure.IDepartureView _departureView;
		IShowHideView _fadeOutView;
		FullScreenQuestion.IFullScreenQuestionView _fullScreenQuestionView;
		Globe.GlobeView _globeView;
		InfoCard.InfoCardsView _infoCardView;
		Intro.IntroView _introView;
		LargeTitle.ILargeTitleView _largeTitleView;
		Market.IMarketAndLuggageView _marketAndLuggageView;
		Overview.IOverviewView _overviewView;
		Settings.ISettingsView _settingsView;
		Credits.ICreditsView _creditsView;
		Story.IStoryView _storyView;
		UIBackground.IUIBackgroundView _uiBackgroundView;
		CameraControls.ICameraControlsView _cameraControlsView;
		Tooltip.ITooltipManagerView _tooltipManagerView;
		Screenshot.IScreenshotView _screenshotView;
		Utils.Debug.Views.IDebugViewController _debugViewController;

		void OnEnable() {
			_instance.Target = this;

			// A name that finds no object leaves its field null, so a view missing from the scene
			// appears as a null property rather than stopping the other lookups.
			_bottomNavView = FindView<BottomNav.IBottomNavView>("BottomNavView");
			_clockView = FindView<ClockView>("ClockView");
			_cloudView = FindView<Cloud.ICloudView>("CloudView");
			_conversationView = FindView<Converse.IConversationView>("ConversationView");
			_departureView = FindView<Departure.IDepartureView>("DepartureView");
			_fadeOutView = FindView<IShowHideView>("FadeOutView");
			_fullScreenQuestionView = FindView<FullScreenQuestion.IFullScreenQuestionView>("FullScreenQuestionView");
			_globeView = FindView<Globe.GlobeView>("GlobeView");
			_infoCardView = FindView<InfoCard.InfoCardsView>("InfoCardView");
			_introView = FindView<Intro.IntroView>("IntroView");
			_largeTitleView = FindView<LargeTitle.ILargeTitleView>("LargeTitleView");
			// A two-element path finds a child named MarketAndLuggageView and then, under that
			// child, another object with the same name. The view used is the inner of the two.
			_marketAndLuggageView = FindView<Market.IMarketAndLuggageView>(new string[] { "MarketAndLuggageView", "MarketAndLuggageView" });
			_overviewView = FindView<Overview.IOverviewView>(new string[] { "OverviewView", "OverviewView" });
			_settingsView = FindView<Settings.ISettingsView>(new string[] { "SettingsView", "SettingsView" });
			_creditsView = FindView<Credits.ICreditsView>("CreditsView");
			_storyView = FindView<Story.IStoryView>("StoryView");
			_uiBackgroundView = FindView<UIBackground.IUIBackgroundView>("UIBackgroundView");
			_cameraControlsView = FindView<CameraControls.ICameraControlsView>("CameraControlsView");
			_tooltipManagerView = FindView<Tooltip.ITooltipManagerView>("TooltipManagerView");
			_screenshotView = FindView<Screenshot.IScreenshotView>(new string[] { "ScreenshotView", "ScreenshotView" });

			// In non-debug builds the debug controller is never looked up and keeps its default of
			// null.
			if (Debug.isDebugBuild) {
				_debugViewController = FindView<Utils.Debug.Views.IDebugViewController>("DebugViews");
			}
		}

		/// <summary>
		/// Runs when this object is disabled or destroyed. If this was the current instance, the
		/// Static accessors return null until some GameViews is enabled again and repeats the
		/// lookups.
		/// </summary>
		void OnDisable() {
			// Set this to none if it's actually us.
			if (_instance.Target == this) {
				_instance.Target = null;
			}

			// Set it all back to null.
			_bottomNavView = null;
			_clockView = null;
			_cloudView = null;
			_conversationView = null;
			_departureView = null;
			_fadeOutView = null;
			_fullScreenQuestionView = null;
			_globeView = null;
			_infoCardView = null;
			_introView = null;
			_largeTitleView = null;
			_marketAndLuggageView = null;
			_overviewView = null;
			_settingsView = null;
			_creditsView = null;
			_storyView = null;
			_uiBackgroundView = null;
			_cameraControlsView = null;
			_tooltipManagerView = null;
			_screenshotView = null;
		}

		/// <summary>
		/// The single-name form wraps the name in a one-element path.
		/// </summary>
		ViewType FindView<ViewType>(string viewName) where ViewType : class {
			return FindView<ViewType>(new string[] { viewName });
		}

		/// <summary>
		/// Starts at this component's own object and replaces obj with the found child at each
		/// step, so each name is searched under the object matched by the previous name, not under
		/// the root. For example, {"A","B"} finds A under this object, then B under A.
		/// </summary>
		ViewType FindView<ViewType>(string[] viewPath) where ViewType : class {
			var obj = gameObject;
			foreach (var viewName in viewPath) {
				// Once a step finds nothing, the loop stops and ignores the remaining names, and
				// the null falls through to the return below.
				if (obj != null) {
					obj = obj.FindChildWithName(viewName);
				} else {
					break;
				}
			}
			if (obj != null) {
				// The component is searched for only on the object at the end of the path, not on
				// the objects matched along the way.
				var view = obj.GetComponentWhichImplements<ViewType>();
				return view;
			} else {
				return null;
			}
		}

	}

	/// <summary>
	/// These are global shortcuts. Each getter fetches GameViews.instance again, so the result
	/// follows whichever instance is current at call time and should not be kept across enables.
	/// </summary>
	public static class Static {
		public static IGameViews gameViews { get { return GameViews.instance; } }
		public static BottomNav.IBottomNavView bottomNavView { get { return gameViews == null ? null : gameViews.bottomNavView; } }
		public static IShowHideView clockView { get { return gameViews == null ? null : gameViews.clockView; } }
		public static Cloud.ICloudView cloudView { get { return gameViews == null ? null : gameViews.cloudView; } }
		public static Converse.IConversationView converseView { get { return gameViews == null ? null : gameViews.converseView; } }
		public static Departure.IDepartureView departureView { get { return gameViews == null ? null : gameViews.departureView; } }
		public static IShowHideView fadeOutView { get { return gameViews == null ? null : gameViews.fadeOutView; } }
		public static FullScreenQuestion.IFullScreenQuestionView fullScreenQuestionView { get { return gameViews == null ? null : gameViews.fullScreenQuestionView; } }
		public static Globe.IGlobeView globeView { get { return gameViews == null ? null : gameViews.globeView; } }
		public static InfoCard.IInfoCardsView infoCardView { get { return gameViews == null ? null : gameViews.infoCardView; } }
		public static Intro.IIntroView introView { get { return gameViews == null ? null : gameViews.introView; } }
		public static LargeTitle.ILargeTitleView largeTitleView { get { return gameViews == null ? null : gameViews.largeTitleView; } }
		public static Settings.ISettingsView settingsView { get { return gameViews == null ? null : gameViews.settingsView; } }
		public static Credits.ICreditsView creditsView { get { return gameViews == null ? null : gameViews.creditsView; } }
		public static Market.IMarketAndLuggageView marketAndLuggageView { get { return gameViews == null ? null : gameViews.marketAndLuggageView; } }
		public static Overview.IOverviewView overviewView { get { return gameViews == null ? null : gameViews.overviewView; } }
		public static Story.IStoryView storyView { get { return gameViews == null ? null : gameViews.storyView; } }
		public static UIBackground.IUIBackgroundView uiBackgroundView { get { return gameViews == null ? null : gameViews.uiBackgroundView; } }
		public static CameraControls.ICameraControlsView cameraControlsView { get { return gameViews == null ? null : gameViews.cameraControlsView; } }
		public static Tooltip.ITooltipManagerView tooltipManagerView { get { return gameViews == null ? null : gameViews.tooltipManagerView; } }
		public static Screenshot.IScreenshotView screenshotView { get { return gameViews == null ? null : gameViews.screenshotView; } }
		public static Utils.Debug.Views.IDebugViewController debugViewController { get { return gameViews == null ? null : gameViews.debugViewController; } }
	}
}
