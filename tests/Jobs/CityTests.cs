// The jobs of a city: exploring, reading a story and choosing, finishing a story section, the hotel, sleeping
// rough, the bank and begging, skipping an hour and its hint under the pointer, the menu icons' tint under the
// pointer and the clues a story gives. Each is driven by the button, pointer or event the UI uses, from a new trip
// past the prologue (other cities are reached with the debug command TeleportTo).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine.EventSystems;
using UnityEngine.TestTools;
using UnityEngine.UI;
using Game.Player;
using GameData;
using GameViews.Cloud;
using GameViews.Story;
using Commands = Opencoding.CommandHandlerSystem.CommandHandlers;
using Object = UnityEngine.Object;
using Time = Utils.Time;

/// <summary>
/// Drives the jobs of a city through the same button clicks, pointer handlers and events the UI
/// uses, then checks the player's state, the clock, money, health and the latest story text. Each
/// test starts with GameRun.NewTrip or CityRun.NewTripIn and waits on views with GameRun.Until.
/// Each ends in a finally that calls GameRun.End, so a failed assertion still closes the trip.
/// Heard listens to named DynamicEvents for the span of its using block and keeps only the data of
/// each event's latest raise. CityRun reads the shared clock and the latest story chunk, and clicks
/// icons, choices and continue buttons only once they are available and faded in.
/// </summary>
public class CityTests {
	[UnityTest]
	public IEnumerator ExploringTheCityPassesTimeThenOpensItsStory() {
		// The listener is added before the trip starts, so the event raised by the begin click is
		// caught. Disposal runs after the finally's GameRun.End, and it removes the listener
		// again.
		using( var heard = new Heard( "PlayerExploredCurrentCity" ) )
		try {
			yield return GameRun.NewTrip();
			// The begin icon explores the starting city. The state is asserted right after the
			// click returns, before the story view appears, so the switch to ExploreCityStory must
			// happen during the click itself.
			yield return CityRun.ClickIcon( "begin" );
			Assert.AreEqual( PlayerState.ExploreCityStory, GameRun.player.state );
			Assert.IsTrue( heard.Has( "PlayerExploredCurrentCity" ) );
			yield return CityRun.UntilStoryShown();
			// The clock is checked only once the story is shown, when the explored time has
			// already passed: day 1, 19:00.
			Assert.AreEqual( Time.ForDaysHoursAndMinutes( 1, 19, 0 ), CityRun.clock.currentTime );
			StringAssert.Contains( "guidebook", CityRun.storyText );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ChoosingAnOptionContinuesTheStoryAndPaysThePlayer() {
		using( var heard = new Heard( "PlayerMoneyChangedTo" ) )
		try {
			yield return CityRun.NewTripIn( "Paris" );
			yield return CityRun.ClickIcon( "explore" );
			yield return CityRun.UntilStoryShown();
			// Money is read with the story up and before the choice, so the difference measures
			// only what the choice pays.
			var money = GameRun.player.money;
			yield return CityRun.ClickChoice( 0 );
			StringAssert.Contains( "sealed letter", CityRun.storyText );
			Assert.AreEqual( money + MoneyValue.ForPounds( 10 ), GameRun.player.money );
			// The pounds entry of the event's data must equal the player's new total, so the event
			// carries the resulting balance and not the change.
			Assert.AreEqual( GameRun.player.money.pounds, heard.last[ "PlayerMoneyChangedTo" ][ "pounds" ] );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ContinuingAfterTheStoryReturnsToTheCity() {
		using( var heard = new Heard( "PlayerFinishedCityStory" ) )
		try {
			yield return GameRun.NewTrip();
			yield return CityRun.ClickIcon( "begin" );
			yield return CityRun.UntilStoryShown();
			yield return CityRun.ClickContinue();
			// Continue returns to the city asynchronously, so the test waits up to 30 seconds for
			// the finish event before it checks the state, saving, the explore flag and the slow
			// tick layer.
			yield return GameRun.Until( () => heard.Has( "PlayerFinishedCityStory" ), 30f, "the end of the story section" );
			Assert.AreEqual( PlayerState.City, GameRun.player.state );
			Assert.IsTrue( GameRun.game.safeToSave );
			Assert.IsTrue( GameRun.player.storyContentSeenForExplore );
			Assert.IsTrue( CityRun.clock.IsLayerActive( ClockLayer.SlowTick ) );
		} finally {
			GameRun.End();
		}
	}

	/// On the morning of a day the train to Lisbon leaves Paris, with the train known, Fogg counts the hours to it.
	[UnityTest]
	public IEnumerator OnArrivalFoggCountsTheHoursToTodaysDeparture() {
		using( var heard = new Heard( "AddFoggSpeechBubbleToQueue" ) )
		try {
			yield return GameRun.NewTrip();
			// Both debug commands run in the same frame. The test then waits for the player to
			// reach the City state.
			Commands.HandleCommand( "ExploreCity Paris" );
			Commands.HandleCommand( "TeleportTo Paris" );
			yield return GameRun.Until( () => GameRun.player.state == PlayerState.City, 30f, "arrival in Paris" );
			var journey = GameResources.Static.mapData.journeys[ "ParisLisbon" ];
			// The clock is first set to the morning of day 1, so that DaysUntilNextSailingOf
			// counts from there. The next assignment moves it to the morning of the sailing day.
			// For example, with the sailing 2 days off, the clock goes to day 3, 07:00.
			CityRun.clock.currentTime = Time.ForDaysHoursAndMinutes( 1, 7, 0 );
			CityRun.clock.currentTime = Time.ForDaysHoursAndMinutes( 1 + GameRun.player.DaysUntilNextSailingOf( journey ), 7, 0 );
			// Fogg is polled directly with the arrival context instead of arriving again, so his
			// speech reflects the moved clock.
			GameRun.player.PollFoggWithContext( FogginatorContext.ArrivingInCity );
			var hours = GameRun.player.TimeUntilNextDepartureOf( journey ).hours;
			// The expected count comes from the player's own TimeUntilNextDepartureOf, so the
			// check is on the wording and on agreement with that count, not on a fixed number.
			StringAssert.StartsWith( "We have " + hours + " hours until the next departure", (string)heard.last[ "AddFoggSpeechBubbleToQueue" ][ "string" ] );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ANightInTheHotelCostsItsPriceAndRestores() {
		try {
			yield return CityRun.NewTripIn( "Paris" );
			Commands.HandleCommand( "SetHealth 50" );
			// Health and money are captured after SetHealth, so the checks below measure only the
			// hotel night.
			var health = GameRun.player.healthInInk;
			var money = GameRun.player.money;
			// The hotel icon gets a 200-second limit instead of ClickIcon's default of 30.
			yield return CityRun.ClickIcon( "hotel", 200f );
			yield return CityRun.UntilStoryShown();
			// The night ends at 06:30 on day 2, and health in ink rises by 150.
			Assert.AreEqual( Time.ForDaysHoursAndMinutes( 2, 6, 30 ), CityRun.clock.currentTime );
			Assert.AreEqual( health + 150, GameRun.player.healthInInk );
			// The expected cost is looked up for the current city in journeyData, so the check
			// follows whatever price that city has.
			Assert.AreEqual( money - GameData.Static.gameData.journeyData.CostOfHotelInCity( GameRun.player.currentCity ), GameRun.player.money );
			StringAssert.Contains( "thin walls", CityRun.storyText );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator WithNoMoneyTheNightIsSpentSleepingRough() {
		using( var heard = new Heard( "PlayerSleptRough" ) )
		try {
			yield return CityRun.NewTripIn( "Paris" );
			// With money at zero, the sleep icon leads to sleeping rough: health in ink drops by
			// 400 and PlayerSleptRough is raised.
			Commands.HandleCommand( "SetMoney 0" );
			var health = GameRun.player.healthInInk;
			yield return CityRun.ClickIcon( "sleep", 200f );
			yield return CityRun.UntilStoryShown();
			Assert.AreEqual( health - 400, GameRun.player.healthInInk );
			Assert.IsTrue( heard.Has( "PlayerSleptRough" ) );
			StringAssert.Contains( "bench", CityRun.storyText );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheBankSendsForFundsAndPaysThemOutTheNextDay() {
		using( var heard = new Heard( "PlayerGotFundsFromBank" ) )
		try {
			yield return CityRun.NewTripIn( "Paris" );
			yield return CityRun.ClickIcon( "bank" );
			yield return CityRun.UntilStoryShown();
			// The first bank visit leaves one day to wait for the transfer.
			Assert.AreEqual( 1, GameRun.player.bankDaysToWait );
			yield return CityRun.ClickContinue();
			// A night in the hotel moves the clock to the next day, when the transfer is due.
			yield return CityRun.ClickIcon( "hotel", 200f );
			yield return CityRun.UntilStoryShown();
			yield return CityRun.ClickContinue();
			// Money is read after the hotel has been paid, so the final check counts only the
			// transfer.
			var money = GameRun.player.money;
			yield return CityRun.ClickIcon( "bank", 200f );
			yield return CityRun.UntilStoryShown();
			StringAssert.Contains( "transfer had arrived", CityRun.storyText );
			// The event's amount is in pence, and the same 50000 is added to the player's money
			// through MoneyValue.ForPence.
			Assert.AreEqual( 50000, heard.last[ "PlayerGotFundsFromBank" ][ "amount" ] );
			Assert.AreEqual( money + MoneyValue.ForPence( 50000 ), GameRun.player.money );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator WithNoBankAndNoMoneyThePlayerBegs() {
		using( var heard = new Heard( "PlayerWentBegging" ) )
		try {
			// The test relies on Lisbon having no bank, so with zero money the beg icon is the one
			// offered.
			yield return CityRun.NewTripIn( "Lisbon" );
			Commands.HandleCommand( "SetMoney 0" );
			yield return CityRun.ClickIcon( "beg" );
			// The start time is read after the click returns but before the story opens. Begging
			// must move the clock exactly 8 hours from it and leave 400 pence.
			var start = CityRun.clock.currentTime;
			yield return CityRun.UntilStoryShown();
			Assert.AreEqual( start + Time.ForHours( 8 ), CityRun.clock.currentTime );
			Assert.IsTrue( heard.Has( "PlayerWentBegging" ) );
			Assert.AreEqual( 400, GameRun.player.money.pence );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheClockButtonSkipsAnHour() {
		using( var heard = new Heard( "TappedClockAndSkipped", "PlayerSkippedClock" ) )
		try {
			yield return CityRun.NewTripIn( "Paris" );
			// The target is one hour after the time before the tap.
			var target = CityRun.clock.currentTime + Time.ForHours( 1 );
			// The first ClockUpdater's button is invoked directly. The tap event fires during the
			// invoke, and the ClockTapSkip layer's completion time is already set to the target.
			Object.FindObjectsOfType<GameViews.ClockUpdater>()[ 0 ].clockView.button.onClick.Invoke();
			Assert.IsTrue( heard.Has( "TappedClockAndSkipped" ) );
			Assert.AreEqual( target, CityRun.clock.LayerCompletionTime( ClockLayer.ClockTapSkip ) );
			yield return GameRun.Until( () => heard.Has( "PlayerSkippedClock" ), 10f, "the skip" );
			// Only the hours are compared once the skip has finished.
			Assert.AreEqual( target.hours, CityRun.clock.currentTime.hours );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ThePointerOnTheClockShowsTheHourHint() {
		try {
			yield return CityRun.NewTripIn( "Paris" );
			var button = Object.FindObjectsOfType<GameViews.ClockUpdater>()[ 0 ].clockView.button.gameObject;
			var hint = Object.FindObjectsOfType<TimeFastForwardShowHideController>()[ 0 ];
			// Every enter handler on the button is called, as the event system would call them on
			// a pointer entering. The hint must show at once, and the exit handlers must hide it
			// at once.
			foreach( var handler in button.GetComponents<IPointerEnterHandler>() ) {
				handler.OnPointerEnter( new PointerEventData( EventSystem.current ) );
			}
			Assert.IsTrue( hint.isShown );
			foreach( var handler in button.GetComponents<IPointerExitHandler>() ) {
				handler.OnPointerExit( new PointerEventData( EventSystem.current ) );
			}
			Assert.IsFalse( hint.isShown );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ThePointerOnACityIconLightsItUp() {
		try {
			yield return GameRun.NewTrip();
			Icon icon = null;
			// Any available icon whose fade is past 0.9 is taken. The assignment inside the lambda
			// keeps the found icon for use after the wait.
			yield return GameRun.Until( () => ( icon = Object.FindObjectsOfType<Icon>().FirstOrDefault( i => i.available && i.fadeAlpha > 0.9f ) ) != null, 30f, "an icon" );
			foreach( var handler in icon.GetComponents<IPointerEnterHandler>() ) {
				handler.OnPointerEnter( new PointerEventData( EventSystem.current ) );
			}
			// The hover tint tween must reach exactly 1 within one second.
			yield return GameRun.Until( () => icon.hoverColorIntensityTween.currentValue == 1f, 1f, "the icon's hover tint" );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator AClueInTheStoryShowsItsJourney() {
		using( var heard = new Heard( "PlayerReceivedClue" ) )
		try {
			yield return GameRun.NewTrip();
			var journey = GameResources.Static.mapData.journeys[ "ParisLisbon" ];
			// The Paris–Lisbon journey starts hidden, so seeing it after the story shows that the
			// clue revealed it.
			Assert.IsFalse( GameRun.player.visibleJourneysWorldwide.Contains( journey ) );
			yield return CityRun.ClickIcon( "begin" );
			yield return CityRun.UntilStoryShown();
			// The clue object is taken from the data of the last PlayerReceivedClue event.
			var clue = (GameData.Clues.Clue)heard.last[ "PlayerReceivedClue" ][ "clue" ];
			Assert.IsTrue( clue.AppliesToJourney( journey ) );
			Assert.IsTrue( GameRun.player.visibleJourneysWorldwide.Contains( journey ) );
			yield return CityRun.ClickContinue();
			yield return GameRun.Until( () => GameRun.player.state == PlayerState.City, 30f, "the end of the story section" );
			// The clue's source person is checked only after the section ends and the player is
			// back in the city.
			Assert.IsNotNull( clue.sourcePersonName );
		} finally {
			GameRun.End();
		}
	}

	/// Carrying silk, which sells well in New York, gives one clue that it sells there, and not again once told.
	[UnityTest]
	public IEnumerator ASellingClueNamesTheCarriedItemOnce() {
		try {
			yield return GameRun.NewTrip();
			var silk = GameResources.Static.itemData.items[ "bolt_of_silk" ];
			var newYork = GameResources.Static.mapData.cities[ "NewYork" ];
			// Silk is given to the player before New York's clues are asked for.
			GameRun.player.ObtainItem( silk, 1 );
			var clueGeneration = (ClueGeneration)GameData.Static.clueGeneration;
			// The third argument is the set of clues already given. With null, one selling clue
			// naming the silk is expected.
			var clues = clueGeneration.ClueForCityOfType( newYork, GameData.Clues.Clue.ClueType.DataCityMarketCanSellForGoodMoney, null );
			Assert.AreEqual( GameData.Clues.Clue.ClueType.DataCityMarketCanSellForGoodMoney, clues.Single().clueType );
			Assert.AreSame( silk, clues.Single().item );
			// When the clues just returned are passed as already given, none come back, so the
			// clue is not repeated.
			CollectionAssert.IsEmpty( clueGeneration.ClueForCityOfType( newYork, GameData.Clues.Clue.ClueType.DataCityMarketCanSellForGoodMoney, clues ) );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ARevealStartedWhenTheLastOneCompletesRunsToItsEnd() {
		try {
			yield return GameRun.NewTrip();
			var reveal = GameRun.game.globeController.journeyRevealController;
			bool done = false;
			// The first reveal runs with only London explored. Paris is added inside its
			// completion callback.
			GameRun.player.exploredCityNames = new List<string> { "London" };
			// The second reveal is started from within the first one's completion callback. done
			// turns true only when that second reveal completes.
			reveal.DemonstrateAnyNewJourneysThen( () => {
				GameRun.player.exploredCityNames = new List<string> { "London", "Paris" };
				reveal.DemonstrateAnyNewJourneysThen( () => done = true );
			} );
			yield return GameRun.Until( () => done, 60f, "the second reveal" );
			// Once both reveals have finished, no route demonstration is active and the globe
			// camera takes user input again.
			Assert.IsFalse( reveal.routeDemonstrationIsActive );
			Assert.IsTrue( GameRun.game.globeCameraControls.userInteractionEnabled );
		} finally {
			GameRun.End();
		}
	}

	/// The game's events of those names heard while it lives, with the data each last carried.
	sealed class Heard : IDisposable {
		/// <summary>
		/// Maps each event name to the data of its most recent raise. A later raise overwrites the
		/// earlier data.
		/// </summary>
		public readonly Dictionary<string, IDictionary<string, object>> last = new Dictionary<string, IDictionary<string, object>>();
		/// <summary>
		/// The name and handler pairs are kept so that Dispose removes exactly the listeners this
		/// instance added.
		/// </summary>
		readonly List<KeyValuePair<string, EventHandler<DynamicEvent.Args>>> _handlers = new List<KeyValuePair<string, EventHandler<DynamicEvent.Args>>>();

		public Heard( params string[] names ) {
			foreach( var name in names ) {
				// A per-iteration copy, so each handler writes under its own name.
				string n = name;
				// AddListener returns the handler that RemoveListener needs later.
				_handlers.Add( new KeyValuePair<string, EventHandler<DynamicEvent.Args>>( n, DynamicEvent.AddListener( n, ( s, a ) => last[ n ] = a.data ) ) );
			}
		}

		/// <summary>
		/// True once the event has been raised at least once since construction.
		/// </summary>
		public bool Has( string name ) {
			return last.ContainsKey( name );
		}

		/// <summary>
		/// Removes the listeners but keeps last, so the data heard can still be read.
		/// </summary>
		public void Dispose() {
			foreach( var handler in _handlers ) {
				DynamicEvent.RemoveListener( handler.Key, handler.Value );
			}
		}
	}
}

/// Reaches a city and finds and clicks the game's own buttons, as a player would.
static class CityRun {
	/// <summary>
	/// The shared mutable clock, which tests both read and set directly.
	/// </summary>
	public static IMutableClock clock { get { return GameData.Static.clock; } }

	public static string storyText {
		// Joins the content items of the latest chunk only. Text from earlier chunks is left out,
		// so assertions see just the most recent section.
		get { return string.Join( "", Game.Static.story.state.LatestChunk.Content.Select( o => o.ToString() ) ); }
	}

	/// A new trip, then the debug command TeleportTo that city.
	public static IEnumerator NewTripIn( string city ) {
		yield return GameRun.NewTrip();
		Commands.HandleCommand( "TeleportTo " + city );
		// Waits until the city name matches and the state is City, for up to 30 seconds.
		yield return GameRun.Until( () => GameRun.player.currentCity.name == city && GameRun.player.state == PlayerState.City, 30f, "arrival in " + city );
	}

	public static IEnumerator UntilStoryShown( float seconds = 60f ) {
		// The story view must be both shown and holding a story.
		yield return GameRun.Until( () => GameViews.Static.storyView.isShown && GameViews.Static.storyView.hasStory, seconds, "the story" );
	}

	/// Clicks the city menu icon of that name once it has faded in.
	public static IEnumerator ClickIcon( string name, float seconds = 30f ) {
		Icon icon = null;
		// Icons are searched afresh each frame. An icon without iconData is skipped before its
		// name is compared.
		yield return GameRun.Until( () => ( icon = Object.FindObjectsOfType<Icon>().FirstOrDefault( i => i.iconData != null && i.iconData.name == name && i.available && i.fadeAlpha > 0.9f ) ) != null, seconds, "the " + name + " icon" );
		// The click invokes onClick directly, without going through the pointer.
		icon.GetComponent<Button>().onClick.Invoke();
	}

	/// Clicks a choice of the story once its words have faded in.
	public static IEnumerator ClickChoice( int index ) {
		StoryChoiceElement choice = null;
		// A choice counts as ready once its sentence alpha passes 0.8.
		yield return GameRun.Until( () => ( choice = Object.FindObjectsOfType<StoryChoiceElement>().FirstOrDefault( c => c.choiceIndex == index && c.sentenceElement.alpha > 0.8f ) ) != null, 60f, "choice " + index );
		choice.GetComponent<Button>().onClick.Invoke();
	}

	/// Clicks the continue button at the end of a story section once it has faded in.
	public static IEnumerator ClickContinue() {
		StoryContinueElement button = null;
		// The first continue element whose alpha passes 0.8 is clicked.
		yield return GameRun.Until( () => ( button = Object.FindObjectsOfType<StoryContinueElement>().FirstOrDefault( b => b.alpha > 0.8f ) ) != null, 60f, "the continue button" );
		button.GetComponent<Button>().onClick.Invoke();
	}
}
