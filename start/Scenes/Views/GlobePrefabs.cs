// The globe view's prefabs (city marker and label, journey strip, cost icon, transport icon, ghost marker, incident
// pop-up) and the blank art they hold: the child names and components their scripts look up.
using UnityEngine;
using UnityEngine.UI;
using GameViews.Globe;
using GameViews.Globe.Impl;

namespace Start {
	public static class GlobePrefabs {
		/// City: a marker on the globe. Children Dot (CityDot) and CityImage (CityLandmarkImage) →
		/// WithAspectOffset → WithPivotOffset → WithCustomOffset (the landmark sprite).
		public static Transform City( CityText cityTextPrefab ) {
			var root = Build.Prefab( "City" );
			root.transform.localScale = new Vector3( 0.01f, 0.01f, 0.01f );
			var city = root.AddComponent<City>();
			city.cityTextPrefab = cityTextPrefab;

			var dot = Build.Obj( "Dot", root );
			dot.AddComponent<SpriteRenderer>();
			var cityDot = dot.AddComponent<CityDot>();
			cityDot.dot_Normal = BlankSprite( "CityDotNormal" );
			cityDot.dot_AvailableDestination = BlankSprite( "CityDotAvailableDestination" );
			cityDot.dot_CurrentLocation = BlankSprite( "CityDotCurrentLocation" );
			cityDot.dot_HasClue = BlankSprite( "CityDotHasClue" );
			cityDot.dot_normalColour = new Color( 1f, 1f, 1f, 0.6f );
			cityDot.dot_availableDestinationColour = new Color( 1f, 0.85f, 0.2f, 1f );
			cityDot.dot_currentLocationColour = new Color( 0.9f, 0.2f, 0.2f, 1f );
			cityDot.dot_hasClueColour = new Color( 0.3f, 0.6f, 1f, 1f );

			var image = Build.Obj( "CityImage", root );
			image.AddComponent<CityLandmarkImage>();
			Build.ShowHideAnimator( image );
			var withAspectOffset = Build.Obj( "WithAspectOffset", image );
			withAspectOffset.AddComponent<CityImageAspectOffsetUpdater>().city = city;
			var withPivotOffset = Build.Obj( "WithPivotOffset", withAspectOffset );
			withPivotOffset.AddComponent<CityImagePivotOffsetUpdater>();
			var withCustomOffset = Build.Obj( "WithCustomOffset", withPivotOffset );
			withCustomOffset.AddComponent<SpriteRenderer>().sharedMaterial = new Material( Shader.Find( "Globe/CityLandmark" ) ) { name = "CityLandmark" };
			return root.transform;
		}

		/// CityText: the city's name and info lines on their own world-space canvas.
		public static CityText CityText() {
			var root = Build.Prefab( "CityText" );
			var cityText = root.AddComponent<CityText>();
			var textCanvas = Build.Ui( "TextCanvas", root );
			var canvas = textCanvas.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.WorldSpace;
			Build.Serialized( cityText, "_textCanvas", canvas );
			Build.Serialized( cityText, "_nameText", Build.Ui<Text>( "NameText", textCanvas ) );
			Build.Serialized( cityText, "_infoText", Build.Ui<Text>( "InfoText", textCanvas ) );
			return cityText;
		}

		/// Journey: a strip mesh built in Start; its material is copied per state.
		public static Transform Journey() {
			var root = Build.Prefab( "Journey" );
			root.AddComponent<MeshFilter>();
			root.AddComponent<MeshRenderer>().sharedMaterial = new Material( Shader.Find( "Globe/Journey" ) ) { name = "Journey" };
			var journey = root.AddComponent<Journey>();
			journey.discoveredColor = new Color( 0.55f, 0.45f, 0.3f, 1f );
			journey.ghostColor = new Color( 0.6f, 0.6f, 0.6f, 0.6f );
			journey.selectedGhostColor = new Color( 0.9f, 0.9f, 0.9f, 1f );
			journey.selectedGhostGroupColor = new Color( 0.8f, 0.8f, 0.8f, 1f );
			journey.availableNowColor = new Color( 0.2f, 0.7f, 0.2f, 1f );
			journey.availableLaterColor = new Color( 0.8f, 0.7f, 0.2f, 1f );
			journey.selectedNowColor = new Color( 0.1f, 0.9f, 0.1f, 1f );
			journey.selectedLaterColor = new Color( 1f, 0.85f, 0.1f, 1f );
			journey.projectedRouteNowColor = new Color( 0.3f, 0.8f, 0.3f, 0.8f );
			journey.projectedRouteLaterColor = new Color( 0.9f, 0.75f, 0.3f, 0.8f );
			return root.transform;
		}

		/// JourneyCostIcon: a price tag (Image, CanvasGroup) with its CostText.
		public static JourneyCostIcon JourneyCostIcon() {
			var root = Build.Prefab( "JourneyCostIcon", true );
			root.AddComponent<Image>();
			root.AddComponent<CanvasGroup>();
			var icon = root.AddComponent<JourneyCostIcon>();
			Build.Ui<Text>( "CostText", root );
			return icon;
		}

		/// TransportIcon: the player's transport over the dot; its animator has Show and Highlight, and a click
		/// focuses on the player. The canvas group starts clear, as the Hidden state leaves it.
		public static TransportIcon TransportIcon() {
			var root = Build.Prefab( "TransportIcon", true );
			root.AddComponent<CanvasGroup>().alpha = 0f;
			var button = root.AddComponent<Button>();
			root.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
				.AddState( "Hidden" )
				.AddState( "Shown" )
				.AddState( "Highlighted" )
				.AddBool( "Show", false )
				.AddBool( "Highlight", false )
				.AddTransition( "Hidden", "Shown", "Show", true, 0.25f )
				.AddTransition( "Shown", "Hidden", "Show", false, 0.25f )
				.AddTransition( "Shown", "Highlighted", "Highlight", true, 0.25f )
				.AddTransition( "Highlighted", "Hidden", "Show", false, 0.25f )
				.AddTransition( "Highlighted", "Shown", "Highlight", false, 0.25f );
			var icon = root.AddComponent<TransportIcon>();
			button.onClick.AddListener( icon.OnClicked );
			button.targetGraphic = Build.Ui<Image>( "TransportImage", root );
			return icon;
		}

		/// GhostView: a ghost group's marker: StalkLine, MainIcon (animator with hasMultiplePlayers) holding
		/// Background, TransportIcon and NumPlayersText, and the Button that selects the group.
		public static GhostView GhostView() {
			var root = Build.Prefab( "GhostView", true );
			( (RectTransform)root.transform ).sizeDelta = new Vector2( 100f, 100f );
			root.AddComponent<CanvasGroup>();
			var ghostView = root.AddComponent<GhostView>();
			ghostView.localNormalColor = new Color( 0.9f, 0.3f, 0.3f, 1f );
			ghostView.localSelectedColor = new Color( 1f, 0.5f, 0.5f, 1f );
			ghostView.savedNormalColor = new Color( 0.4f, 0.4f, 0.8f, 1f );
			ghostView.savedSelectedColor = new Color( 0.6f, 0.6f, 1f, 1f );
			ghostView.otherNormalColor = new Color( 0.3f, 0.3f, 0.3f, 1f );
			ghostView.otherSelectedColor = new Color( 0.6f, 0.6f, 0.6f, 1f );

			Build.Ui<LineRendererUI>( "StalkLine", root );
			var mainIcon = Build.Ui( "MainIcon", root );
			mainIcon.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
				.AddState( "SinglePlayer" )
				.AddState( "MultiplePlayers" )
				.AddBool( "hasMultiplePlayers", false )
				.AddTransition( "SinglePlayer", "MultiplePlayers", "hasMultiplePlayers", true, 0.25f )
				.AddTransition( "MultiplePlayers", "SinglePlayer", "hasMultiplePlayers", false, 0.25f );
			Build.Ui<Image>( "Background", mainIcon );
			Build.Ui<Image>( "TransportIcon", mainIcon );
			Build.Ui<Text>( "NumPlayersText", mainIcon );
			Build.Ui<Button>( "Button", root ).onClick.AddListener( ghostView.OnClick );
			return ghostView;
		}

		/// GlobeIncidentView: an incident pop-up; its animator plays once, and the view is finished when it
		/// has played.
		public static GlobeIncidentView GlobeIncidentView() {
			var root = Build.Prefab( "GlobeIncidentView", true );
			root.AddComponent<CanvasGroup>();
			root.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
				.AddState( "Incident", 6f );
			var view = root.AddComponent<GlobeIncidentView>();
			Build.Ui<Image>( "TransportImage", root );
			Build.Ui<Text>( "DayText", root );
			Build.Ui<Text>( "IncidentText", root );
			return view;
		}

		/// A gradient map entry: the name and a blank texture, one column per usage type.
		public static GradientMap.GradientMapEntry Gradient( string name ) {
			return new GradientMap.GradientMapEntry {
				name = name,
				gradientMap = new Texture2D( 64, 32 ) { name = name }
			};
		}

		public static Sprite BlankSprite( string name ) {
			var sprite = Sprite.Create( new Texture2D( 32, 32 ) { name = name }, new Rect( 0f, 0f, 32f, 32f ), new Vector2( 0.5f, 0.5f ) );
			sprite.name = name;
			return sprite;
		}

		/// The scene's camera tagged MainCamera, if it is built already (Camera.main finds only enabled ones,
		/// and nothing is enabled while a scene is being built).
		public static Camera MainCamera() {
			foreach( var camera in Object.FindObjectsOfType<Camera>() ) {
				if( camera.gameObject.tag == "MainCamera" ) {
					return camera;
				}
			}
			return null;
		}
	}
}
