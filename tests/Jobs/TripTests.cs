// The trip as a whole: the prologue played to its end, saving and continuing, reverting, restarting, exiting
// and the debug console.
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using NUnit.Framework;
using Opencoding.CommandHandlerSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

public class TripTests {
	/// The prologue read to its end, the intro's descent to London, then the reader clicks London as its
	/// label asks: the camera zooms on it and the city menu opens.
	[UnityTest]
	public IEnumerator PrologueEndsInLondonWhereAClickOpensTheCityMenu() {
		try {
			yield return GameRun.NewTrip( skipPrologue: false );
			yield return GameRun.PlayStoryToItsEnd();
			var camera = GameRun.game.globeCameraControls;
			yield return GameRun.Until( () => !GameViews.Static.introView.isShown && camera.mode == Game.GlobeCameraControls.Mode.User, 60f, "the intro's end" );
			Assert.IsFalse( GameRun.game.prologueActive );
			Assert.IsTrue( GameRun.game.safeToSave );
			Assert.IsTrue( GameViews.Static.settingsView.showSettingsCog );
			Assert.IsTrue( GameViews.Static.bottomNavView.isShown );
			Assert.AreEqual( "London", GameRun.game.globeController.selectedCity.cityInfo.name );
			yield return GameRun.Until( () => GameRun.game.globeController.showClickLondonText, 10f, "the hint to click London" );

			var london = GameViews.Static.globeView.cityManager.GetCityWithName( "London" ).GetGameObject();
			TripRun.ClickOnGlobe( london.transform.position );
			yield return GameRun.Until( () => GameViews.Static.cloudView.isShown, 10f, "the city menu" );
			Assert.AreSame( london, camera.targetObject );
		} finally {
			GameRun.End();
		}
	}

	/// A saved trip (in Paris with £1234 on day 2 and extra luggage bought for Lisbon) is continued when the
	/// Game scene is loaded again.
	[UnityTest]
	public IEnumerator ASavedTripContinuesWhenTheGameIsLoadedAgain() {
		try {
			yield return GameRun.NewTrip();
			CommandHandlers.HandleCommand( "TeleportTo Paris" );
			CommandHandlers.HandleCommand( "SetMoney 1234" );
			CommandHandlers.HandleCommand( "SetDay 2" );
			var journey = GameResources.Static.mapData.journeys[ "ParisLisbon" ];
			GameRun.player.AddExtraLuggageToJourney( journey );
			CommandHandlers.HandleCommand( "SaveGame" );
			var time = GameData.Static.clock.currentTime;
			CommandHandlers.HandleCommand( "SetDay 5" );

			SceneManager.LoadScene( "Game" );
			yield return null;
			yield return GameRun.UntilSetUp();
			Assert.AreEqual( "Paris", GameRun.player.currentCity.name );
			Assert.AreEqual( 1234, GameRun.player.money.pounds );
			Assert.AreEqual( time, GameData.Static.clock.currentTime );
			Assert.AreEqual( journey.info.luggage.extraLuggage.extraCapacity, GameRun.player.ExtraLuggageForJourney( journey ) );
			Assert.IsFalse( GameRun.game.prologueActive );
			Assert.IsTrue( GameViews.Static.settingsView.showSettingsCog );
		} finally {
			GameRun.End();
		}
	}

	/// Choosing to explore changes the player's state, and the game saves it on its next frame.
	[UnityTest]
	public IEnumerator AChangeOfStateIsSaved() {
		try {
			yield return GameRun.NewTrip();
			Assert.AreEqual( "No save", GameRun.game.GetSettingsMenuSaveDescription() );
			DynamicEvent.Raise( "CityMenuExploreChosen" );
			yield return null;
			StringAssert.StartsWith( "In London on day 1", GameRun.game.GetSettingsMenuSaveDescription() );
		} finally {
			GameRun.End();
		}
	}

	/// Reverting drops the latest save and reloads the one before it.
	[UnityTest]
	public IEnumerator RevertingReloadsThePreviousSave() {
		try {
			yield return GameRun.NewTrip();
			CommandHandlers.HandleCommand( "SetMoney 1000" );
			CommandHandlers.HandleCommand( "SaveGame" );
			CommandHandlers.HandleCommand( "SetMoney 2000" );
			CommandHandlers.HandleCommand( "SaveGame" );

			CommandHandlers.HandleCommand( "RevertToPreviousSave" );
			yield return null;
			yield return GameRun.UntilSetUp();
			Assert.AreEqual( 1000, GameRun.player.money.pounds );
		} finally {
			GameRun.End();
		}
	}

	/// Restarting deletes the trip and starts a new one, with the prologue, on the next seed.
	[UnityTest]
	public IEnumerator RestartingStartsANewTripOnANewSeed() {
		try {
			yield return GameRun.NewTrip();
			CommandHandlers.HandleCommand( "TeleportTo Paris" );
			CommandHandlers.HandleCommand( "SaveGame" );
			int seed = GameData.Static.random.seedIndex;

			CommandHandlers.HandleCommand( "RestartGame" );
			yield return null;
			yield return GameRun.UntilSetUp();
			Assert.AreNotEqual( seed, GameData.Static.random.seedIndex );
			Assert.AreEqual( "London", GameRun.player.currentCity.name );
			Assert.IsTrue( GameRun.game.prologueActive );
		} finally {
			GameRun.End();
		}
	}

	/// Lines typed at the console reach their commands: a teleport, a sum of money and a day skipped.
	[UnityTest]
	public IEnumerator ConsoleCommandsReachTheGame() {
		try {
			yield return GameRun.NewTrip();
			int day = GameRun.player.dayNumber;
			CommandHandlers.HandleCommand( "TeleportTo Paris" );
			CommandHandlers.HandleCommand( "SetMoney 777" );
			CommandHandlers.HandleCommand( "SkipDay" );
			Assert.AreEqual( "Paris", GameRun.player.currentCity.name );
			Assert.AreEqual( 777, GameRun.player.money.pounds );
			yield return GameRun.Until( () => GameRun.player.dayNumber == day + 1, 60f, "the next day" );
		} finally {
			GameRun.End();
		}
	}

	/// Lines piped in are handed on as the program hands them: the line after a reset runs on the new game. (ResetGame,
	/// unlike the restarts, leaves the seed as a new trip has it, for the tests after this one.)
	[UnityTest]
	public IEnumerator ALineTypedAfterAResetRunsOnTheNewGame() {
		try {
			yield return GameRun.NewTrip();
			var lines = new BlockingCollection<string> { "ResetGame", "SetMoney 1234" };
			while( lines.Count > 0 ) {
				Start.Program.HandOnLine( lines );
				yield return null;
			}
			Assert.IsTrue( GameRun.game.prologueActive );
			Assert.AreEqual( 1234, GameRun.player.money.pounds );
		} finally {
			GameRun.End();
		}
	}

	// The rules the jobs above rest on.

	/// A save from another format version is set aside: the game starts a new trip, with no error.
	[UnityTest]
	public IEnumerator ASaveOfAnotherFormatVersionIsDiscarded() {
		try {
			yield return GameRun.NewTrip();
			CommandHandlers.HandleCommand( "TeleportTo Paris" );
			CommandHandlers.HandleCommand( "SaveGame" );
			Game.Constants.kSaveFormatVersion++;

			SceneManager.LoadScene( "Game" );
			yield return null;
			yield return GameRun.UntilSetUp();
			Assert.AreEqual( "London", GameRun.player.currentCity.name );
			Assert.IsTrue( GameRun.game.prologueActive );
		} finally {
			Game.Constants.kSaveFormatVersion--;
			GameRun.End();
		}
	}

	/// Each save goes to a new file; only the latest and the ten before it (in a debug build) are kept.
	[UnityTest]
	public IEnumerator OldSavesArePruned() {
		try {
			yield return GameRun.NewTrip();
			for( int i = 0; i < 13; i++ ) {
				GameRun.game.Save();
			}
			CollectionAssert.AreEquivalent( Enumerable.Range( 2, 11 ).Select( i => "Saves/Save" + i + ".bson" ),
				Utils.UserData.EntriesMatching( "^Saves/" ) );
		} finally {
			GameRun.End();
		}
	}

	/// The player's data is kept in an encrypted file: written, then read back by a new start.
	[Test]
	public void UserDataIsReadBackFromItsFile() {
		try {
			Utils.UserData.Reset();
			Utils.UserData.WriteInt( "Game/numberOfWins", 3 );
			Utils.UserData.WriteString( "Saves/Save0.bson", "a trip" );
			Utils.UserData.ShutDown();
			Assert.AreEqual( 3, Utils.UserData.ReadInt( "Game/numberOfWins", 0 ) );
			Assert.AreEqual( "a trip", Utils.UserData.ReadString( "Saves/Save0.bson" ) );
		} finally {
			Utils.UserData.Reset();
		}
	}

	/// A file that can't be read gives an empty store rather than a failed start.
	[Test]
	public void AnUnreadableUserDataFileGivesAnEmptyStore() {
		try {
			Utils.UserData.Reset();
			Utils.UserData.WriteInt( "Game/numberOfWins", 3 );
			Utils.UserData.ShutDown();
			File.WriteAllText( Path.Combine( Application.persistentDataPath, "user.data" ), "not the game's data" );
			CollectionAssert.IsEmpty( Utils.UserData.locations );
		} finally {
			Utils.UserData.Reset();
		}
	}
}
