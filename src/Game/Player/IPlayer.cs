/*
 * Declares PlayerState, the player's modes, and IPlayer, one interface that gathers travel,
 * timetable, market, suitcase, conversation, clue, bank, health, money and Ink story-variable
 * operations. Callers read position, day and journey state through get-only properties and change
 * it through the methods, so the order and checks of each step belong to the implementing class.
 * Some members share names and arguments with other data interfaces, such as
 * DaysUntilNextSailingOf in IJourneyData and CarriedQuantityOfItem and HeldItemsInItemSet in
 * IItems. Time here is the Utils.Time alias and Weekday is GameData.Constants.Weekday.
 */
using System.Collections.Generic;
using Game.Conversation;
using Game.Luggage;
using GameData;
using GameData.Clues;
using Weekday = GameData.Constants.Weekday;
using GameData.Journeys;
using GameData.Multiplayer;
using GameResources;
using GameResources.Conversation;
using GameResources.Items;
using GameResources.MapData;
using UnityEngine;
using Time = Utils.Time;

namespace Game.Player {

	/// <summary>
	/// The player's current mode, read and written through IPlayer.state. Member order fixes the
	/// underlying integers, so reordering or inserting members changes any value that is stored or
	/// compared as a number.
	/// </summary>
	public enum PlayerState {
		ExploreCityStory,
		OvernightCityStory,
		BankStory,
		City,
		Travelling,
		Conversation,
		JourneyStory,
		JourneyReadNewspaper,
	}

	/// <summary>
	/// Get-only properties here may still be settable on the implementing class, but only members
	/// declared with set, such as focussed, state, activeJourney, health and exploredCityNames, can
	/// be written through this interface.
	/// </summary>
	public interface IPlayer {
		string descriptionOfSituation {get;}
		bool focussed {get; set;}
		bool isInLondonAtStartOfGame {get;}
		ICityInfo currentCity {get;}
		ICityInfo nextScheduledCity {get;}
		int dayNumber {get;}
		PlayerState state {get; set;}
		bool readyForStory {get;}
		ICollection<ICityInfo> availableDestinationCities {get;}
		ICollection<IJourneyInfo> visibleJourneysWorldwide {get;}
		ICollection<IJourneyInfo> currentAvailableJourneys {get;}
		ICollection<ICityInfo> visitedCities {get;}
		int numberOfCitiesVisited {get;}
		IRouteHistory routeHistory {get;}
		IList<IIncident> historyOfIncidents {get;}
		/// <summary>
		/// Purchase prices are available both as a whole dictionary keyed by IItem and through the
		/// per-item lookup below.
		/// </summary>
		IDictionary<IItem, MoneyValue> pricesAtWhichItemsWerePurchased {get;}
		MoneyValue PriceAtWhichItemWasPurchased (IItem item);
		string currentCharacter {get;}
		bool firstMarketVisit {get;}
		bool storyContentSeenForExplore {get; set;}
		/// <summary>
		/// dayNumberAdjustedForDateLine is a separate value from dayNumber, so code that must
		/// account for crossing the date line reads it rather than dayNumber.
		/// </summary>
		bool dateLineCrossed {get;}
		bool dateLineCrossedAndReported {get;}
		int dayNumberAdjustedForDateLine {get;}
		bool allTravelDisabled {get;}
		Vector2 coordinates {get;}
		float headingAngle {get;}
		IActiveJourneyMutable activeJourney {get; set;}
		bool allowJourneyUI {get;}
		IJourneyInfo previousJourney {get; set;}
		bool journeyTimePaused {get; set;}
		string mostRecentTransportType {get;}
		string currentTransportType {get;}
		IAudioscape audioscapeOverride {get;}
		/// <summary>
		/// These two collections split departures into those leaving now and those leaving later,
		/// alongside currentAvailableJourneys.
		/// </summary>
		ICollection<IJourneyInfo> journeysAvailableToLeaveNow {get;}
		ICollection<IJourneyInfo> journeysAvailableToLeaveLater {get;}
		/// <summary>
		/// Two route finders are held and each can be replaced. CreateRouteTo and
		/// CreateHoverRouteTo take a destination city, and RefreshCalculatedRoutes takes no
		/// argument, so it works only from state the player already holds.
		/// </summary>
		GameResources.MapData.RouteFinder.RouteFinder routeFinder {get; set;}
		GameResources.MapData.RouteFinder.RouteFinder hoverRouteFinder {get; set;}
		void RefreshCalculatedRoutes ();
		bool nightActive {get;}
		Weekday dayOfWeek {get;}
		string dayOfWeekName {get;}
		bool backInLondon {get;}
		bool won {get;}
		bool completedRunthrough {get;}
		bool currentCityHasMarket {get;}
		bool canStayInHotel {get;}
		bool cityBankDisabled {get;}
		bool canBeg {get;}
		IList<Suitcase> suitcases {get;}
		IDictionary<ICityInfo, IList<Clue>> cluesByCity {get;}
		IList<Clue> freshClues {get;}
		bool canAttendToFogg {get;}
		bool canConverseToday {get;}
		IDictionary<string, ICastMember> converseCharacterData {get;}
		MoneyValue lastMoneyObserved {get; set;}
		MoneyValue amountSpentOnTrip {get; set;}
		bool usedAHotel {get; set;}

		void SetupInLondon ();
		void StartClock ();
		/// <summary>
		/// Takes a ClockLayer from IClock, so layer-based clock decisions can be put to the player
		/// object.
		/// </summary>
		bool TimeLayerIsNormalGameTime (ClockLayer timeLayer);
		ICollection<IJourneyInfo> AvailableJourneysFromCity (ICityInfo city);
		ICollection<IJourneyInfo> VisibleJourneysFromCity (ICityInfo city);
		bool HaveVisitedCity (ICityInfo city);
		IJourneyInfo CurrentAvailableJourneyFor (ICityInfo city);
		IJourneyInfo CurrentAvailableJourneyLeavingTodayFor (ICityInfo city);
		bool JourneyHasBeenUsedUp (IJourneyInfo journey);
		void BeginJourney (IJourneyInfo journey);
		void ArriveAtCity (ICityInfo city);
		void TeleportPlayerTo (ICityInfo city);
		void ExploreInCity ();
		void RefreshJourneyClock ();
		void SetJourneyTimePaused (bool journeyTimePaused);
		void FinishStorySection ();
		void LoseDaysInCity (int numberOfDays);

		IMarket marketForCurrentCity {get;}
		bool marketIsAvailableInCurrentCity {get;}
		/// <summary>
		/// Returns a bool, so callers must check it rather than assume the item was bought and
		/// placed in the given suitcase and position.
		/// </summary>
		bool BuyItemFromMarket (IItem item, MoneyValue price, Suitcase placeInSuitcase, SuitcasePosition suitcasePosition);
		bool HaveBoughtItemInCurrentCity (IItem item);
		void ReturnItemToMarket (IItem item);
		void MarketEnter ();
		void MarketExit ();
		bool marketIsShut {get;}
		bool CanBuyItemAtPrice (IItem item, MoneyValue price);

		int DaysUntilNextSailingOf (IJourneyInfo journey);
		string DescriptionOfDaysUntilNextSailingOf (IJourneyInfo journey);

		void ConversationEnterWithFogg (bool talkingToFogg);
		void ConversationExit ();
		void ReenableConversationTopicForCharacter (ConversationTopic topic, ICastMember character);
		ICollection<ConversationTopic> ConversationTopicsUsedWithCharacter (ICastMember character);
		void ConversationPlayedTopicWithCharacter (ConversationTopic topic, ICastMember character);
		bool ConversationHasPlayedTopicWithCharacter (ConversationTopic topic, ICastMember character);
		void ConversationPlayedFactWithCharacter (string fact, ICastMember character);
		bool ConversationHasPlayedFactWithCharacter (string fact, ICastMember character);
		void RecordHaveSpokenToCharacter (ICastMember character);
		ICollection<ConverseLink> ConversationLinksNotToUse ();
		void RecordConversationLinkDoesNotHaveJourney (ConverseLink link);
		bool ItemIsAvailableForUseByNPC (IItem item, ICastMember character);
		void ItemUsedByNPC (IItem item, ICastMember character);

		void AddClue (Clue clue);
		bool HaveClueAboutCity (ICityInfo city);
		IList<Clue> CluesForCity (ICityInfo city);
		void RemoveClueFromFreshList (Clue clue);
		Clue ClueAboutJourney (IJourneyInfo journey);
		bool HaveClueAboutJourney (IJourneyInfo journey);
		bool JourneySuitableForCluingGivenState (IJourneyInfo journey, bool excludingTimetabledJourneys);

		void ChangeLostFoggStatusTo (bool loseFogg);
		void PollFoggWithContext (FogginatorContext context);
		void NoteGainOfItem (IItem item);
		void AttendToFogg ();
		void TutorialiseTimeSkip ();

		bool JourneyIsInTimetable (IJourneyInfo journey);
		void SetTravelDisabledStatus (bool disabled);
		/// <summary>
		/// ignoreFlexibleTimings defaults to false. In C# the default is taken from the declared
		/// type used at the call, so calls through IPlayer get false even if the implementing class
		/// declares a different default.
		/// </summary>
		Time DepartureTimeIfLeavingNowForJourney (IJourneyInfo journey, bool ignoreFlexibleTimings = false);
		Time TimeUntilNextDepartureOf (IJourneyInfo journey, bool ignoreFlexibleTimings = false);
		/// <summary>
		/// Bribing takes a day count, while BribeChoicesForJourney returns a list of choices and
		/// CheckFreeBribesFor returns a bool for one journey.
		/// </summary>
		void BribeJourneyNumberOfDays (IJourneyInfo journey, int numberOfDays);
		IList<BribeChoice> BribeChoicesForJourney (IJourneyInfo journey);
		bool CheckFreeBribesFor (IJourneyInfo journey);
		void ChangeTransportGraphicTo (string newGraphic);
		void ChangeAudioScapeTo (string audioScapeName);
		ICollection<IItem> ItemsWorthSellingIn (ICityInfo currentLocation, GenerousCriteria generousCriteria);
		void AddExtraLuggageToJourney (IJourneyInfo journey);
		int ExtraLuggageForJourney (IJourneyInfo journey);

		void PassNightInHotel ();
		bool canSkipHour {get;}
		bool TrySkipHour ();
		void SetClockPaused (bool paused);

		void VisitBank ();
		void BeginBankTimer (int daysToWait);
		bool bankFundsReady {get;}
		bool bankTransferInProgress {get;}
		int bankDaysToWait {get;}
		void BankFundsCollected ();
		bool bankIsAvailable {get;}
		bool bankUnused {get;}
		bool bankIsShut {get;}
		void DisableBankInCurrentCity ();

		void CreateRouteTo (ICityInfo cityInfo);
		void CreateHoverRouteTo (ICityInfo cityInfo);
		ICollection<string> exploredCityNames {get; set;}

		int numberOfSuitcases {get;}
		int numberOfNonEmptySuitcases {get;}
		int CarriedQuantityOfItem (IItem item);
		ICollection<IItem> HeldItemsInItemSet (IItemSet itemSet);
		void NoteProfitIfProfitableSelling (IItem item, MoneyValue salePrice);
		/// <summary>
		/// Two overloads: one takes only item and quantity, the other also names the suitcase and
		/// position, so placement is either chosen by the caller or left to the implementation.
		/// </summary>
		void ObtainItem (IItem item, int quantity);
		void ObtainItem (IItem item, int quantity, Suitcase suitcase, SuitcasePosition position);
		void DropItem (IItem itemName);
		void DropInventoryItem (InventoryItem inventoryItem, int quantity);
		IList<InventoryItem> ContentsOfSuitcaseAtIndex (int index);
		int SlotsAvailableInSuitcaseAtIndex (int suitcaseIndex);
		void RemoveInventoryItemCompletely (InventoryItem invItem);
		void AddSuitcase (Suitcase suitcase);
		bool RequireExtraSuitcaseWhenBuyingItem (IItem item);
		bool BuyAndAddSuitcase (Suitcase suitcase);
		void LoseRandomSuitcase ();
		void LoseAllSuitcases ();
		void RemoveEmptySuitcases ();
		void RefreshSuitcasesNotingAcquisitions (bool reportAcquisitions);

		MoneyValue money {get;}
		/// <summary>
		/// Health is exposed as the settable health and the read-only healthInInk;
		/// HealthFromInkHealth takes one int and returns another, and AlterHealthBy takes a signed
		/// delta.
		/// </summary>
		int healthInInk {get;}
		int health {get; set;}
		bool withoutFogg {get;}
		bool haveDied {get;}
		float tensionAsFraction {get;}
		void AlterHealthBy (int delta);
		int HealthFromInkHealth (int health);
		void SetWithoutFoggTo (bool foggLost);
		void SpendMoney (MoneyValue money);
		void GainMoney (MoneyValue money);
		void SetMoney (MoneyValue money);

		/// <summary>
		/// Ink flags are booleans and Ink counters are ints, each keyed by a name string.
		/// AlterInkCounter applies a delta with a minimumValue, while EditInkCounter sets a value
		/// outright and takes no minimum.
		/// </summary>
		bool ValueOfInkFlag (string flagName);
		int ValueOfInkCounter (string counterName);
		void AlterInkCounter (string flagName, int delta, int minimumValue);
		void EditInkFlag (string flagName, bool newValue);
		void EditInkCounter (string counterName, int newValue);
		void GenerateSpeakersForNewNullSpeakerClues ();
		string GenerateSpeakerUsingAutoGenerationBlocks ();
		void SetInkVariablesForStoryType (StoryType storyType);
		void SetupInkActionObservers ();
	}

}
