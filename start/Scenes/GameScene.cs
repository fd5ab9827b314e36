// The Game scene: the game's root objects (the game object with its globe camera and audio, the main camera,
// input, console commands and the start-up helpers) and the views under GameViews. Awake and OnEnable run in
// the order things are added here: the data check first, the custom story classes before the story, GameViews
// (which finds its views as it is enabled) before the views and the game, and Game before JourneyRevealController.
using UnityEngine;
using UnityEngine.EventSystems;
using Game.Audio;

namespace Start {
	public static partial class Scenes {
		static void Game() {
			// Without the GameData scene loaded it is loaded (synchronously); with it this object goes away.
			Build.Obj( "GameDataLoadedCheck" ).AddComponent<global::Game.GameDataLoadedCheck>();

			var parseInitPrefab = Build.Prefab( "ParseInitializeBehaviour" ).AddComponent<Parse.ParseInitializeBehaviour>();
			Build.Obj( "ParseInitialiser" ).AddComponent<ParseInitialiser>().parseInitPrefab = parseInitPrefab;

			var analyticsPrefab = Build.Prefab( "GoogleAnalytics" );
			analyticsPrefab.AddComponent<GoogleAnalytics>();
			var analyticsInitializer = Build.Obj( "GoogleAnalyticsInitializer" ).AddComponent<GoogleAnalyticsInitializer>();
			Build.Serialized( analyticsInitializer, "_googleAnalyticsPrefab", analyticsPrefab );

			Build.Obj( "EventSystem" ).AddComponent<EventSystem>();

			// The main camera looks at the globe (a unit sphere at the origin) from where GlobeCamera.Reset puts
			// it: over coordinates (0.5, 0.25), 3 units above the surface. GlobeCamera moves it every frame, as low as
			// 0.04 above the surface when zoomed on a city, so its near plane lies closer than that.
			var cameraObj = Build.Obj( "Main Camera" );
			cameraObj.tag = "MainCamera";
			cameraObj.AddComponent<Camera>().nearClipPlane = 0.01f;
			cameraObj.AddComponent<AudioListener>();
			var cameraListener = cameraObj.AddComponent<CameraListener>();
			var cameraPosition = GlobeMaths.CoordinatesToWorld( new Vector2( 0.5f, 0.25f ) ) * 4f;
			cameraObj.transform.position = cameraPosition;
			cameraObj.transform.rotation = Quaternion.LookRotation( -cameraPosition, Vector3.up );

			Build.Obj( "StoryCustomClassRegister" ).AddComponent<StoryCustomClassRegister>();

			var input = Build.Obj( "Input" );
			input.AddComponent<global::Game.UserInput.UserInput>();
			input.AddComponent<GameInput>();
			input.AddComponent<KeyboardControls>();

			var debug = Build.Obj( "Debug" );
			debug.AddComponent<GameDebugCommands>();
			debug.AddComponent<ShowHideFPSCounter>();

			// The game object comes first so the story view can be pointed at the Story it will hold; its components
			// are added after the views.
			var game = Build.Obj( "Game" );
			Views.storyOwner = game;

			// GameViews finds its views by name as it is enabled, which happens after the build, so it is added first
			// and is enabled before the views wake.
			var gameViews = Build.Obj( "GameViews" );
			gameViews.AddComponent<global::GameViews.GameViews>();
			gameViews.AddComponent<global::GameViews.Screenshot.ScreenshotShortcutListener>();
			Views.BottomNavView( gameViews );
			Views.ClockView( gameViews );
			Views.CloudView( gameViews );
			Views.ConversationView( gameViews );
			Views.DepartureView( gameViews );
			Views.FadeOutView( gameViews );
			Views.FullScreenQuestionView( gameViews );
			var globeViewObj = Views.GlobeView( gameViews );
			Views.InfoCardView( gameViews );
			Views.IntroView( gameViews );
			Views.LargeTitleView( gameViews );
			Views.MarketAndLuggageView( gameViews );
			Views.OverviewView( gameViews );
			Views.SettingsView( gameViews );
			Views.CreditsView( gameViews );
			Views.StoryView( gameViews );
			Views.UIBackgroundView( gameViews );
			Views.CameraControlsView( gameViews );
			Views.TooltipManagerView( gameViews );
			Views.ScreenshotView( gameViews );
			Views.DebugViews( gameViews );
			var globeView = globeViewObj.GetComponent<global::GameViews.Globe.GlobeView>();

			var globeCameraObj = Build.Obj( "GlobeCamera", game );
			var globeCamera = globeCameraObj.AddComponent<global::Game.GlobeCamera>();
			globeCamera._cameraListener = new ICameraListenerContainer { Result = cameraListener };
			globeCamera._globeView = new global::GameViews.Globe.IGlobeViewContainer { Result = globeView };
			globeCameraObj.AddComponent<global::Game.GlobeCameraControls>();

			GameAudioTree( game );

			var story = game.AddComponent<Teltedor.Story>();
			story.mainJSON = Resources.Load<TextAsset>( "Story/story" );

			var playerPrefab = Build.Prefab( "Player" );
			playerPrefab.AddComponent<global::Game.Player.Player>();
			game.AddComponent<global::Game.Game>().playerPrefab = playerPrefab.transform;

			var globeController = game.AddComponent<global::Game.GlobeController>();
			globeController._globeView = new global::GameViews.Globe.IGlobeViewContainer { Result = globeView };
			globeController.globe = globeViewObj.FindChildWithName( "3D" ).FindChildWithName( "Earth" );
			globeController.cursorPrefab = Build.Prefab( "CursorRing" ).AddComponent<CursorRing>();

			game.AddComponent<global::Game.GlobeControls>();
			game.AddComponent<global::Game.GameController>();
			game.AddComponent<StoreWrapper>();
			game.AddComponent<global::Game.JourneyRevealController>();
		}

		/// Audio under the game object: music, audioscapes, stings and sound effects, with silent clips.
		static void GameAudioTree( GameObject game ) {
			var audio = Build.Obj( "Audio", game );

			var music = Build.Obj( "Music", audio );
			var musicController = music.AddComponent<MusicController>();
			musicController.mainThemeMusicClip = Clip( "MainTheme", 180f );
			musicController.epilogueWinMusicClip = Clip( "EpilogueWin", 90f );
			musicController.epilogueLoseMusicClip = Clip( "EpilogueLose", 90f );
			musicController.musicPlayers = music;
			musicController.audioSourcePrefab = FadingPlayer( Build.Prefab( "MusicPlayer" ) );

			var audioscapes = Build.Obj( "Audioscapes", audio );
			var elementPrefab = Build.Prefab( "AudioscapeElementInstance" );
			FadingPlayer( elementPrefab );
			var instancePrefab = Build.Prefab( "AudioscapeInstance" ).AddComponent<AudioscapeInstance>();
			instancePrefab.audioscapeElementInstancePrefab = elementPrefab.AddComponent<AudioscapeElementInstance>();
			audioscapes.AddComponent<AudioscapeController>().audioscapeInstancePrefab = instancePrefab;

			var stings = Build.Obj( "Stings", audio );
			stings.AddComponent<AudioSource>().playOnAwake = false;
			stings.AddComponent<StingController>();

			var sfx = Build.Obj( "SFX", audio ).AddComponent<SFXController>();
			sfx.coinsCheap = new[] { Clip( "CoinsCheap", 0.5f ) };
			sfx.coinsAverage = new[] { Clip( "CoinsAverage", 0.5f ) };
			sfx.coinsExpensive = new[] { Clip( "CoinsExpensive", 0.5f ) };
			sfx.newspaper = new[] { Clip( "Newspaper", 1f ) };
			sfx.clockAdvanceTime = Clip( "ClockAdvanceTime", 0.5f );
			sfx.pickUpMarketItem = Clip( "PickUpMarketItem", 0.3f );
			sfx.dropMarketItem = Clip( "DropMarketItem", 0.3f );
			sfx.uiClickSFX = Clip( "UIClick", 0.2f );
			sfx.uiCommitSFX = Clip( "UICommit", 0.3f );
			sfx.clickCitySFX = Clip( "ClickCity", 0.2f );
			sfx.openCaseSFX = Clip( "OpenCase", 0.5f );
			sfx.closeCaseSFX = Clip( "CloseCase", 0.5f );

			audio.AddComponent<GameAudio>();
		}

		/// An audio source that waits to be told to play, and the fading player on it.
		static FadingAudioPlayer FadingPlayer( GameObject obj ) {
			obj.AddComponent<AudioSource>().playOnAwake = false;
			return obj.AddComponent<FadingAudioPlayer>();
		}

		/// A silent clip of the given length, standing for the scene's sound asset.
		static AudioClip Clip( string name, float seconds ) {
			const int frequency = 44100;
			return AudioClip.Create( name, (int)( seconds * frequency ), 1, frequency, false );
		}
	}
}
