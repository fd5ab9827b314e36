// Travel between cities: a destination picked on the globe, the departure, time passing on the way and the
// arrival, the trip closed back in London, and what the player can do en route (bribe, attend to Fogg, talk,
// read the newspaper).
using System;
using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.TestTools;
using GameViews.BottomNav;
using GameViews.Departure.SubViews;
using GameViews.InfoCard;
using GameViews.Story;
using Views = GameViews.Static;

/// <summary>
/// Moves the player through travel using the game's own views and events: picking a city on the
/// globe, embarking, pressing GO, riding the journey to arrival, and the travel-menu events raised
/// en route. The helpers at the end build each test's setup. ReadyToLeaveLondon and ReadyToLeave
/// explore a city and wait for a departure, Embark and Depart open the departure view and press GO,
/// and ContinueStoriesUntil clicks through any story that opens while it waits for a condition.
/// Listeners added with DynamicEvent.AddListener are removed in finally, and each test ends with
/// GameRun.End.
/// </summary>
public class TravelTests {
	[UnityTest]
	public IEnumerator PickingACityOnTheGlobeOffersItsDeparture() {
		try {
			yield return ReadyToLeaveLondon();
			GameRun.game.globeController.SelectCity( City( "Paris" ) );
			// The frame lets the selection settle before selectedCity and the info card are read.
			yield return null;
			Assert.AreEqual( City( "Paris" ), GameRun.game.globeController.selectedCity.cityInfo );
			// The route finder's best route ends with the London–Paris journey, and the embark
			// card shows that same journey.
			Assert.AreEqual( Journey( "LondonParis" ), GameRun.player.routeFinder.bestRoute.lastJourney );
			Assert.IsTrue( Views.infoCardView.isShown );
			Assert.AreEqual( Journey( "LondonParis" ), Find<EmbarkCardView>( Views.infoCardView ).infoCard.journey );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator GoOnTheDepartureViewPaysAndLeavesTheCity() {
		var left = new List<object>();
		// Collects the city of each PlayerLeftCity event. Exactly one, London, is expected after
		// GO.
		var handler = DynamicEvent.AddListener( "PlayerLeftCity", ( s, e ) => left.Add( e.data["city"] ) );
		try {
			yield return ReadyToLeaveLondon();
			var money = GameRun.player.money;
			yield return Embark( "Paris" );
			Assert.IsTrue( Views.departureView.isShown );
			// The panel grows to its rows by the same step each frame.
			var panel = (RectTransform)Find<DepartureViewAutoResizer>( Views.departureView ).transform;
			var heights = new List<float> { panel.sizeDelta.y };
			// Two more frames give three heights, so two steps can be compared. Steps equal within
			// 0.001 mean the panel grows by a constant amount per frame.
			for( int i = 0; i < 2; i++ ) {
				yield return null;
				heights.Add( panel.sizeDelta.y );
			}
			Assert.Greater( heights[1], heights[0] );
			Assert.AreEqual( heights[1] - heights[0], heights[2] - heights[1], 0.001f );
			// Waits up to a second for the panel to reach the summed height of its rows.
			yield return GameRun.Until( () => panel.sizeDelta.y == RowsHeight( panel ), 1f, "the panel's full height" );
			Click( Find<GoButton>( Views.departureView ).gameObject );
			yield return null;
			// Money was read before embarking, so the drop must equal the ticket price from
			// journeyData.
			Assert.AreEqual( money - GameData.Static.gameData.journeyData.CostOfTicketForJourney( Journey( "LondonParis" ) ), GameRun.player.money );
			Assert.AreEqual( Game.Player.PlayerState.Travelling, GameRun.player.state );
			Assert.AreEqual( Journey( "LondonParis" ), GameRun.player.activeJourney.journey );
			CollectionAssert.AreEqual( new object[] { City( "London" ) }, left );
			Assert.IsFalse( Views.departureView.isShown );
		} finally {
			DynamicEvent.RemoveListener( "PlayerLeftCity", handler );
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator EnterWithTooMuchLuggageOpensTheLuggage() {
		try {
			// The debug command runs before exploring and sets the bolt_of_silk story variable to
			// 20, which the test uses as too much luggage.
			yield return ReadyToLeaveLondon( "SetStoryVariable bolt_of_silk 20" );
			yield return Embark( "Paris" );
			// Enter is pressed instead of GO. The departure view must close and the market and
			// luggage view open instead.
			Views.departureView.PressEnterKey();
			yield return null;
			Assert.IsFalse( Views.departureView.isShown );
			Assert.IsTrue( Views.marketAndLuggageView.isShown );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheJourneyArrivesInParisInTime() {
		try {
			yield return ReadyToLeaveLondon();
			yield return Depart( "Paris" );
			// The arrival time is captured at departure and compared with the clock's whole hours
			// on arrival.
			var arrival = GameRun.player.activeJourney.arrivalTime;
			// The wait ends once currentCity is no longer null, which this test takes as arrival.
			yield return ContinueStoriesUntil( () => GameRun.player.currentCity != null, 300f, "arrival in Paris" );
			Assert.AreEqual( City( "Paris" ), GameRun.player.currentCity );
			Assert.AreEqual( Game.Player.PlayerState.City, GameRun.player.state );
			Assert.AreEqual( arrival, Clock.currentTime.wholeHours );
			Assert.AreEqual( Journey( "LondonParis" ), GameRun.player.routeHistory.lastHistoryItem.journey );
		} finally {
			GameRun.End();
		}
	}

	/// A story on the way to Paris diverts the train to Lisbon; the trip saved then is loaded again and goes on
	/// to Lisbon.
	[UnityTest]
	public IEnumerator ADivertedJourneyGoesOnWhenItsSaveIsLoaded() {
		try {
			yield return ReadyToLeaveLondon();
			yield return Depart( "Paris" );
			// The story action switches the active journey to Lisbon with a duration of 2, and the
			// journey's name is read right after.
			GameRun.game.story.TriggerAction( "ChangeDestination", new Dictionary<string, object> { { "to", "Lisbon" }, { "duration", 2 } } );
			var diverted = GameRun.player.activeJourney.journey.name;
			Command( "SaveGame" );
			// The save is reloaded by loading the Game scene again. One frame passes, then the
			// test waits for set-up before comparing journey names.
			UnityEngine.SceneManagement.SceneManager.LoadScene( "Game" );
			yield return null;
			yield return GameRun.UntilSetUp();
			Assert.AreEqual( diverted, GameRun.player.activeJourney.journey.name );
			yield return ContinueStoriesUntil( () => GameRun.player.currentCity != null, 300f, "arrival in Lisbon" );
			Assert.AreEqual( City( "Lisbon" ), GameRun.player.currentCity );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator SailingHomeFromNewYorkCompletesTheTrip() {
		int completed = 0;
		var handler = DynamicEvent.AddListener( "GameCompleted", ( s, e ) => completed++ );
		try {
			yield return GameRun.NewTrip();
			// The completion count is read before the trip home, so an increase of exactly one can
			// be checked.
			int completions = GameRun.game.numberOfCompletions;
			yield return ReadyToLeave( "NewYork", "London" );
			yield return Depart( "London" );
			yield return ContinueStoriesUntil( () => GameRun.player.currentCity != null, 500f, "arrival in London" );
			Assert.IsTrue( GameRun.player.backInLondon );
			Assert.AreEqual( completions + 1, GameRun.game.numberOfCompletions );
			Assert.AreEqual( 1, completed );
		} finally {
			DynamicEvent.RemoveListener( "GameCompleted", handler );
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator BribingBringsTheSailingForward() {
		var bribed = new List<object>();
		var handler = DynamicEvent.AddListener( "PlayerDidBribe", ( s, e ) => bribed.Add( e.data["journey"] ) );
		try {
			yield return GameRun.NewTrip();
			yield return Explore( "NewYork" );
			var journey = Journey( "NewYorkLondon" );
			// The days and money are read before the bribe, so both changes come from it alone.
			int days = GameRun.player.DaysUntilNextSailingOf( journey );
			var money = GameRun.player.money;
			GameRun.game.globeController.SelectCity( City( "London" ) );
			FoggSpeechBubbleView bubble = null;
			FoggSpeechBubbleBribeButtonView bribe = null;
			// Each frame, if Fogg's bubble has a next button but no bribe button yet, the mouse is
			// pressed over the bubble and next is clicked. This steps through his lines until a
			// bribe offer appears, for up to 10 seconds.
			yield return GameRun.Until( () => {
				bubble = ShownFoggBubble();
				bribe = bubble != null ? Find<FoggSpeechBubbleBribeButtonView>( bubble ) : null;
				var next = bubble != null ? Find<FoggSpeechBubbleButtonView>( bubble ) : null;
				if( bribe == null && next != null ) {
					PressOn( bubble );
					Click( next.gameObject );
				}
				return bribe != null;
			}, 10f, "Fogg's offers of a bribe" );
			// The press comes before the click, as in the loop above.
			PressOn( bubble );
			Click( bribe.gameObject );
			yield return null;
			// Both the cost and the change in days follow the clicked button's days. For example,
			// a sailing 5 days off bribed by 2 days is left 3 days off.
			Assert.AreEqual( money - GameData.Static.gameData.journeyData.BribeCostAfterItemsForJourney( journey, bribe.days ), GameRun.player.money );
			Assert.AreEqual( days - bribe.days, GameRun.player.DaysUntilNextSailingOf( journey ) );
			CollectionAssert.AreEqual( new object[] { journey }, bribed );
		} finally {
			DynamicEvent.RemoveListener( "PlayerDidBribe", handler );
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator AttendingToFoggThanksRestoresHimAndUsesTheDay() {
		try {
			yield return ReadyToLeaveLondon();
			yield return Depart( "Paris" );
			Command( "SetHealth 50" );
			// Raising the menu event stands for the player's choice. With health set to 50,
			// attending leaves it at 55 and marks the day's activity as done.
			DynamicEvent.Raise( "TravelMenuAttendToFoggChosen" );
			yield return null;
			Assert.AreEqual( "Thank you, Passepartout. That is much better.", ShownFoggBubble().GetComponentInChildren<Text>().text );
			Assert.AreEqual( 55, GameRun.player.health );
			Assert.IsTrue( GameRun.player.activeJourney.performedPassDayActivity );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ConversingWithAFellowPassenger() {
		var finished = 0;
		var handler = DynamicEvent.AddListener( "PlayerFinishedConversation", ( s, e ) => finished++ );
		try {
			yield return GameRun.NewTrip();
			yield return ReadyToLeave( "NewYork", "London" );
			yield return Depart( "London" );
			// Stories are clicked through until the player is travelling and has at least one
			// passenger to talk to.
			yield return ContinueStoriesUntil( () => GameRun.player.state == Game.Player.PlayerState.Travelling
				&& GameRun.player.converseCharacterData.Count > 0, 300f, "a passenger to talk to" );
			DynamicEvent.Raise( "TravelMenuConverseChosen" );
			yield return null;
			Assert.IsTrue( Views.converseView.isShown );
			Assert.AreEqual( Game.Player.PlayerState.Conversation, GameRun.player.state );
			var view = (GameViews.Converse.ConversationView)Views.converseView;
			var options = view.optionsView.optionsContainer;
			var greeting = view.characterDialogText.text;
			// The first option must change the character's line. The last option ends the
			// conversation, returns the state to Travelling and raises the finished event once.
			Click( options.GetChild( 0 ).gameObject );
			yield return null;
			Assert.AreNotEqual( greeting, view.characterDialogText.text );
			Click( options.GetChild( options.childCount - 1 ).gameObject );
			yield return null;
			Assert.IsFalse( Views.converseView.isShown );
			Assert.AreEqual( Game.Player.PlayerState.Travelling, GameRun.player.state );
			Assert.AreEqual( 1, finished );
		} finally {
			DynamicEvent.RemoveListener( "PlayerFinishedConversation", handler );
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ReadingTheNewspaperEnRoute() {
		try {
			yield return ReadyToLeaveLondon();
			yield return Depart( "Paris" );
			// The newspaper is chosen only after the departure story has been seen and no story is
			// in progress.
			yield return ContinueStoriesUntil( () => GameRun.player.activeJourney.seenDepartureContent && !GameRun.gameController.storyIsInProgress, 60f, "the end of the departure story" );
			DynamicEvent.Raise( "TravelMenuNewspaperChosen" );
			yield return null;
			Assert.IsTrue( Views.storyView.isShown );
			Assert.AreEqual( ":read_newspaper", GameRun.game.story.state.LatestChunk.entryStitchFullName );
			// The paper's title and its headline about the next city each take the style named before them.
			StoryHeadingElement[] headings = null;
			// Waits for exactly two headings to be built. Their order here is title first, then
			// headline.
			yield return GameRun.Until( () => ( headings = UnityEngine.Object.FindObjectsOfType<StoryHeadingElement>() ).Length == 2, 10f, "the headings" );
			Assert.AreEqual( "NewspaperTitle(Clone)", headings[0].name );
			Assert.AreEqual( "THE MORNING COURIER", headings[0].textComponent.text );
			Assert.AreEqual( "NewspaperHeadline(Clone)", headings[1].name );
			StringAssert.StartsWith( "PARIS ", headings[1].textComponent.text );
		} finally {
			GameRun.End();
		}
	}

	// ---- helpers ----

	static GameData.IClock Clock { get { return GameData.Static.gameData.clock; } }

	static GameResources.MapData.ICityInfo City( string name ) {
		return GameResources.Static.mapData.cities[name];
	}

	static GameResources.MapData.IJourneyInfo Journey( string name ) {
		// A linear search over all journeys by name. It returns null when no journey has that
		// name.
		foreach( var journey in GameResources.Static.mapData.allJourneys ) {
			if( journey.name == name ) {
				return journey;
			}
		}
		return null;
	}

	static T Find<T>( object view ) where T : Component {
		// The view is cast to Component, and its children are searched, including the view's own
		// object.
		return ( (Component)view ).GetComponentInChildren<T>();
	}

	static void Click( GameObject button ) {
		button.GetComponent<Button>().onClick.Invoke();
	}

	/// The summed height of the panel's rows, which the panel grows to.
	static float RowsHeight( RectTransform panel ) {
		float height = 0f;
		// Iterating a Transform yields its direct children, and each is expected to be a
		// RectTransform.
		foreach( RectTransform row in panel ) {
			height += row.GetHeight();
		}
		return height;
	}

	/// Frames until the condition holds, reading on through each story that opens on the way.
	static IEnumerator ContinueStoriesUntil( Func<bool> condition, float seconds, string what ) {
		// Each frame, the story's continue element is clicked if present before the condition is
		// tested, so stories opening on the way do not stall the wait.
		return GameRun.Until( () => {
			var next = Find<StoryContinueElement>( Views.storyView );
			if( next != null ) {
				Click( next.gameObject );
			}
			return condition();
		}, seconds, what );
	}

	/// A new trip with London explored (after the debug command given, if any), up to the evening the boat
	/// train can be boarded.
	static IEnumerator ReadyToLeaveLondon( string command = null ) {
		yield return GameRun.NewTrip();
		if( command != null ) {
			Command( command );
		}
		// Exploring is chosen through the menu event rather than through an icon.
		DynamicEvent.Raise( "CityMenuExploreChosen" );
		yield return ContinueStoriesUntil( () => GameRun.player.storyContentSeenForExplore && GameRun.player.journeysAvailableToLeaveNow.Count > 0, 300f, "the boat train" );
	}

	/// Teleports to the city (a debug command) and explores it.
	static IEnumerator Explore( string city ) {
		Command( "TeleportTo " + city );
		DynamicEvent.Raise( "CityMenuExploreChosen" );
		yield return ContinueStoriesUntil( () => !Views.storyView.isShown && GameRun.player.state == Game.Player.PlayerState.City, 60f, "exploring " + city );
	}

	/// Explores the city and passes the days (a debug command) to the morning of the next sailing to the destination.
	static IEnumerator ReadyToLeave( string city, string destination ) {
		yield return Explore( city );
		// The journey leaving the city for the destination.
		var journey = City( city ).GetOutboundJourneyTo( City( destination ) );
		// PassTimeToDay takes an absolute day: the current day plus the days to the sailing. For
		// example, day 3 with 4 days to wait gives PassTimeToDay 7.
		Command( "PassTimeToDay " + ( (int)Clock.currentTime.days + GameRun.player.DaysUntilNextSailingOf( journey ) ) );
		yield return ContinueStoriesUntil( () => GameRun.player.journeysAvailableToLeaveNow.Contains( journey ), 300f, "the sailing to " + destination );
	}

	static void Command( string line ) {
		Opencoding.CommandHandlerSystem.CommandHandlers.HandleCommand( line );
	}

	/// The mouse pressed with the pointer over the bubble, as before a click on its button: the bubble stays.
	static void PressOn( FoggSpeechBubbleView bubble ) {
		foreach( var handler in bubble.GetComponents<IPointerEnterHandler>() ) {
			handler.OnPointerEnter( new PointerEventData( EventSystem.current ) );
		}
		// The held-mouse event is raised after the enter handlers, and the same bubble must still
		// be on show.
		DynamicEvent.Raise( Game.UserInput.Constants.kEvent_UserAnyHeldMouse_Begin );
		Assert.AreSame( bubble, ShownFoggBubble() );
	}

	/// Fogg's speech bubble on show, if any.
	static FoggSpeechBubbleView ShownFoggBubble() {
		// Returns the first shown bubble among the anchor's children. Each child is expected to
		// carry a FoggSpeechBubbleView.
		foreach( Transform bubble in ( (FoggPanelView)Views.bottomNavView.foggPanelView ).bubbleAnchor.transform ) {
			var view = bubble.GetComponent<FoggSpeechBubbleView>();
			if( view.isShown ) {
				return view;
			}
		}
		return null;
	}

	/// Picks the city on the globe and embarks from its card, which opens the departure view.
	static IEnumerator Embark( string city ) {
		GameRun.game.globeController.SelectCity( City( city ) );
		// The frame lets the info card appear for the selected city before its embark button is
		// found.
		yield return null;
		Click( Find<EmbarkCardView>( Views.infoCardView ).gameObject.FindChildWithName( "EmbarkButton" ) );
		// The frame lets the departure view open before a caller looks for GO.
		yield return null;
	}

	/// Embarks for the city and presses GO.
	static IEnumerator Depart( string city ) {
		yield return Embark( city );
		// GO is clicked on the departure view that Embark opened, and one frame follows.
		Click( Find<GoButton>( Views.departureView ).gameObject );
		yield return null;
	}
}
