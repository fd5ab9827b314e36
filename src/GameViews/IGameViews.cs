	/*
	 * Gathers the game's views behind one interface: bottom nav, clock, cloud, conversation,
	 * departure, fade-out, full-screen question, globe, info cards, intro, large title, settings,
	 * credits, market and luggage, overview, story, UI background, camera controls, tooltips,
	 * screenshot and the debug view controller. Most are IShowHideView or one of its subtypes, so
	 * callers show and hide them through one contract; the clock and fade-out views are exposed
	 * only as plain IShowHideView. The usings bring in each view namespace, plus a static using of
	 * Utils.Debug.Views.
	 */
	using GameViews.BottomNav;
	using GameViews.CameraControls;
	using GameViews.Cloud;
	using GameViews.Converse;
	using GameViews.Credits;
	using GameViews.Departure;
	using GameViews.FullScreenQuestion;
	using GameViews.Globe;
	using GameViews.InfoCard;
	using GameViews.Intro;
	using GameViews.LargeTitle;
	using GameViews.Market;
	using GameViews.Overview;
	using GameViews.Screenshot;
	using GameViews.Settings;
	using GameViews.Story;
	using GameViews.Tooltip;
	using GameViews.UIBackground;
	using static Utils.Debug.Views;
namespace GameViews
{

	public interface IGameViews {

		IBottomNavView bottomNavView { get; }
        IShowHideView clockView { get; }
        ICloudView cloudView { get; }
        IConversationView converseView { get; }
        IDepartureView departureView { get; }
        IShowHideView fadeOutView { get; }
        IFullScreenQuestionView fullScreenQuestionView { get; }
        IGlobeView globeView { get; }
        IInfoCardsView infoCardView { get; }
        IIntroView introView { get; }
        ILargeTitleView largeTitleView { get; }
        ISettingsView settingsView { get;}
        ICreditsView creditsView { get; }
        IMarketAndLuggageView marketAndLuggageView { get; }
        IOverviewView overviewView { get; }
        IStoryView storyView { get; }
        IUIBackgroundView uiBackgroundView { get; }
        ICameraControlsView cameraControlsView { get; }
		ITooltipManagerView tooltipManagerView { get; }
		IScreenshotView screenshotView { get; }
        IDebugViewController debugViewController { get; }

	}
}
