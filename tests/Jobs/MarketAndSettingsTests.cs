// The market, the luggage and the menus around the globe: each job driven the way its button, key or event
// drives it, from a trip past the prologue (in Paris where London's free market won't do).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using UnityEngine.UI;
using Game.Luggage;
using GameData;
using GameViews.Item;
using GameViews.Luggage;
using GameViews.Market;
using Opencoding.CommandHandlerSystem;
using Object = UnityEngine.Object;

/// <summary>
/// Each test begins a fresh trip through GameRun.NewTrip and calls GameRun.End in a finally block,
/// so the Game scene is unloaded and the time scale reset even when an assertion fails partway
/// through.
/// </summary>
public class MarketAndSettingsTests {
	/// <summary>
	/// Cast to the concrete view so tests can reach isShown, mode, luggageView and cursorItemSlot;
	/// the cast throws InvalidCastException if the registered view is of another type.
	/// </summary>
	static MarketAndLuggageView marketView { get { return (MarketAndLuggageView)GameViews.Static.marketAndLuggageView; } }

	/// A trip teleported to Paris with the market open, as the market icon opens it.
	static IEnumerator OpenMarketInParis() {
		yield return GameRun.NewTrip();
		// Moves the player with the debug command instead of travelling, so the market opened next
		// is the Paris one with real prices.
		CommandHandlers.HandleCommand( "TeleportTo Paris" );
		DynamicEvent.Raise( "CityMenuMarketChosen" );
		// Both must hold: the view being shown is not enough, since the offered items appear as
		// MarketItemView objects that are created separately and counted here.
		yield return GameRun.Until( () => marketView.isShown && Object.FindObjectsOfType<MarketItemView>().Length > 0, 5f, "the market" );
		// One more frame after the views first appear, before callers read their items and
		// positions.
		yield return null;
	}

	/// What the mouse does with a one-block item: press on it, carry it over a suitcase to a place, let go.
	static void DropOnSuitcase( ItemView itemView, SuitcaseView suitcaseView, SuitcasePosition at ) {
		// Hold is non-public and called by reflection; if it is renamed, GetMethod returns null
		// and Invoke throws a NullReferenceException rather than failing an assertion.
		typeof( ItemView ).GetMethod( "Hold", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( itemView, null );
		// The cursor slot is placed over the wanted cell and the suitcase is marked hovered before
		// Release, because the tests then assert that the item landed at exactly that position.
		marketView.cursorItemSlot.transform.position = suitcaseView.itemContainer.SuitcasePositionToWorldPosition( at );
		marketView.luggageView.hoveredSuitcaseView = suitcaseView;
		itemView.Release();
	}

	/// The view of the item in the player's luggage, if it shows.
	static InventoryItemView InventoryViewOf( GameResources.Items.IItem item ) {
		// Items are compared by reference, because == on an interface type is reference equality;
		// the result is null when no active view shows the item.
		return Object.FindObjectsOfType<InventoryItemView>().FirstOrDefault( v => v.item == item );
	}

	/// Counts the raises of the named events while a test runs.
	class Heard : IDisposable {
		/// <summary>
		/// One listener delegate per event name, kept so that Dispose can remove exactly the
		/// delegate that was added.
		/// </summary>
		readonly Dictionary<string, EventHandler<DynamicEvent.Args>> _handlers = new Dictionary<string, EventHandler<DynamicEvent.Args>>();
		readonly Dictionary<string, int> _counts = new Dictionary<string, int>();
		public Heard( params string[] names ) {
			foreach( var name in names ) {
				_counts[name] = 0;
				// Each listener captures its own copy of the name, so each handler bumps only its
				// own counter.
				var eventName = name;
				_handlers[name] = DynamicEvent.AddListener( name, ( s, a ) => _counts[eventName]++ );
			}
		}
		/// <summary>
		/// Reading a name that was not passed to the constructor throws KeyNotFoundException
		/// instead of returning zero.
		/// </summary>
		public int this[string name] { get { return _counts[name]; } }
		public void Dispose() {
			foreach( var pair in _handlers ) {
				DynamicEvent.RemoveListener( pair.Key, pair.Value );
			}
		}
	}

	[UnityTest]
	public IEnumerator BuyingDropsTheItemIntoASuitcaseAndPays() {
		try {
			yield return OpenMarketInParis();
			var offered = Object.FindObjectsOfType<MarketItemView>();
			// A one-block item is required because DropOnSuitcase fills a single cell, and an item
			// not already carried makes the later quantity check exactly 1. First throws if no
			// offered item fits.
			var bought = offered.First( v => v.item.stats.size == 1 && GameRun.player.CarriedQuantityOfItem( v.item ) == 0 );
			var item = bought.item;
			// The price comes from the city's market entry for the same item, so the test does not
			// depend on a particular item's cost.
			var price = GameRun.player.marketForCurrentCity.items.First( m => m.item == item ).price;
			var before = GameRun.player.money;
			using( var heard = new Heard( "PlayerInventoryModified" ) ) {
				// Into a free place of the case the trip started with.
				DropOnSuitcase( bought, marketView.luggageView.suitcases[0], new SuitcasePosition( 3, 1 ) );
				// Checked before any frame passes, so the inventory event must be raised
				// synchronously during the drop.
				Assert.AreEqual( 1, heard["PlayerInventoryModified"] );
			}
			yield return null;
			Assert.AreEqual( before - price, GameRun.player.money );
			Assert.AreEqual( 1, GameRun.player.CarriedQuantityOfItem( item ) );
			// The player has a single suitcase at the start of a trip, so Single finds it, and the
			// item must sit at the cell it was dropped on.
			Assert.AreEqual( new SuitcasePosition( 3, 1 ), GameRun.player.suitcases.Single().contents.Single( c => c.item == item ).position );
			// The bought item leaves the market: for example, 6 offered views become 5.
			Assert.AreEqual( offered.Length - 1, Object.FindObjectsOfType<MarketItemView>().Length );
			Assert.IsNotNull( InventoryViewOf( item ) );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator LondonsOutfittersPackAFreeItemIntoTheCaseTheTripStartedWith() {
		try {
			yield return GameRun.NewTrip();
			// Reaches the outfitters as a player does: begin, wait for the story, continue, then
			// the pack icon.
			yield return CityRun.ClickIcon( "begin" );
			yield return CityRun.UntilStoryShown();
			yield return CityRun.ClickContinue();
			yield return CityRun.ClickIcon( "pack" );
			yield return GameRun.Until( () => marketView.isShown && Object.FindObjectsOfType<MarketItemView>().Length > 0, 5f, "the outfitters" );
			yield return null;
			var offered = Object.FindObjectsOfType<MarketItemView>().First();
			var item = offered.item;
			var before = GameRun.player.money;
			DropOnSuitcase( offered, marketView.luggageView.suitcases[0], new SuitcasePosition( 3, 1 ) );
			yield return null;
			// Money is unchanged, so the outfitters' item costs nothing.
			Assert.AreEqual( before, GameRun.player.money );
			Assert.AreEqual( 1, GameRun.player.CarriedQuantityOfItem( item ) );
			// Looks the item up by its cell rather than by item, which also proves that nothing
			// else occupies (3,1).
			Assert.AreSame( item, GameRun.player.suitcases.Single().contents.Single( c => c.position == new SuitcasePosition( 3, 1 ) ).item );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator SellingTakesTheItemOutAndPays() {
		try {
			yield return GameRun.NewTrip();
			CommandHandlers.HandleCommand( "TeleportTo Paris" );
			var silk = GameResources.Static.itemData.items["bolt_of_silk"];
			// Put straight into the luggage, without buying it, so the sale can be tested on its
			// own.
			GameRun.player.ObtainItem( silk, 1 );
			DynamicEvent.Raise( "CityMenuMarketChosen" );
			yield return GameRun.Until( () => InventoryViewOf( silk ) != null, 5f, "the silk in its suitcase" );
			yield return null;
			// Read before selling, from the same markets data the sale uses.
			var salePrice = GameData.Static.markets.SalePriceOfItemInCity( silk, GameRun.player.currentCity );
			var before = GameRun.player.money;
			// Let go away from every suitcase: sold.
			typeof( InventoryItemView ).GetMethod( "SellOrDropItem", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( InventoryViewOf( silk ), null );
			yield return null;
			// A zero price would let the money check pass without any payment, so the price is
			// required to be positive first.
			Assert.Greater( salePrice.pence, 0 );
			Assert.AreEqual( before + salePrice, GameRun.player.money );
			Assert.AreEqual( 0, GameRun.player.CarriedQuantityOfItem( silk ) );
			Assert.IsFalse( GameRun.player.suitcases.Any( s => s.contents.Any( c => c.item == silk ) ) );
			Assert.IsNull( InventoryViewOf( silk ) );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ClosingTheMarketLeavesIt() {
		try {
			yield return OpenMarketInParis();
			var clock = GameData.Static.gameData.clock;
			// The market's clock layer runs only while the market is open; the later check shows
			// that closing the market stops it.
			Assert.IsTrue( clock.IsLayerActive( ClockLayer.MarketTick ) );
			using( var heard = new Heard( "PlayerLeftMarket", "VisitedFirstMarket" ) ) {
				Button( marketView.gameObject, "CloseButton" ).onClick.Invoke();
				// Both events are counted right after the click, so closing raises them
				// synchronously.
				Assert.AreEqual( 1, heard["PlayerLeftMarket"] );
				Assert.AreEqual( 1, heard["VisitedFirstMarket"] );
			}
			Assert.IsFalse( marketView.isShown );
			Assert.IsFalse( clock.IsLayerActive( ClockLayer.MarketTick ) );
			// WaitForSeconds uses scaled time, unlike GameRun.Until, so this wait would never
			// finish if the game's time scale were zero.
			yield return new WaitForSeconds( 1f );
			Assert.AreEqual( 0, Object.FindObjectsOfType<MarketItemView>().Length );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator PackingMovesAnItemAndClosingLeaves() {
		try {
			yield return GameRun.NewTrip();
			CommandHandlers.HandleCommand( "TeleportTo Paris" );
			var hat = GameResources.Static.itemData.items["top_hat"];
			GameRun.player.ObtainItem( hat, 1 );
			// Opens the luggage the way the departure view asks for it: the same view in Luggage
			// mode, with no market items and only the player's one case.
			DynamicEvent.Raise( "DepartureViewControllerRequestedOpenLuggage" );
			yield return GameRun.Until( () => InventoryViewOf( hat ) != null, 5f, "the hat in its suitcase" );
			yield return null;
			Assert.AreEqual( MarketAndLuggageViewMode.Luggage, marketView.mode );
			Assert.AreEqual( 0, Object.FindObjectsOfType<MarketItemView>().Length );
			Assert.AreEqual( 1, marketView.luggageView.suitcases.Count );

			DropOnSuitcase( InventoryViewOf( hat ), marketView.luggageView.suitcases[0], new SuitcasePosition( 3, 1 ) );
			// Asserted with no frame in between, so a move within the same suitcase is applied
			// during Release.
			Assert.AreEqual( new SuitcasePosition( 3, 1 ), GameRun.player.suitcases.Single().contents.Single( c => c.item == hat ).position );
			using( var heard = new Heard( "PlayerLeftMarket" ) ) {
				Button( marketView.gameObject, "CloseButton" ).onClick.Invoke();
				Assert.AreEqual( 1, heard["PlayerLeftMarket"] );
			}
			Assert.IsFalse( marketView.isShown );
			yield return new WaitForSeconds( 1f );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator MovingAnItemOntoTheSpareSuitcaseBuysIt() {
		try {
			yield return GameRun.NewTrip();
			CommandHandlers.HandleCommand( "TeleportTo Paris" );
			var hat = GameResources.Static.itemData.items["top_hat"];
			GameRun.player.ObtainItem( hat, 1 );
			DynamicEvent.Raise( "CityMenuMarketChosen" );
			yield return GameRun.Until( () => InventoryViewOf( hat ) != null, 5f, "the hat in its suitcase" );
			yield return null;
			// The cost of an extra suitcase in this city; dropping onto the spare case is expected
			// to charge exactly this amount.
			var casePrice = GameData.Static.markets.PriceOfSuitcaseInMarket( GameRun.player.currentCity );
			var before = GameRun.player.money;
			// The spare case is the luggage view's ghost suitcase, which stands for a case the
			// player can buy.
			var spare = marketView.luggageView.ghostSuitcase;
			DropOnSuitcase( InventoryViewOf( hat ), spare, new SuitcasePosition( 0, 1 ) );
			yield return null;
			Assert.AreEqual( before - casePrice, GameRun.player.money );
			Assert.AreEqual( 2, GameRun.player.suitcases.Count );
			Assert.AreSame( hat, GameRun.player.suitcases[1].contents.Single().item );
			// After the purchase the dropped-on view becomes a real suitcase and a new ghost view
			// replaces it, which the next assertion checks.
			Assert.IsFalse( spare.ghost );
			Assert.AreNotSame( spare, marketView.luggageView.ghostSuitcase );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ClickingTheSecondSuitcaseScrollsTheRowToIt() {
		try {
			yield return OpenMarketInParis();
			var content = marketView.luggageView.positionTween.content;
			var second = marketView.luggageView.suitcases[1];
			// The row scrolls by moving its content opposite to the suitcase: a second case at
			// local x 400 means a content x of -400.
			var target = -second.rectTransform.localPosition.x;
			// Guards against a trivial pass in which the row already shows the second case.
			Assert.AreNotEqual( target, content.localPosition.x );
			// Every component on the case that handles clicks receives the click, as the event
			// system would deliver it to that object.
			foreach( var handler in second.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>() ) {
				handler.OnPointerClick( new UnityEngine.EventSystems.PointerEventData( UnityEngine.EventSystems.EventSystem.current ) );
			}
			// Exact float equality, so the scroll tween has to end precisely on the target.
			yield return GameRun.Until( () => content.localPosition.x == target, 2f, "the row scrolled to the second suitcase" );
		} finally {
			GameRun.End();
		}
	}

	static GameViews.Settings.SettingsView settingsView { get { return (GameViews.Settings.SettingsView)GameViews.Static.settingsView; } }

	/// A trip with the game menu opened by its cog.
	static IEnumerator OpenSettings() {
		yield return GameRun.NewTrip();
		// The cog has to be on show before the test clicks it.
		Assert.IsTrue( settingsView.showSettingsCog );
		Button( settingsView.gameObject, "SettingsCog" ).onClick.Invoke();
		yield return null;
	}

	/// The settings slider of that row.
	static Slider SettingsSlider( string row ) {
		// GameObject.Find only sees active objects by name; a missing row gives null and a
		// NullReferenceException here.
		return GameObject.Find( row ).FindChildWithName( "Slider" ).GetComponent<Slider>();
	}

	[UnityTest]
	public IEnumerator TheCogOpensTheSettingsAndEscapeClosesThem() {
		try {
			yield return OpenSettings();
			Assert.IsTrue( settingsView.isShown );
			yield return new WaitForSeconds( 2f );
			var audio = Game.Static.gameAudio;
			// While the menu is open the listener volume fades to the audio's
			// fadeOutVolumeProportion, within 0.01, after two seconds.
			Assert.AreEqual( audio.fadeOutVolumeProportion, AudioListener.volume, 0.01f );
			// Escape is pressed through the private handler of the scene's one KeyboardControls;
			// Single fails if there are none or several.
			typeof( KeyboardControls ).GetMethod( "PressEscape", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( Object.FindObjectsOfType<KeyboardControls>().Single(), null );
			Assert.IsFalse( settingsView.isShown );
			yield return new WaitForSeconds( 2f );
			// Closing the menu fades the volume back to full.
			Assert.AreEqual( 1f, AudioListener.volume, 0.01f );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheCreditsButtonShowsTheCreditsAndTheirButtonClosesThem() {
		try {
			yield return OpenSettings();
			Button( settingsView.gameObject, "CreditsButton" ).onClick.Invoke();
			var credits = GameViews.Static.creditsView;
			Assert.IsTrue( credits.isShown );
			yield return new WaitForSeconds( 2f );
			Assert.IsTrue( credits.isFullyVisible );
			// The credits are found by object name from the scene root, not under the settings
			// view.
			Button( GameObject.Find( "CreditsView" ), "CloseButton" ).onClick.Invoke();
			Assert.IsFalse( credits.isShown );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheVolumeSliderSetsTheVolume() {
		try {
			yield return OpenSettings();
			// The menu is closed and the fade allowed to finish first, so the listener volume
			// measured next reflects the slider rather than the menu's fade-out.
			Button( settingsView.gameObject, "CloseButton" ).onClick.Invoke();
			yield return new WaitForSeconds( 2f );
			SettingsSlider( "VolumeSlider" ).value = 0.5f;
			Assert.AreEqual( 0.5f, PlayerPrefs.GetFloat( Game.Audio.GameAudio.kAudioVolumePlayerPrefName ) );
			Assert.AreEqual( 0.5f, AudioListener.volume, 0.01f );
		} finally {
			// Preferences and the listener volume persist across tests, so both are set back to
			// full here.
			PlayerPrefs.SetFloat( Game.Audio.GameAudio.kAudioVolumePlayerPrefName, 1f );
			AudioListener.volume = 1f;
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheTextSpeedSliderSetsTheStorySpeed() {
		try {
			yield return OpenSettings();
			SettingsSlider( "TextSpeedSlider" ).value = 1.5f;
			Assert.AreEqual( 1.5f, Object.FindObjectsOfType<GameViews.Story.StoryViewContents>().Single().textSpeedMultiplier );
		} finally {
			PlayerPrefs.SetFloat( GameViews.Settings.Impl.TextSpeedSlider.kTextSpeedPlayerPrefName, 1f );
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheScrollSensitivitySliderSetsTheSensitivity() {
		try {
			yield return OpenSettings();
			// 1.237 is stored rounded to two decimals (1.24) but shown with one decimal ("1.2").
			SettingsSlider( "ScrollSensitivitySlider" ).value = 1.237f;
			Assert.AreEqual( 1.24f, GameViews.Settings.PlayerPrefsReader.scrollSensitivity );
			Assert.AreEqual( "1.2", GameObject.Find( "ScrollSensitivitySlider" ).FindChildWithName( "ValueText" ).GetComponent<Text>().text );
		} finally {
			// Restores the sensitivity so later tests start at the default of 1.
			GameViews.Settings.PlayerPrefsReader.scrollSensitivity = 1f;
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheVolumeIsRememberedInTheNextRun() {
		try {
			yield return OpenSettings();
			SettingsSlider( "VolumeSlider" ).value = 0.4f;
			// The engine quits, then the next run reads the player's preferences from their file.
			Application.Quit();
			GameRun.End();
			yield return null;
			// Clearing the held values means the 0.4 read after reopening must come from what was
			// saved, not from memory.
			typeof( PlayerPrefs ).GetField( "s_Values", BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, null );
			yield return OpenSettings();
			Assert.AreEqual( 0.4f, SettingsSlider( "VolumeSlider" ).value );
		} finally {
			// The quit request stays set after Application.Quit; it is cleared so later tests do
			// not run with a quit pending.
			EngineLoop.quitRequested = false;
			PlayerPrefs.SetFloat( Game.Audio.GameAudio.kAudioVolumePlayerPrefName, 1f );
			AudioListener.volume = 1f;
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheQuitItemEndsTheProgram() {
		try {
			yield return OpenSettings();
			Button( settingsView.gameObject, "QuitButton" ).onClick.Invoke();
			Assert.IsTrue( EngineLoop.quitRequested );
		} finally {
			EngineLoop.quitRequested = false;
			GameRun.End();
		}
	}

	/// The graphics panel opened from the game menu.
	static GameObject OpenGraphics() {
		Button( settingsView.gameObject, "GraphicsButton" ).onClick.Invoke();
		// Exactly one subview is expected to be open after the click; Single fails otherwise.
		return settingsView.subviews.Single().gameObject;
	}

	[UnityTest]
	public IEnumerator TheGraphicsPanelAppliesItsSettings() {
		try {
			yield return OpenSettings();
			var panel = OpenGraphics();
			Button( panel, "PreviousResolutionButton" ).onClick.Invoke();
			Button( panel, "VSyncButton" ).onClick.Invoke();
			// The value text shows the pending choice before Apply, one step back from the 1920 x
			// 1080 the tests reset to.
			Assert.AreEqual( "1600 x 900 @ 60Hz", GameObject.Find( "ResolutionSetting" ).FindChildWithName( "ValueText" ).GetComponent<Text>().text );
			using( var heard = new Heard( "GraphicsSettingsChanged" ) ) {
				Button( panel, "ApplyButton" ).onClick.Invoke();
				Assert.AreEqual( 1, heard["GraphicsSettingsChanged"] );
			}
			// Only after Apply do the screen and quality settings change.
			Assert.AreEqual( 1600, Screen.currentResolution.width );
			Assert.AreEqual( 0, QualitySettings.vSyncCount );
			Button( panel, "FullScreenButton" ).onClick.Invoke();
			Button( panel, "ApplyButton" ).onClick.Invoke();
			Assert.IsFalse( Screen.fullScreen );
		} finally {
			// Puts back the 1920 x 1080 full-screen, vsync-on state that this test's expected text
			// and the next test's 1920 check both assume.
			Screen.SetResolution( 1920, 1080, true, 60 );
			QualitySettings.vSyncCount = 1;
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator BackDropsTheGraphicsChanges() {
		try {
			yield return OpenSettings();
			var panel = OpenGraphics();
			Button( panel, "PreviousResolutionButton" ).onClick.Invoke();
			// Closing the panel drops the pending change, so applying from the reopened panel
			// keeps 1920.
			Button( panel, "CloseButton" ).onClick.Invoke();
			Assert.IsFalse( panel.GetComponent<GameViews.Settings.Impl.SettingsSubview>().isShown );
			Button( OpenGraphics(), "ApplyButton" ).onClick.Invoke();
			Assert.AreEqual( 1920, Screen.currentResolution.width );
		} finally {
			Screen.SetResolution( 1920, 1080, true, 60 );
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheOverviewShowsTheTripStatisticByStatistic() {
		try {
			yield return GameRun.NewTrip();
			CommandHandlers.HandleCommand( "TeleportTo Paris" );
			Button( GameObject.Find( "OverviewView" ), "OverviewButton" ).onClick.Invoke();
			var overview = (GameViews.Overview.OverviewView)GameViews.Static.overviewView;
			Assert.IsTrue( overview.isShown );
			// Opened from its button, the overview is in Share mode and hides the clock.
			Assert.AreEqual( GameViews.Overview.OverviewView.OverviewViewMode.Share, overview.mode );
			Assert.IsFalse( GameViews.Static.clockView.isShown );
			GameViews.Overview.OverviewStatistic first = null;
			// Statistics appear one at a time: the wait holds until there is a single one and it
			// has finished appearing.
			yield return GameRun.Until( () => ( first = Object.FindObjectsOfType<GameViews.Overview.OverviewStatistic>().SingleOrDefault() ) != null && first.fullyShown, 5f, "the first statistic" );
			Assert.AreEqual( "1 day", first.text.text );
			// Clicking a statistic replaces it with the next one, checked after two seconds.
			first.GetComponent<Button>().onClick.Invoke();
			yield return new WaitForSeconds( 2f );
			Assert.AreEqual( "1 city visited", Object.FindObjectsOfType<GameViews.Overview.OverviewStatistic>().Single().text.text );
			// Its close button asks the game to close it, which brings the clock back.
			Button( overview.gameObject, "CloseButton" ).onClick.Invoke();
			Assert.IsFalse( overview.isShown );
			Assert.IsTrue( GameViews.Static.clockView.isShown );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheScreenshotButtonShowsAPicture() {
		try {
			yield return GameRun.NewTrip();
			var screenshotView = (GameViews.Screenshot.ScreenshotView)GameViews.Static.screenshotView;
			Assert.IsTrue( screenshotView.showScreenshotButton );
			Button( screenshotView.gameObject, "ScreenshotButton" ).onClick.Invoke();
			yield return null;
			Assert.IsTrue( screenshotView.isShown );
			Assert.IsNotNull( screenshotView.screenshotImage.sprite );
			// Real time, so the wait lasts the display duration plus one second whatever the
			// game's time scale.
			yield return new WaitForSecondsRealtime( screenshotView.displayDuration + 1f );
			Assert.IsFalse( screenshotView.isShown );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator TheCameraButtonsZoomAndFocusOnThePlayer() {
		try {
			yield return GameRun.NewTrip();
			var camera = Game.Static.globeCameraControls;
			var controls = GameObject.Find( "CameraControlsView" );
			float start = camera.distanceFromSurface;
			using( var heard = new Heard( "UserInteractedWithGlobeCamera" ) ) {
				Button( controls, "Zoom Out Button" ).onClick.Invoke();
				Assert.AreEqual( 1, heard["UserInteractedWithGlobeCamera"] );
			}
			yield return new WaitForSeconds( 3f );
			float zoomedOut = camera.distanceFromSurface;
			Assert.Greater( zoomedOut, start );
			// Zooming by hand leaves the camera with no target object.
			Assert.IsNull( camera.targetObject );
			Button( controls, "Zoom In Button" ).onClick.Invoke();
			yield return new WaitForSeconds( 3f );
			Assert.Less( camera.distanceFromSurface, zoomedOut );
			Button( controls, "Focus On Player Button" ).onClick.Invoke();
			yield return null;
			// The trip starts in London, so focusing on the player targets London in Zoomed mode.
			Assert.AreEqual( "London", camera.targetObject.name );
			Assert.AreEqual( Game.GlobeCameraControls.Mode.Zoomed, camera.mode );
		} finally {
			GameRun.End();
		}
	}

	/// The button of that name anywhere under the object.
	static Button Button( GameObject under, string name ) {
		// Searches depth first in child order and returns the first match; the root object itself
		// is never checked.
		foreach( Transform child in under.transform ) {
			// A child with the right name but no Button yields null, so the search moves on to the
			// next sibling without looking inside that child.
			var found = child.name == name ? child.GetComponent<Button>() : Button( child.gameObject, name );
			if( found != null ) {
				return found;
			}
		}
		// Null when nothing matches; callers then throw a NullReferenceException on onClick.
		return null;
	}
}
