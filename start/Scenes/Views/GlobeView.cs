// The globe view: the 3D globe (earth, cities, journeys, multiplayer ghosts and incidents, the player's dot) and
// the UI canvas its markers and labels are placed on, with the prefabs its managers instantiate.
using UnityEngine;
using GameViews.Globe;
using GameViews.Globe.Impl;
using GameData.Journeys.Impl;

namespace Start {
	public static partial class Views {
		/// GlobeView looks its parts up by child name in Awake: 3D/{Cities, Journeys, Multiplayer, Player, Earth}
		/// and UICanvas; JourneyManager finds the GlobeView two levels up.
		public static GameObject GlobeView( GameObject parent ) {
			var root = Build.Obj( "GlobeView", parent );
			root.AddComponent<global::GameViews.Globe.GlobeView>();
			var threeD = Build.Obj( "3D", root );

			// The 2D layer: the journey cost icons, ghosts, incidents and the transport icon sit here. Its animator's
			// Show bool is the view's show2DLayer.
			var uiCanvasObj = Build.Ui( "UICanvas", root );
			var uiCanvas = uiCanvasObj.AddComponent<Canvas>();
			uiCanvas.renderMode = RenderMode.ScreenSpaceCamera;
			uiCanvas.worldCamera = GlobePrefabs.MainCamera();
			Build.ShowHideAnimator( uiCanvasObj, 0.5f, true );

			// The earth: a sphere of radius 1 about the 3D object's origin, as GlobeMaths places points.
			var earth = Build.Obj( "Earth", threeD );
			earth.AddComponent<SphereCollider>().radius = 1f;
			earth.AddComponent<MeshFilter>().mesh = new Mesh { name = "Earth" };
			earth.AddComponent<MeshRenderer>().sharedMaterial = new Material( Shader.Find( "Globe/Earth" ) ) { name = "Earth" };
			var gradientMap = earth.AddComponent<GradientMap>();
			gradientMap.baseGradientMaps = new[] {
				GlobePrefabs.Gradient( "default" ),
				GlobePrefabs.Gradient( "cool" ),
				GlobePrefabs.Gradient( "prologue" ),
				GlobePrefabs.Gradient( "overview" )
			};
			// The layer usages GlobeController sets, lowest priority first.
			gradientMap.prioritisedLayerUsageNames = new[] { "RegionBase", "RegionBlend", "CustomExternal" };
			earth.AddComponent<GradientMapShaderParamUpdateOnRender>();

			var cities = Build.Obj( "Cities", threeD );
			var cityManager = cities.AddComponent<CityManager>();
			cityManager.gradientMap = gradientMap;
			cityManager.cityPrefab = GlobePrefabs.City( GlobePrefabs.CityText() );

			var journeys = Build.Obj( "Journeys", threeD );
			var journeyManager = journeys.AddComponent<JourneyManager>();
			journeyManager.journeyPrefab = GlobePrefabs.Journey();
			journeyManager.journeyCostIconPrefab = GlobePrefabs.JourneyCostIcon();
			journeyManager.earthTransform = earth.transform;
			journeyManager.gradientMap = gradientMap;
			journeys.AddComponent<CustomJourneyManager>();

			var multiplayer = Build.Obj( "Multiplayer", threeD );
			multiplayer.AddComponent<MultiplayerManager>();
			var incidents = multiplayer.AddComponent<IncidentDisplayTrigger>();
			incidents.uiCanvas = uiCanvasObj;
			incidents.earthTransform = earth.transform;
			incidents.incidentViewPrefab = GlobePrefabs.GlobeIncidentView();
			var ghosts = multiplayer.AddComponent<GhostsView>();
			ghosts.uiCanvas = uiCanvasObj;
			ghosts.earthTransform = earth.transform;
			ghosts.ghostViewPrefab = GlobePrefabs.GhostView();

			var player = Build.Obj( "Player", threeD );
			var playerDot = player.AddComponent<PlayerDot>();
			playerDot.transportIconPrefab = GlobePrefabs.TransportIcon();
			playerDot.transportIconCanvas = uiCanvas;
			var dot = Build.Obj( "Dot", player );
			dot.transform.localScale = new Vector3( 0.01f, 0.01f, 0.01f );
			dot.AddComponent<SpriteRenderer>().sprite = GlobePrefabs.BlankSprite( "PlayerDot" );

			// The sky about the globe: stars, and the sun and moon behind it.
			var stars = Build.Obj( "Stars", root );
			stars.AddComponent<StarField>();
			Build.Obj( "Particle System", stars ).AddComponent<ParticleSystem>();
			var sun = Build.Obj( "Sun", root );
			sun.AddComponent<SpriteRenderer>().sprite = GlobePrefabs.BlankSprite( "Sun" );
			sun.AddComponent<SunOrMoon>();
			var moon = Build.Obj( "Moon", root );
			moon.AddComponent<SpriteRenderer>().sprite = GlobePrefabs.BlankSprite( "Moon" );
			var moonOrbit = moon.AddComponent<SunOrMoon>();
			moonOrbit.timeOfDayProportionOffset = 0.5f;
			moonOrbit.applyMoonAlpha = true;
			return root;
		}
	}
}
