// The game's backend and store: the automatic multiplayer login, uploads of the playthrough and its
// incidents, other players' ghosts and the player's own offline ghost, uploads turned off by a cheat,
// and the store with no Galaxy client. Each test plays the trip the way the player does (explore,
// embark, go) and reads the Parse stand-in's store through the Parse client, as the game does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using NUnit.Framework;
using Parse;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using UnityEngine.UI;
using Game.Multiplayer.Parse;
using GameData.Journeys;
using GameData.Multiplayer;
using GameData.Multiplayer.Parse;
using GameViews.Globe.Impl;
using GameViews.Story;
using Opencoding.CommandHandlerSystem;
using Object = UnityEngine.Object;

public class BackendTests {
	static IMultiplayerData multiplayerData { get { return GameData.Static.multiplayerData; } }

	[TearDown]
	public void RemoveWhatTheTestStored() {
		foreach( var ghost in multiplayerData.ghosts.Where( g => g.isLocalPlayer ).ToList() ) {
			multiplayerData.RemoveGhost( ghost );
		}
		multiplayerData.Reset();
		ParseUser.LogOut();
		try {
			Directory.Delete( Path.Combine( Application.persistentDataPath, "ParseStore" ), true );
		} catch( IOException ) {
		}
	}

	[UnityTest]
	public IEnumerator LoginSignsUpOnceThenLogsInWithTheStoredCredentials() {
		using( var heard = new Heard( "MultiplayerLoggedIn" ) ) {
			try {
				yield return GameRun.NewTrip( skipPrologue: false );
				yield return Backend( () => heard.count == 1, "the sign-up" );
				var userName = storedUserName;
				var user = ParseUser.CurrentUser;
				Assert.AreEqual( userName, user.Username );
				Assert.AreEqual( 1, ParseUser.Query.WhereEqualTo( "username", userName ).FindAsync().Result.Count() );

				// The next launch starts signed out (the client's settings file is deleted) with the same user data.
				ParseUser.LogOut();
				SceneManager.LoadScene( "Game" );
				yield return Backend( () => heard.count == 2, "the log-in" );
				Assert.AreEqual( user.ObjectId, ParseUser.CurrentUser.ObjectId );
				Assert.AreEqual( 1, ParseUser.Query.WhereEqualTo( "username", userName ).FindAsync().Result.Count() );
			} finally {
				GameRun.End();
			}
		}
	}

	[UnityTest]
	public IEnumerator ArrivingInACityUploadsThePlaythrough() {
		try {
			yield return LoggedInTrip();
			yield return TravelTo( "Paris" );
			ParseObject stored = null;
			yield return Backend( () => ( stored = MyPlaythroughs().SingleOrDefault() ) != null && multiplayerData.currentPlaythroughId != null, "the upload" );
			Assert.AreEqual( stored.ObjectId, multiplayerData.currentPlaythroughId );
			Assert.AreEqual( GameData.Static.random.seedIndex, stored.Get<int>( "gameSeed" ) );
			Assert.IsFalse( stored.Get<bool>( "completedTrip" ) );
			var coordinates = stored.Get<IList<float>>( "coordinates" );
			Assert.AreEqual( GameRun.player.coordinates, new Vector2( coordinates[0], coordinates[1] ) );
			Assert.AreEqual( "LondonParis", RouteHistory.CreateFromParseData( stored.Get<IDictionary<string, object>>( "routeHistory" ) ).journeysOnRoute.Single().name );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator StoryIncidentIsUploadedWithThePlaythrough() {
		try {
			yield return LoggedInTrip();
			yield return TravelTo( "Paris" );
			yield return Backend( () => multiplayerData.currentPlaythroughId != null, "the playthrough upload" );
			GameRun.game.story.TriggerAction( "Incident", new Dictionary<string, object> { { "text", "Lost a hat in the Seine" } } );
			ParseObject stored = null;
			yield return Backend( () => ( stored = Stored( "Incident" ).SingleOrDefault( o => o.Get<string>( "text" ) == "Lost a hat in the Seine" ) ) != null, "the incident upload" );
			Assert.AreEqual( multiplayerData.currentPlaythroughId, stored.Get<ParseObject>( "playthrough" ).ObjectId );
			Assert.AreEqual( "kStoryReportedIncident", stored.Get<string>( "gameEvent" ) );
			Assert.AreEqual( GameRun.player.health, stored.Get<int>( "health" ) );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator AnotherPlayersPlaythroughOfTheSameSeedShowsAsAGhost() {
		using( var heard = new Heard( "MultiplayerCollectionPlayersUpdated" ) ) {
			try {
				// The other player: a trip to Paris with an incident on the way.
				yield return LoggedInTrip();
				yield return TravelTo( "Paris" );
				yield return Backend( () => multiplayerData.currentPlaythroughId != null, "the other player's upload" );
				var playthroughId = multiplayerData.currentPlaythroughId;
				var parisCoordinates = GameRun.player.coordinates;
				GameRun.game.story.TriggerAction( "Incident", new Dictionary<string, object> { { "text", "Lost a hat in the Seine" } } );
				yield return Backend( () => Stored( "Incident" ).Any(), "the other player's incident" );
				GameRun.End();
				yield return null;

				// This player, on a new install, begins the same game: the feed brings the other one in.
				yield return LoggedInTrip();
				heard.count = 0;
				yield return Explore();
				Ghost ghost = null;
				yield return Backend( () => ( ghost = multiplayerData.ghosts.FirstOrDefault( g => g.parsePlaythroughId == playthroughId ) ) != null, "the ghost" );
				Assert.Greater( heard.count, 0 );
				Assert.IsFalse( ghost.isLocalPlayer );
				Assert.AreEqual( "Paris", ghost.journeysOnRoute.Single().destinationCity.name );
				yield return GameRun.Until( () => Object.FindObjectsOfType<GhostView>().Any( v => v.ghostGroup.ContainsGhost( ghost ) ), 5f, "the ghost on the globe" );
				yield return Backend( () => ghost.incidents != null && ghost.incidents.Count > 0, "the ghost's incidents" );
				var incident = ghost.incidents.Single( i => i.text == "Lost a hat in the Seine" );
				Assert.AreEqual( parisCoordinates, incident.coordinates );
			} finally {
				GameRun.End();
			}
		}
	}

	[UnityTest]
	public IEnumerator CompletingTheTripUploadsTheCompletedPlaythrough() {
		using( var heard = new Heard( "GameCompleted" ) ) {
			try {
				yield return LoggedInTrip();
				yield return TravelTo( "Paris" );
				yield return Backend( () => multiplayerData.currentPlaythroughId != null, "the upload in Paris" );
				// Uploads are at least 30 seconds apart.
				yield return new WaitForSecondsRealtime( 30f );
				GameRun.game.story.TriggerAction( "Teleport", new Dictionary<string, object> { { "to", "London" } } );
				Assert.AreEqual( 1, heard.count );
				Assert.AreEqual( 1, GameRun.game.numberOfCompletions );
				yield return Backend( () => MyPlaythroughs().Single().Get<bool>( "completedTrip" ), "the completed upload" );
				Assert.AreEqual( multiplayerData.currentPlaythroughId, MyPlaythroughs().Single().ObjectId );
				// One arrival makes one incident, though the arrival also causes an upload.
				yield return Backend( () => Stored( "Incident" ).Any(), "the arrival incident" );
				yield return Settle();
				Assert.AreEqual( 1, Stored( "Incident" ).Count( i => i.Get<string>( "gameEvent" ) == "kPlayerArrivedAtCity" ) );
				// With no store signed in, the trip's achievement is not reported.
				Assert.IsFalse( GameRun.game.store.GetAchievement( "completed_trip" ) );
			} finally {
				GameRun.End();
			}
		}
	}

	[UnityTest]
	public IEnumerator HidingTheEpilogueOverviewKeepsTheTripAsAnOfflineGhost() {
		try {
			yield return LoggedInTrip();
			yield return TravelTo( "Paris" );
			GameRun.game.story.TriggerAction( "Teleport", new Dictionary<string, object> { { "to", "London" } } );
			yield return GameRun.Until( () => GameRun.game.epilogueActive, 10f, "the epilogue" );
			var finishedTrip = GameRun.game;
			GameRun.gameController.HideOverview();
			yield return GameRun.Until( () => GameRun.game != finishedTrip && GameRun.game != null && GameRun.game.isGameSetupComplete, 10f, "the next trip" );

			// What the next launch loads back.
			Assert.IsTrue( Utils.UserData.Exists( "Multiplayer/Ghosts/completion1.bson" ) );
			var loaded = Object.FindObjectsOfType<MultiplayerCollection>().Single().LoadAvailableGhosts().Single();
			Assert.IsTrue( loaded.isLocalPlayer && loaded.completedTrip );
			Assert.AreEqual( "Paris", loaded.journeysOnRoute.Single().destinationCity.name );
			// The new trip shows the last one's route once it begins.
			yield return Backend( () => AutomaticUserCreation.isLoggedIn, "the log-in" );
			yield return Explore();
			yield return Backend( () => GameRun.game.globeController.previousRouteGhost != null, "the previous route" );
			Assert.AreEqual( loaded, GameRun.game.globeController.previousRouteGhost );
			// A named ghost keeps its name when loaded back.
			loaded.playerName = "Phileas";
			multiplayerData.UpdateGhost( loaded );
			Assert.AreEqual( "Phileas", Object.FindObjectsOfType<MultiplayerCollection>().Single().LoadAvailableGhosts().Single().playerName );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator ACheatTurnsUploadsOff() {
		try {
			yield return LoggedInTrip();
			CommandHandlers.HandleCommand( "RefillHealth" );
			Assert.IsTrue( GameRun.game.areMultiplayerUploadsDisabled );
			yield return TravelTo( "Paris" );
			GameRun.game.story.TriggerAction( "Incident", new Dictionary<string, object> { { "text", "Lost a hat in the Seine" } } );
			yield return Settle();
			Assert.IsEmpty( MyPlaythroughs() );
			Assert.IsEmpty( Stored( "Incident" ) );
			Assert.IsNull( multiplayerData.currentPlaythroughId );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator WithoutGalaxyAchievementsStayQueuedAndAreNeverReported() {
		var logged = new List<string>();
		Application.LogCallback onLog = ( condition, stackTrace, type ) => logged.Add( condition );
		Application.logMessageReceived += onLog;
		try {
			yield return GameRun.NewTrip();
			Application.logMessageReceived -= onLog;
			Assert.That( logged, Has.Some.Contains( "Proceeding without GOG Galaxy support" ) );

			var store = GameRun.game.store;
			GameRun.game.story.TriggerAction( "GiveAchievement", new Dictionary<string, object> { { "name", "completed_trip" } } );
			Assert.AreEqual( 1, PendingStoreChanges( store ) );
			// Past the one-minute retry delay: still queued, never reported, never validated.
			yield return new WaitForSecondsRealtime( 90f );
			Assert.AreEqual( 1, PendingStoreChanges( store ) );
			Assert.IsFalse( store.GetAchievement( "completed_trip" ) );
			Assert.IsNull( store.userDisplayName );
			Assert.AreEqual( StoreWrapper.ValidationResult.Incomplete, store.validationResult );
		} finally {
			Application.logMessageReceived -= onLog;
			GameRun.End();
		}
	}

	// ---- helpers ----

	/// A new trip past the prologue, once its player is signed in and its uploads are set up.
	static IEnumerator LoggedInTrip() {
		yield return GameRun.NewTrip();
		yield return Backend( () => AutomaticUserCreation.isLoggedIn && ParseUser.CurrentUser.Username == storedUserName
			&& ( (Component)GameRun.game ).GetComponent<ParseSaveUploadTrigger>() != null, "the log-in" );
	}

	/// The user name the login keeps in the player's data.
	static string storedUserName {
		get {
			var credentials = Utils.UserData.ReadString( "Multiplayer/Parse/user_credentials.json" );
			return credentials != null ? (string)Newtonsoft.Json.Linq.JObject.Parse( credentials )["UserName"] : null;
		}
	}

	/// Frames until the backend (which answers on other threads) has done what the condition asks.
	static IEnumerator Backend( Func<bool> condition, string what ) {
		var watch = Stopwatch.StartNew();
		while( !condition() ) {
			Assert.Less( watch.Elapsed.TotalSeconds, 20, "Waited for " + what );
			System.Threading.Thread.Sleep( 1 );
			yield return null;
		}
	}

	/// The store writes waiting for a retry (the queue is the store wrapper's own).
	static int PendingStoreChanges( StoreWrapper store ) {
		return ( (ICollection)typeof( StoreWrapper ).GetField( "_pendingStoreChanges", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( store ) ).Count;
	}

	/// Frames enough for the backend to finish anything already asked of it.
	static IEnumerator Settle() {
		for( int i = 0; i < 30; i++ ) {
			System.Threading.Thread.Sleep( 5 );
			yield return null;
		}
	}

	static IList<ParseObject> Stored( string className ) {
		return ParseObject.GetQuery( className ).FindAsync().Result.ToList();
	}

	static IList<ParseObject> MyPlaythroughs() {
		return ParseObject.GetQuery( "Playthrough" ).WhereEqualTo( "user", ParseUser.CurrentUser ).FindAsync().Result.ToList();
	}

	/// Explores the current city as its menu icon does and reads the story to its end.
	static IEnumerator Explore() {
		DynamicEvent.Raise( "CityMenuExploreChosen" );
		yield return GameRun.Until( () => GameViews.Static.storyView.hasStory, 120f, "the explore story" );
		yield return GameRun.PlayStoryToItsEnd();
	}

	/// From London: explore (which reveals the journeys), embark on the journey to the city from its card,
	/// press Go, and read the stories on the way until the player arrives.
	static IEnumerator TravelTo( string cityName ) {
		var player = GameRun.player;
		yield return Explore();
		yield return GameRun.Until( () => player.journeysAvailableToLeaveNow.Any( j => j.destinationCity.name == cityName ), 600f, "the journey" );
		var journey = player.journeysAvailableToLeaveNow.First( j => j.destinationCity.name == cityName );
		DynamicEvent.Raise( "InfoCardChoseEmbarkOnJourney", new Dictionary<string, object> { { "journey", journey } } );
		yield return null;
		( (Component)GameViews.Static.departureView ).GetComponentInChildren<GameViews.Departure.SubViews.GoButton>().GetComponent<Button>().onClick.Invoke();
		float end = Time.unscaledTime + 600f;
		while( player.currentCity == null || player.currentCity.name != cityName ) {
			Assert.Less( Time.unscaledTime, end, "the arrival" );
			if( GameViews.Static.storyView.hasStory ) {
				yield return GameRun.PlayStoryToItsEnd();
			}
			yield return null;
		}
	}

	/// Counts the raises of an event while a test runs.
	class Heard : IDisposable {
		readonly string _name;
		readonly EventHandler<DynamicEvent.Args> _handler;
		public int count;
		public Heard( string name ) {
			_name = name;
			_handler = DynamicEvent.AddListener( name, ( s, a ) => System.Threading.Interlocked.Increment( ref count ) );
		}
		public void Dispose() {
			DynamicEvent.RemoveListener( _name, _handler );
		}
	}
}
