/*
 * Coordinates the clouds, the transport image and an icon menu drawn over the globe. Setting
 * isShown passes the same flag to all three parts. While shown, each view update picks a menu
 * mode, Hidden, City or Travel, from the player state and the globe camera target. The icons are
 * rebuilt when the mode changes, or, without a fade, after any listed event has marked the menu
 * dirty. The city menu offers market, bank or beg, explore or sleep, and plan or depart icons. The
 * travel menu offers wait, converse and fogg icons.
 */
using UnityEngine;
using System;
using Game;

namespace GameViews.Cloud {
	public class CloudView : ShowHideViewBase, ICloudView {

		/// <summary>
		/// Any of these events sets the dirty flag, so the next refresh rebuilds the icons even if
		/// the mode is unchanged.
		/// </summary>
		static readonly string[] _menuDirtyEvents = new string[] {
			"PlayerChangedState",
			"PlayerPassingNightInCity",
			"PlayerFinishedNightInCity",
			"PlayerFinishedIntermediateJourneyTimeSegment",
			"PlayerJourneyTimeSegmentContinued",
			"PlayerArrivedAtCity",
			
			"PlayerSkippedClock",
			"ClockHourPassed",

			"VisitedFirstMarket",
			"PlayerExploredCurrentCity"
		};
		/// <summary>
		/// Stored so the very same delegate instance is removed in OnDestroy.
		/// </summary>
		private EventHandler<DynamicEvent.Args> _menuDirtyEventHandler;
		private Clouds _clouds;
		private CloudViewIcons _icons;
		private TransportImage _transportImage;
		private Icon _bankIcon;
		private Icon _planIcon;

		/// <summary>
		/// Slow mode slows the cloud drift and cuts the transport image's amplitude to 10%.
		/// </summary>
		public bool slowDownAnimation
		{ 
			get => _clouds.slowDrift;
			set { 
				_clouds.slowDrift = value;
				_transportImage.amplitudeMultiplier = value ? 0.1f : 1;
			}
		}

		MenuMode _menuMode = MenuMode.Hidden;
		public MenuMode mode { get => _menuMode; }

		private bool _menuDirtyEventReceived;
		private string _transportDisplayTitle;
		public string transportDisplayTitle { get => _transportDisplayTitle; }

		/// <summary>
		/// The maximum of the three parts, so the view still reports alpha while any part is
		/// fading.
		/// </summary>
		public override float GetShownAlpha()
		{
			return Mathf.Max(_clouds.GetShownAlpha(),
				_icons.GetShownAlpha(),
				_transportImage.GetShownAlpha());
		}

		protected override void OnShownValueChanged() {
			_clouds.isShown = isShown;
			_icons.isShown = isShown;
			_transportImage.isShown = isShown;
		}

		void Awake()
		{
			var cloudCanvas = gameObject.FindChildWithName("CloudsCanvas");
			var cloudsObj = cloudCanvas.FindChildWithName("Clouds");

			_clouds = cloudsObj.GetComponentWhichImplements<Clouds>();
			
			var cloudTransportImage = cloudCanvas.FindChildWithName("TransportImage");
			_transportImage = cloudTransportImage.GetComponent<TransportImage>();
			
			var uiCanvas = gameObject.FindChildWithName("IconsCanvas");
			var iconObj = uiCanvas.FindChildWithName("Icons");

			_icons = iconObj.GetComponentWhichImplements<CloudViewIcons>();

			// Every event in the list shares one handler that only sets a flag; the work is
			// deferred to the next view update.
			_menuDirtyEventHandler = 
				(object source, DynamicEvent.Args args) => { OnMenuDirtyEvent(); };
			foreach (var menuDirtyEvent in _menuDirtyEvents)
				DynamicEvent.AddListener(
					menuDirtyEvent, _menuDirtyEventHandler);
		}

		void OnDestroy()
		{
			foreach (var menuDirtyEvent in _menuDirtyEvents)
				DynamicEvent.RemoveListener(
					menuDirtyEvent, _menuDirtyEventHandler);

		}

		/// <summary>
		/// Starts hidden, which also hides all three parts through OnShownValueChanged.
		/// </summary>
		void Start()
		{
			isShown = false;
		}
		
		private void OnMenuDirtyEvent()
		{
			_menuDirtyEventReceived = true;
		}
		
		/// <summary>
		/// No refresh runs while hidden; dirty events received meanwhile stay flagged until the
		/// view is shown.
		/// </summary>
		protected override void OnViewUpdate()
		{
			if (isShown)
				RefreshVisibleMenu();
		}

		private bool shouldShowIcons {
			get {
				// Icons are suppressed while the market view is visible; showingBank is always
				// false.
				bool showingMarket = marketView == null ? false : marketView.isVisible;
				bool showingBank = false;
				return !(showingMarket || showingBank);
			}
		}

		private void RefreshVisibleMenu()
		{
			MenuMode newMenuMode = MenuMode.Hidden;

			// targetObject may be null. The PlayerDot lookup needs no check of its own, as
			// GetComponentWhichImplements returns null for a null object.
			var targetObject = game.globeCameraControls.targetObject;
			var playerTarget = targetObject.GetComponentWhichImplements<global::GameViews.Globe.PlayerDot>();
			var atPlayer = playerTarget != null;
			var cityScript = targetObject != null ? targetObject.GetComponentWhichImplements<global::GameViews.Globe.ICity>() : null;
			var atCity = cityScript is not null;
			// The player counts as in a city when in the City state and either no night is active
			// or the player is back in London.
			var playerInCity = player.state == Game.Player.PlayerState.City && (!player.nightActive || player.backInLondon);
			// Travel mode needs the camera to be on the player dot.
			var playerTraveling = player.state == Game.Player.PlayerState.Travelling && atPlayer;
			
			if (shouldShowIcons)
			{
				if (playerInCity)
				{
					// The city menu appears only when the camera target is the player's current
					// city, matched by name.
					if (atCity && cityScript.cityInfo.name == player.currentCity.name)
						newMenuMode = MenuMode.City;
				}
				else if (playerTraveling && player.allowJourneyUI)
				{
					newMenuMode = MenuMode.Travel;
				}
			}
			SetMenuMode(newMenuMode);

			var transportType = player.mostRecentTransportType;
			
			// The title changes only while the camera is on the player; otherwise the last value
			// remains.
			if (atPlayer)
				_transportDisplayTitle = player.activeJourney != null 
					? player.activeJourney.transportTitle.ToUpper() 
					: null;
			
			// The transport image is stationary unless the player is travelling and the camera is
			// on the player dot.
			_transportImage.stationary = !playerTraveling;
			_transportImage.transportName = transportType;
		}

		private void SetMenuMode(MenuMode newMenuMode)
		{
			// skipFade is true only for a dirty refresh of the same mode, which swaps icons
			// instantly. A mode change rebuilds with fades and also clears the dirty flag.
			var skipFade = _menuDirtyEventReceived && newMenuMode == _menuMode;
			
			//	only update menu if we've changed modes
			//	or if we've received an event requesting a menu refresh
			if (newMenuMode != _menuMode || skipFade)
			{
				_menuDirtyEventReceived = false;

				_icons.ClearIcons(skipFade);
				// The icons were just cleared, so the old references are dropped.
				_bankIcon = null;
				_planIcon = null;

				//	o/~ 	enter new menuMode	o/~  
				_menuMode = newMenuMode;

				if (_menuMode == MenuMode.City)
					AddCityMenuItems(skipFade);
				else if (_menuMode == MenuMode.Travel)
					AddTravelMenuItems(skipFade);
			}
		}

		private void AddCityMenuItems(bool skipFade)
		{
			var city = player.currentCity;
			var now = gameData.clock.currentTime;
			var timeOfDay = now.hoursPart;
			var isLondon = city.isLondon;
			// firstDay, day 0 or 1 in London, swaps in the "pack" and "begin" icons.
			var firstDay = now.days <= 1 && isLondon;

			// The market needs availability, positive money, Fogg present and travel enabled.
			if (player.marketIsAvailableInCurrentCity &&
			    player.money > GameData.MoneyValue.zero && !player.withoutFogg && !player.allTravelDisabled)
			{
				var marketEmpty = player.marketForCurrentCity.items.Count == 0;
				var marketIcon = firstDay ? "pack" : "market";
				// A shut, non-empty market outside London gets a disabled icon with its opening
				// hour, always suffixed "am".
				if (!marketEmpty && player.marketIsShut && !isLondon)
				{
					//	currently only applies to start-of-journey weekend pack buying
					var opensTime = GameData.Constants.kMarketOpeningTime;
					var willOpenString = $"(Opens {opensTime.hours.ToString()}am)";
					player.TutorialiseTimeSkip();
					var openNextMorning = _icons.AddIcon(marketIcon, willOpenString);
					openNextMorning.available = false;
				}
				else
				{
					Icon marketIconObj = _icons.AddIcon(marketIcon);
					marketIconObj.available = !marketEmpty;
				}
			}

			// Entered when a usable bank exists or the player can beg. The inner block still skips
			// everything without Fogg, when back in London, or with travel disabled.
			if ((city.hasBank && !player.cityBankDisabled) || player.canBeg )
			{
				//	has bank, shut
				if ( !player.withoutFogg && !player.backInLondon && !player.allTravelDisabled)
				{
					// Computed once here and applied to whichever bank or beg icon is chosen.
					var unavailable = !player.bankIsAvailable && !player.canBeg;

					if (player.bankTransferInProgress) {
						var daysToWait = player.bankDaysToWait;
						//	text permanently shows remaining time; hover does nothing
						var untilCompleteText = $"(Wait {daysToWait} day{(daysToWait > 1 ? "s" : string.Empty)})";
						_bankIcon = _icons.AddIcon("bank", untilCompleteText);
					} else if ( player.canBeg )	{

						_bankIcon = _icons.AddIcon("beg", Game.Player.Constants.kTimeToPassForBegging);
						// Begging is disabled after bank closing time or before the morning time.
						if(timeOfDay > GameData.Constants.kBankClosingTime || timeOfDay < Game.Player.Constants.kPlayerMorningTime)
						{
							_bankIcon.enabled = false;
						}

					} else if (player.bankIsShut) {
						//	when is it open?
						//	mon-thurs - tomorrow morning
						//	friday - if before 3pm = today 6pm, otherwise = next monday 6pm
						//	saturday - next monday
						//	sunday - tomorrow
						string willOpenString = string.Empty;

						// Weekends and Friday after closing say Monday; other days show the city's
						// next opening hour.
						if (player.dayOfWeek == GameData.Constants.Weekday.Saturday ||
							player.dayOfWeek == GameData.Constants.Weekday.Sunday ||
							(player.dayOfWeek == GameData.Constants.Weekday.Friday && timeOfDay > GameData.Constants.kBankClosingTime))
						{
							willOpenString = "(Opens Monday)";
						} else {
							//	open tomorrow
							Utils.Time cityOpeningTime = gameData.cities.BankOpeningTimeForCity(player.currentCity);
							// The hour modulo 12 goes through Utils.Maths.Wrap with bounds 1 and
							// 13. The suffix is "am" below 12, otherwise "pm"; e.g. 14 becomes 2
							// and "pm".
							int openingHour = (int)(cityOpeningTime.hoursPart.hours);
							string openTimeString =
								(Utils.Maths.Wrap(openingHour % 12, 1, 13)).ToString() + ((openingHour < 12) ? "am" : "pm");
							
							if (player.bankFundsReady)
								willOpenString = "(Funds at " + openTimeString + ")";
							else
								willOpenString = "(Opens " + openTimeString + ")";
							player.TutorialiseTimeSkip();
						}

						_bankIcon = _icons.AddIcon("bank", willOpenString);
					} else if (player.bankFundsReady) {
						//	when are they ready?
						_bankIcon = _icons.AddIcon("bank", "(Funds are ready)");
					} else {
						_bankIcon = _icons.AddIcon("bank", Game.Player.Constants.kTimeToPassForBanking);
					}

					_bankIcon.available = !unavailable;
				}
			}
			
			//	let's do explore and sleep together

			//	explore if no mission or it's before bedtime
			//	always explore in london
			var canDoExplore = (timeOfDay > Game.Player.Constants.kTimeToForceRoughSleeping && timeOfDay < GameData.Constants.kHotelOpeningTime);
			canDoExplore = canDoExplore || city.isLondon;
			
			// Once the player has seen the explore story content, the sleep branch applies
			// instead, outside London.
			if (canDoExplore && !player.storyContentSeenForExplore && !player.allTravelDisabled)
			{
				if (player.backInLondon)
				{
					_icons.AddIcon("return");
				}
				else if (firstDay)
				{
					_icons.AddIcon("begin");
				}
				else
				{
					_icons.AddIcon("explore", Game.Player.Constants.kTimeToPassForExploreContent);
				}
			}
			else if (!city.isLondon)
			{
				//	refresh sleep setting immediately
				var canSleep = player.canStayInHotel ? "hotel" : "sleep";
				_icons.AddIcon(canSleep, "(+1 day)");
			}
			//	SLEEP end

			if (player.availableDestinationCities.Count > 0 && !player.backInLondon && !player.allTravelDisabled)
			{
				// "depart" when a journey can leave now, otherwise "plan". In London it stays
				// disabled until the first market visit.
				var journeysAreAvailable = player.journeysAvailableToLeaveNow.Count > 0;
				var planIcon = journeysAreAvailable ? "depart" : "plan";
				_planIcon = _icons.AddIcon(planIcon);
				if ( !player.firstMarketVisit && city.isLondon)
				{
					_planIcon.available = false;
				}
			}

			// Layout runs once, after every icon is added.
			_icons.LayoutIcons(skipFade);
		}

		private void AddTravelMenuItems(bool skipFade)
		{
			var player = Game.Static.player;
			// Waiting is offered only on journeys that provide a newspaper, after day 1.
			if (player.activeJourney.journey.providesNewspaper && player.dayNumber > 1)
			{
				_icons.AddIcon("wait");
			}
			
			if (player.canConverseToday)
			{
				_icons.AddIcon("converse");
			}
			
			if (player.canAttendToFogg)
			{
				_icons.AddIcon("fogg");
			}
			
			_icons.LayoutIcons(skipFade);
		}
		

		static GameData.IGameData gameData => GameData.Static.gameData;
		static Game.Player.IPlayer player => Game.Static.player;
		static IGame game => Game.Static.game;

		static IShowHideView marketView => Static.marketAndLuggageView;
	}
}
