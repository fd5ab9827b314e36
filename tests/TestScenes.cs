// The scenes only the game's play-mode tests load (src/Test), built in code from the real components.
using UnityEngine;
using UnityEngine.UI;
using Start;

public static class TestScenes {
	public static void Register() {
		Build.Scene( "Clock_Test", ClockTest );
		Build.Scene( "StoryView_Test", StoryViewTest );
		Build.Scene( "Animatable_Test", AnimatableTest );
		Build.Scene( "Teltedor_Test", TeltedorTest );
		Build.Scene( "GlobeView", GlobeView );
	}

	/// The clock view, hidden until told, and the root object that leads to it.
	static void ClockTest() {
		var root = Build.Obj( "ClockViewRef" );
		var clockView = Views.ClockView( root );
		root.AddComponent<Game.UI.ClockViewRef>().clockView = clockView.GetComponent<GameViews.ClockView>();
	}

	/// The story view playing the prologue in its own skin over a background panel, and the Story it reads.
	static void StoryViewTest() {
		var background = Build.Ui( "Background", (GameObject)null );
		background.AddComponent<Canvas>();
		var panel = Build.Ui<Image>( "Panel", background );
		panel.color = Color.black;
		panel.enabled = false;

		var storyObj = Build.Obj( "Story" );
		storyObj.AddComponent<Teltedor.Story>().mainJSON = Resources.Load<TextAsset>( "Story/story" );

		Views.storyOwner = storyObj;
		var storyView = Views.StoryView( null );

		var tester = Build.Obj( "StoryViewTester" ).AddComponent<GameViews.Story.StoryViewTester>();
		tester.storyView = storyView;
		tester.contentToTest = GameViews.Story.StoryViewTester.ContentToTest.prologue;
		tester.skin = GameViews.Story.StorySkin.Prologue;
	}

	/// A rect that moves and grows, then moves back and shrinks, over and over.
	static void AnimatableTest() {
		var canvas = Build.Ui( "Canvas", (GameObject)null );
		canvas.AddComponent<Canvas>();
		var rect = Build.Ui( "Animatable", canvas );
		( (RectTransform)rect.transform ).sizeDelta = new Vector2( 50f, 50f );
		rect.AddComponent<AnimatableRect>();
		rect.AddComponent<TestAnimatable>();
	}

	/// The story on the object the helper looks it up on.
	static void TeltedorTest() {
		var test = Build.Obj( "Teltedor Test" );
		test.AddComponent<Teltedor.Story>().mainJSON = Resources.Load<TextAsset>( "Story/story" );
		test.AddComponent<Teltedor.Test.TeltedorTestHelper>();
	}

	/// The globe view under GameViews (through which its parts find it), with the game data loaded if it is
	/// not yet, a camera, every journey discovered and the clock running.
	static void GlobeView() {
		Build.Obj( "GameDataLoadedCheck" ).AddComponent<Game.GameDataLoadedCheck>();

		var cameraObj = Build.Obj( "Main Camera" );
		cameraObj.tag = "MainCamera";
		cameraObj.AddComponent<Camera>();
		var cameraPosition = GlobeMaths.CoordinatesToWorld( new Vector2( 0.5f, 0.25f ) ) * 4f;
		cameraObj.transform.position = cameraPosition;
		cameraObj.transform.rotation = Quaternion.LookRotation( -cameraPosition, Vector3.up );

		var gameViews = Build.Obj( "GameViews" );
		gameViews.AddComponent<GameViews.GameViews>();
		Views.GlobeView( gameViews );

		var test = Build.Obj( "GlobeTest" );
		test.AddComponent<GameViews.Globe.Test.GlobeTestDiscoverJourneys>();
		test.AddComponent<GameViews.Globe.Test.GlobeTestStartClock>();
	}
}
