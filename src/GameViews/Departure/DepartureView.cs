/*
 * Shows one selected journey (transport icon, name, destination, departure time, price) and, below
 * it, a stack of sub-views built on demand under _extraContentsObj: notices, countdown, luggage,
 * health, extra buttons, and a Go button or double chevron. Setting journey fills the fixed texts
 * and only marks the view dirty; OnViewUpdate then clears the flag and rebuilds the whole stack in
 * one pass. Global DynamicEvent listeners are registered in Awake and removed in OnDestroy. Most
 * close paths raise a close-request event for other code to act on, while PressBackKey calls Hide
 * directly.
 */
using Game;
using GameData.Journeys;
using GameResources;
using GameViews.Departure.SubViews;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Departure
{
	public class DepartureView : ShowHideViewUsingAnimatorBase, IDepartureView
	{
		/// <summary>
		/// Health values already converted from ink units; dontTravel is true when health after the
		/// journey would be zero or less.
		/// </summary>
		internal struct DepartureHealthReport 
		{
			public int cost;
			public int itemBenefit;
			public bool dontTravel;
		}

		/// <summary>
		/// Luggage figures for the current journey, with the maximum including extra slots already
		/// bought.
		/// </summary>
		internal struct DepartureLuggageReport
		{
			public int suitcaseCount;
			public int maximumSuitcases;
			public bool tooMuchLuggage;

			public bool canBuyExtraSlots;
			public bool canAffordExtraSlots;

			public GameData.MoneyValue extraSlotsCost;
		}

		public DepartureCountdown departureCountdownPrefab;
		public GoButton goButtonPrefab;
		public HealthInfo healthInfoPrefab;
		public LuggageInfo luggageInfoPrefab;
		public DoubleChevron doubleChevronPrefab;
		public TextBlock textBlockPrefab;
		public ExtraButton extraButtonPrefab;
		/// <summary>
		/// Cached result of UpdateJourneyAvailability; it keeps its last value until that method
		/// runs again.
		/// </summary>
		private bool _availableForDepartureNow;

		private GameResources.MapData.IJourneyInfo _journey;

		[SerializeField]
		private Text _journeyNameText;
		[SerializeField]
		private Text _costText;
		[SerializeField]
		private Image _transportImage;
		[SerializeField]
		private Text _destinationNameText;
		[SerializeField]
		private Text _departureTimeText;

		[SerializeField]
		private GameObject _closeButtonObj;
		[SerializeField]
		private GameObject _extraContentsObj;

		/// <summary>
		/// Defers rebuilding to OnViewUpdate, so several triggers within one frame produce one
		/// rebuild.
		/// </summary>
		private bool _isDirty;

		private EventHandler<DynamicEvent.Args> _playerJourneyAvailabilityChangedHandler;
		private EventHandler<DynamicEvent.Args> _userInteractedWithGlobeCameraHandler;

		private DepartureCountdown departureCountdown;
		/// <summary>
		/// The countdown appears once fewer than this many minutes remain before departure.
		/// </summary>
		int minutesUntilDepartureToShowCountdown = 60;

		private static GameData.IGameData gameData { get { return GameData.Static.gameData; } }
		private static Game.Player.IPlayer player { get { return Game.Static.player; } }
		private static IAssetData assetData { get { return GameResources.Static.assetData; } }

		/// <summary>
		/// Every object created by the Add helpers, so that ClearDynamicObjects can destroy the
		/// whole set.
		/// </summary>
		private IList<GameObject> _extraContents = new List<GameObject>();

		/// <summary>
		/// A null journey blanks every fixed text, and every assignment marks the dynamic stack for
		/// a rebuild.
		/// </summary>
		public GameResources.MapData.IJourneyInfo journey {
			get { return _journey;}
			set {
				_journey = value;
				if (value != null) {
					_transportImage.sprite = assetData.IconForTransport(value.info.transportType);

					_journeyNameText.text = value.displayName.ToUpper();
					_destinationNameText.text = "to " + value.destinationCity.displayName.ToUpper();

					_departureTimeText.text = departureTimeString;

					GameData.MoneyValue cost = costOfJourney;
					// Free journeys show no price; a cost of 30 pounds shows "£30".
					_costText.text = cost > GameData.MoneyValue.zero ? "£" + cost.pounds.ToString() : string.Empty;

				}
				else {
					_transportImage.sprite = null;

					_journeyNameText.text = string.Empty;
					_destinationNameText.text = string.Empty;
					_departureTimeText.text = string.Empty;

					_costText.text = string.Empty;
				}

				TriggerRefreshDynamicElements();
			}
		}

		/// <summary>
		/// Converts to 12-hour time: hour 0 and minute 5 give "12:05 AM", hour 13 gives "1:05 PM",
		/// and hour 12 gives "12:.. PM" because 12 % 12 is 0.
		/// </summary>
		string departureTimeString
		{
			get {
				Utils.Time departureTime = journey.info.departureTime;
				long minutes = departureTime.minutesPart.minutes;
				long hours = departureTime.hoursPart.hours;
				string ampmString = hours >= 12 ? "PM" : "AM";
				hours = hours % 12;

				string beforeString = journey.info.isFlexiblyTimed ? "Before " : string.Empty;
				string hoursString = hours > 0 ? hours.ToString() : "12";
				// Pads minutes to two digits, so 5 becomes "05".
				string minutesString = string.Format("{0:00}", minutes);
				return beforeString + hoursString + ":" + minutesString + " " + ampmString;
			}
		}

		/// <summary>
		/// Only available journeys count down; with the limit at 60, 59.5 minutes remaining shows
		/// the countdown and 60 does not.
		/// </summary>
		bool showCountdown {get {
				if (!availableForDepartureNow)
					return false;
				Utils.Time timeUntilDeparture = Game.Static.player.TimeUntilNextDepartureOf(journey, true);
				return timeUntilDeparture.minutesFloat < minutesUntilDepartureToShowCountdown;
			}
		}

		/// <summary>
		/// The ticket is charged before the journey begins, and the view then asks to be closed.
		/// </summary>
		internal void OnGoButtonClicked ()
		{
			player.SpendMoney(costOfJourney);
			player.BeginJourney(journey);

			RequestClose ();

			if (Game.Static.gameAudio != null) Game.Static.gameAudio.sfxController.PlayUIClickSFX();
		}

		public void OnCloseButtonClicked()
		{
			if (Game.Static.gameAudio != null)
			{
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			RequestClose ();
		}

		private GameData.MoneyValue costOfJourney {get { return gameData.journeyData.CostOfTicketForJourney(journey);}}

		/// <summary>
		/// Only raises the event; closing depends on whoever listens for it.
		/// </summary>
		void RequestClose ()
		{
			DynamicEvent.Raise("DepartureViewControllerRequestedClose");
		}

		/// <summary>
		/// The handlers are kept in fields so OnDestroy can remove these same delegates.
		/// </summary>
		void Awake ()
		{
			var canvas = gameObject.FindChildWithName("DepartureViewCanvas");
			var animatedObject = canvas.FindChildWithName("DepartureView");
			showHideAnimator = animatedObject.GetComponent<Animator>();
			
			_playerJourneyAvailabilityChangedHandler = DynamicEvent.AddListener("PlayerJourneyAvailabilityChanged", (_src, _args) => OnPlayerJourneyAvailabilityChanged());
			_userInteractedWithGlobeCameraHandler = DynamicEvent.AddListener("UserInteractedWithGlobeCamera", (src, args) => OnUserInteractedWithGlobe());
		}

		void OnDestroy ()
		{
			DynamicEvent.RemoveListener("PlayerJourneyAvailabilityChanged", _playerJourneyAvailabilityChangedHandler);
			DynamicEvent.RemoveListener("UserInteractedWithGlobeCamera", _userInteractedWithGlobeCameraHandler);
		}

		/// <summary>
		/// Rebuilds only when availability actually flipped.
		/// </summary>
		void OnPlayerJourneyAvailabilityChanged ()
		{
			bool wasAvailableBefore = availableForDepartureNow;

			UpdateJourneyAvailability();

			if (wasAvailableBefore != availableForDepartureNow)
				TriggerRefreshDynamicElements ();
		}

		/// <summary>
		/// Globe interaction closes the view only while it is shown.
		/// </summary>
		void OnUserInteractedWithGlobe ()
		{
			if (isShown)
				RequestClose ();
		}
		
		void Start ()
		{
			// The view starts hidden.
			isShown = false;
		}

		/// <summary>
		/// The flag is cleared before rebuilding, so a trigger raised during the rebuild queues
		/// another one.
		/// </summary>
		protected override void OnViewUpdate ()
		{
			if (_isDirty)
			{
				_isDirty = false;
				UpdateDynamicObjects ();
			}

			// A countdown that should exist but does not, or exists but should not, forces a
			// rebuild; this is how the countdown appears when the time drops below the limit.
			if (isShown && (showCountdown != (departureCountdown != null))) {
				_isDirty = true;
			}
		}
	
		void TriggerRefreshDynamicElements ()
		{
			_isDirty = true;
		}

		bool availableForDepartureNow {get { return _availableForDepartureNow;}}

		void UpdateJourneyAvailability ()
		{
			_availableForDepartureNow = player.journeysAvailableToLeaveNow.Contains (journey);
		}

		/// <summary>
		/// Does nothing while hidden.
		/// </summary>
		void UpdateDynamicObjects ()
		{
			if (!isShown)
				return;

			bool buttonIsDoubleChevron = false;

			// Each rebuild starts from an empty stack; clearing also nulls departureCountdown,
			// which the OnViewUpdate check relies on.
			ClearDynamicObjects ();

			var j = journey;

			// Availability is refreshed before any of the checks below read it.
			UpdateJourneyAvailability();

			// Both reports are computed once per rebuild, because each getter queries the player
			// and game data.
			var healthReport = this.healthReport;
			var luggageReport = this.luggageReport;

			bool shouldThereBeFogg = !player.withoutFogg;
			bool canAffordTicket = this.canAffordTicket;
			
			// render stuff
			
			if (!availableForDepartureNow)
				AddTextBlock (noLongerAvailableText);

			if (showCountdown) {
				AddDepartureCountdown ();
			}

			if (availableForDepartureNow && !canAffordTicket)
				AddTextBlock (cannotAffordText);

			// only show the following stuff if we're actually gonna go
			var dontTravel = healthReport.dontTravel;
			// Luggage details appear only when the journey could really start: health allows it,
			// the ticket is affordable, the journey is available and Fogg is present.
			if (!dontTravel && canAffordTicket && availableForDepartureNow && shouldThereBeFogg)
			{
				// add luggage thing
				int suitcaseCount = luggageReport.suitcaseCount;
				int maxSuitcases = luggageReport.maximumSuitcases;

				AddLuggageInfo(j, suitcaseCount, maxSuitcases);

				// Too many suitcases replaces the Go button with an OPEN LUGGAGE button; the flag
				// stops a chevron from being added too.
				if (luggageReport.tooMuchLuggage)
				{
					AddExtraButton("OPEN LUGGAGE", () => { OnClickedOpenLuggage(); });
					buttonIsDoubleChevron = true;

					// The buy-slot button is still shown when unaffordable, just disabled.
					if (luggageReport.canBuyExtraSlots) {
						var extraCapacityString = TextGen.Luggage.LuggageExtraCapacityFor(j);
						var extraPrice = TextGen.Money.PriceInPounds(luggageReport.extraSlotsCost);
						var extraBagsButtonText = extraCapacityString.ToUpper() + " - " + extraPrice;
						
						var extraBagsButton = AddExtraButton(extraBagsButtonText, () => {
							BuyExtraLuggageSlot();
						});

						if (!luggageReport.canAffordExtraSlots){
							extraBagsButton.buttonEnabled = false;
						}
					}
				}
			}
			
			// Health info is hidden only when luggage is over the limit while health allows
			// travel; with dontTravel true it shows even with excess luggage.
			if (!(luggageReport.tooMuchLuggage && !dontTravel)) {
				if (shouldThereBeFogg){
					string textBlockText = TextGen.RigoursBodyTextFor (j, dontTravel);
					AddHealthInfo (textBlockText, -healthReport.cost, healthReport.itemBenefit);
				}
			}

			bool closeButtonHidden = false;
			// Go needs an affordable ticket and an available journey, plus either no luggage or
			// health block, or no Fogg. Otherwise a chevron is added unless the luggage button
			// already stands in, and the chevron replaces the close button.
			if (canAffordTicket && ((!luggageReport.tooMuchLuggage && !dontTravel) || !shouldThereBeFogg) && availableForDepartureNow)
				AddGoButton ();
			else if(!buttonIsDoubleChevron)
			{
				AddDoubleChevron();
				closeButtonHidden = true;
			}

			_closeButtonObj.SetActive(!closeButtonHidden);
		}

		/// <summary>
		/// With 2 base slots and 1 bought, the maximum is 3, so 4 suitcases is too much. With
		/// extraCapacity 1 and maxIncreases 2, buying stays possible while fewer than 2 extra have
		/// been bought. Affording slots requires a cost strictly less than the player's money.
		/// </summary>
		internal DepartureLuggageReport luggageReport {get {
				var ret = new DepartureLuggageReport ();

				var extraLuggage = player.ExtraLuggageForJourney(journey);
				var extraLuggageForAllSlots = journey.info.luggage.extraLuggage.extraCapacity * journey.info.luggage.maxIncreases;

				ret.suitcaseCount = player.numberOfNonEmptySuitcases;
				ret.maximumSuitcases = journey.info.luggage.luggageSlots + extraLuggage;

				ret.tooMuchLuggage = ret.suitcaseCount > ret.maximumSuitcases;

				ret.extraSlotsCost = gameData.journeyData.CostOfExtraBaggageForJourney(journey);

				ret.canBuyExtraSlots = extraLuggage < extraLuggageForAllSlots && ret.suitcaseCount > ret.maximumSuitcases;
				ret.canAffordExtraSlots = (ret.extraSlotsCost < player.money);

				return ret;
			}}

		/// <summary>
		/// Charges, adds the slot, then rebuilds so the counter and buttons reflect the new
		/// maximum.
		/// </summary>
		void BuyExtraLuggageSlot ()
		{
			GameData.MoneyValue cost = gameData.journeyData.CostOfExtraBaggageForJourney(journey);

			player.SpendMoney(cost);
			player.AddExtraLuggageToJourney(journey);

			TriggerRefreshDynamicElements();
		}

		/// <summary>
		/// Raises the close request first, then the request to open luggage.
		/// </summary>
		void OnClickedOpenLuggage ()
		{
			DynamicEvent.Raise("DepartureViewControllerRequestedClose");
			DynamicEvent.Raise("DepartureViewControllerRequestedOpenLuggage");
		}

		/// <summary>
		/// Per-day travel effect and the best item set's per-day boost (truncated to int) are
		/// totalled over numberOfDays in ink units and added to current ink health. That total is
		/// converted once to decide dontTravel.
		/// </summary>
		internal DepartureHealthReport healthReport { get {
				var journeyData = gameData.journeyData;
				var healthCostPerDay = journeyData.HealthEffectPerDayOfJourney(journey);

				int healthBoostPerDay = (int) journeyData.HealthBoostPerDayOfBestItemSet(journey);
				int numberOfDays = journey.info.numberOfDays;

				var costOfTravel = journeyData.HealthChangeOverDays(healthCostPerDay, numberOfDays);
				var benefitOfItems = journeyData.HealthChangeOverDays(healthBoostPerDay, numberOfDays);
				
				var totalHealthChange = player.healthInInk + costOfTravel + benefitOfItems;

				return new DepartureHealthReport() {
					cost = player.HealthFromInkHealth(costOfTravel),
					itemBenefit = player.HealthFromInkHealth(benefitOfItems),
					dontTravel = player.HealthFromInkHealth(totalHealthChange) <= 0
				};

			}}

		/// <summary>
		/// With kDisableAllStories every ticket counts as affordable. With Fogg, the cost must not
		/// exceed the player's money; without Fogg, only free journeys qualify.
		/// </summary>
		bool canAffordTicket
		{
			get
			{
				if (Game.Constants.kDisableAllStories) {
					return true;	
				}
				
				bool shouldThereBeFogg = !player.withoutFogg;
				var cost = costOfJourney;

				if (shouldThereBeFogg) {
					return cost <= player.money;
				} else {
					return cost == GameData.MoneyValue.zero;
				}
			}
		}

		/// <summary>
		/// Wording switches to first person singular with a trailing clause when travelling without
		/// Fogg.
		/// </summary>
		private string cannotAffordText
		{
			get
			{
				var price = gameData.journeyData.CostOfTicketForJourney(journey);
				var priceString = TextGen.Money.PriceInPounds(price);

				var withoutMasterString = player.withoutFogg ? " without my master" : string.Empty;
				var iOrWe = player.withoutFogg ? "I" : "we";

				return string
					.Format("The ticket price is <n>{0}</n>: more than {1} can pay{2}.",
					       priceString, iOrWe, withoutMasterString);
			}
		}

		/// <summary>
		/// Reads the route name and the player's description of the wait until the next sailing.
		/// </summary>
		string noLongerAvailableText {get {
				var nextTime = player.DescriptionOfDaysUntilNextSailingOf(journey).ToLower();
				return string.Format("The {0} has gone! The next departure is <n>{1}</n>.", journey.routeName, nextTime);
			}}

		/// <summary>
		/// Each object is deactivated before Destroy because Unity destroys at the end of the
		/// frame, and deactivating removes it from the layout at once.
		/// </summary>
		void ClearDynamicObjects ()
		{
			foreach (var obj in _extraContents)
			{
				obj.SetActive (false);
				GameObject.Destroy (obj);
			}
			departureCountdown = null;
			_extraContents.Clear ();
		}

		/// <summary>
		/// Like every Add helper, this parents the object with worldPositionStays false, so the
		/// prefab's local layout values are kept, and records it in _extraContents.
		/// </summary>
		TextBlock AddTextBlock (string text)
		{
			var newButton = GameObject.Instantiate(textBlockPrefab);
			newButton.transform.SetParent(_extraContentsObj.transform, false);
			_extraContents.Add(newButton.gameObject);
			newButton.text = text;

			return newButton;
		}

		LuggageInfo AddLuggageInfo (GameResources.MapData.IJourneyInfo journey, int suitcaseCount, int maximumSuitcases)
		{
			var newButton = GameObject.Instantiate(luggageInfoPrefab);
			newButton.transform.SetParent(_extraContentsObj.transform, false);
			_extraContents.Add(newButton.gameObject);
			newButton.text = TextGen.Luggage.LuggageBodyTextFor (journey, suitcaseCount, maximumSuitcases);
			newButton.suitcaseCount = suitcaseCount;
			newButton.maximumSuitcases = maximumSuitcases;

			return newButton;
		}

		ExtraButton AddExtraButton (string buttonText, Action onClickedAction)
		{
			var newButton = GameObject.Instantiate(extraButtonPrefab);
			// The object name equals the label; PressEnterKey looks for "OPEN LUGGAGE" by this
			// name.
			newButton.name = buttonText;
			newButton.transform.SetParent(_extraContentsObj.transform, false);
			_extraContents.Add(newButton.gameObject);
			newButton.text = buttonText;
			newButton.onClickedAction = onClickedAction;

			return newButton;
		}

		HealthInfo AddHealthInfo (string healthBodyText, int healthCost, int itemBenefit)
		{
			var newHealthInfo = GameObject.Instantiate(healthInfoPrefab);
			newHealthInfo.transform.SetParent(_extraContentsObj.transform, false);
			_extraContents.Add(newHealthInfo.gameObject);
			newHealthInfo.bodyText = healthBodyText;
			newHealthInfo.healthCost = healthCost;
			newHealthInfo.itemBenefit = itemBenefit;

			return newHealthInfo;
		}

		DepartureCountdown AddDepartureCountdown ()
		{
			// Also stored in departureCountdown so OnViewUpdate can tell a countdown exists.
			departureCountdown = GameObject.Instantiate(departureCountdownPrefab);
			departureCountdown.name = "Departure Countdown";
			departureCountdown.transform.SetParent(_extraContentsObj.transform, false);
			_extraContents.Add(departureCountdown.gameObject);
			departureCountdown.departureView = this;

			return departureCountdown;
		}

		GoButton AddGoButton ()
		{
			var newButton = GameObject.Instantiate(goButtonPrefab);
			newButton.gameObject.name = "Go Button";
			newButton.transform.SetParent(_extraContentsObj.transform, false);
			_extraContents.Add(newButton.gameObject);
			newButton.departureView = this;

			return newButton;
		}

		DoubleChevron AddDoubleChevron ()
		{
			var newChevron = GameObject.Instantiate(doubleChevronPrefab);
			newChevron.transform.SetParent(_extraContentsObj.transform, false);
			_extraContents.Add(newChevron.gameObject);
			newChevron.departureView = this;

			return newChevron;
		}

		/// <summary>
		/// Enter prefers the luggage button; otherwise it departs if a GoButton exists anywhere
		/// under this object, and does nothing else.
		/// </summary>
		public void PressEnterKey ()
		{
			if (Game.Static.gameAudio != null) Game.Static.gameAudio.sfxController.PlayUIClickSFX();

			if (_extraContentsObj.FindChildWithName ("OPEN LUGGAGE") != null)
				OnClickedOpenLuggage ();
			else if (gameObject.GetComponentInChildren<GoButton> () != null)
				OnGoButtonClicked ();
		}

		/// <summary>
		/// Hides directly instead of raising the close-request event.
		/// </summary>
		public void PressBackKey ()
		{
			if (Game.Static.gameAudio != null) Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			Hide ();
		}
	}
}
