// The cloud view: clouds drifting over a background gradient, the picture of the player's transport, and the row
// of menu icons for the city and the journey. Each icon name the view adds has its data here: its caption, its
// picture and the event its click raises.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using GameViews.Cloud;
using CloudEvents = GameViews.Cloud.Constants;

namespace Start {
	public static partial class Views {
		public static GameObject CloudView( GameObject parent ) {
			var root = Build.Obj( "CloudView", parent );

			var cloudsCanvas = Build.Ui( "CloudsCanvas", root );
			cloudsCanvas.AddComponent<Canvas>();
			var cloudsObj = Build.Ui( "Clouds", cloudsCanvas );
			CloudParts.Fill( cloudsObj );
			var gradient = Build.Ui( "BackgroundGradient", cloudsObj );
			CloudParts.Fill( gradient );
			gradient.AddComponent<Image>();
			var clouds = cloudsObj.AddComponent<Clouds>();
			clouds.cloudPrefab = CloudParts.CloudPrefab();
			clouds.cloudSprites = new Sprite[ 6 ];
			for( int i = 0; i < clouds.cloudSprites.Length; i++ ) {
				clouds.cloudSprites[ i ] = CloudParts.BlankSprite( "cloud" + ( i + 1 ), 256, 128 );
			}

			var transport = Build.Ui( "TransportImage", cloudsCanvas );
			( (RectTransform)transport.transform ).sizeDelta = new Vector2( 300f, 200f );
			var transportImage = transport.AddComponent<TransportImage>();
			transportImage._transportImage = transport.AddComponent<Image>();

			var iconsCanvas = Build.Ui( "IconsCanvas", root );
			iconsCanvas.AddComponent<Canvas>();
			var iconsObj = Build.Ui( "Icons", iconsCanvas );
			var icons = iconsObj.AddComponent<CloudViewIcons>();
			icons.iconPrefab = CloudParts.IconPrefab();
			icons.iconsData = new[] {
				CloudParts.IconEntry( "market", "MARKET", CloudEvents.kEvent_CityMenuMarketChosen ),
				CloudParts.IconEntry( "pack", "PACK", CloudEvents.kEvent_CityMenuMarketChosen ),
				CloudParts.IconEntry( "hotel", "HOTEL", CloudEvents.kEvent_CityMenuHotelChosen ),
				CloudParts.IconEntry( "sleep", "SLEEP", CloudEvents.kEvent_CityMenuHotelChosen ),
				CloudParts.IconEntry( "explore", "EXPLORE", CloudEvents.kEvent_CityMenuExploreChosen ),
				CloudParts.IconEntry( "begin", "BEGIN", CloudEvents.kEvent_CityMenuExploreChosen ),
				CloudParts.IconEntry( "return", "RETURN", CloudEvents.kEvent_CityMenuExploreChosen ),
				CloudParts.IconEntry( "bank", "BANK", CloudEvents.kEvent_CityMenuBankChosen ),
				CloudParts.IconEntry( "beg", "BEG", CloudEvents.kEvent_CityMenuBankChosen ),
				CloudParts.IconEntry( "depart", "DEPART", CloudEvents.kEvent_CityMenuTravelChosen ),
				CloudParts.IconEntry( "plan", "PLAN", CloudEvents.kEvent_CityMenuTravelChosen ),
				CloudParts.IconEntry( "wait", "NEWSPAPER", CloudEvents.kEvent_TravelMenuNewspaperChosen ),
				CloudParts.IconEntry( "converse", "CONVERSE", CloudEvents.kEvent_TravelMenuConverseChosen ),
				CloudParts.IconEntry( "fogg", "ATTEND", CloudEvents.kEvent_TravelMenuAttendToFoggChosen )
			};

			root.AddComponent<global::GameViews.Cloud.CloudView>();
			return root;
		}

		/// The parts of the cloud view: the cloud and icon prefabs, the icon data and the blank pictures they show.
		static class CloudParts {
			public static void Fill( GameObject obj ) {
				var rect = (RectTransform)obj.transform;
				rect.anchorMin = Vector2.zero;
				rect.anchorMax = Vector2.one;
				rect.sizeDelta = Vector2.zero;
			}

			/// A picture with nothing drawn in it, where the scene would hold the art.
			public static Sprite BlankSprite( string name, int width, int height ) {
				var sprite = Sprite.Create( new Texture2D( width, height ), new Rect( 0f, 0f, width, height ), new Vector2( 0.5f, 0.5f ) );
				sprite.name = name;
				return sprite;
			}

			public static GameObject CloudPrefab() {
				var cloud = Build.Prefab( "Cloud", true );
				( (RectTransform)cloud.transform ).sizeDelta = new Vector2( 256f, 128f );
				cloud.AddComponent<Image>();
				cloud.AddComponent<Cloud>();
				return cloud;
			}

			/// An icon: a background image, the icon's picture, its name and a subtitle; a click raises its event, and the
			/// pointer over it or pressing it tints it.
			public static GameObject IconPrefab() {
				var icon = Build.Prefab( "Icon", true );
				( (RectTransform)icon.transform ).sizeDelta = new Vector2( 120f, 120f );
				Build.Ui<Image>( "Image", icon );
				Build.Ui<Image>( "Icon", icon );
				Build.Ui<Text>( "Name", icon );
				Build.Ui<Text>( "Subtitle", icon );
				var script = icon.AddComponent<global::GameViews.Cloud.Icon>();
				icon.AddComponent<Button>().onClick.AddListener( script.OnClicked );
				Build.Trigger( icon, EventTriggerType.PointerEnter, script.OnHoverIn );
				Build.Trigger( icon, EventTriggerType.PointerExit, script.OnHoverOut );
				Build.Trigger( icon, EventTriggerType.PointerDown, script.OnDown );
				Build.Trigger( icon, EventTriggerType.PointerUp, script.OnUp );
				return icon;
			}

			public static global::GameViews.Cloud.Icon.IconData IconEntry( string name, string displayName, string clickEventName ) {
				return new global::GameViews.Cloud.Icon.IconData {
					name = name,
					iconDisplayName = displayName,
					sprite = BlankSprite( "icon_" + name, 64, 64 ),
					clickEventName = clickEventName,
					tooltipText = string.Empty
				};
			}
		}
	}
}
