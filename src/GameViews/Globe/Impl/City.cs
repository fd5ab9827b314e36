using Game;
using GameData;
using GameResources.MapData;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Maths = Utils.Maths;
using Color = UnityEngine.Color;
using Time = UnityEngine.Time;

namespace GameViews.Globe.Impl {
	/// <summary>
	/// A single city marker on the globe. Handles placing the marker, fading its name and info
	/// text, fading the dot, and the state shown by the dot.
	/// </summary>
	public class City : MonoBehaviour, IMutableCity {
		public CityManager owner;
		public CityText cityTextPrefab = null;
		[UnityEngine.Tooltip("The speed, in alpha change per second, at which the text should fade in/out.")]
		[Range(0, float.MaxValue)] public float textFadeSpeed = 1;
		[Range(0, 1)] public float nonSelectedOpacityMultiplier = 1;

		// effect how close you must be to a city for the text to appear
		public float milesAwayOpacityMultiplier = 0.6f;
		/// <summary>
		/// Distances are in world units before scaling. For example, with a city scale of 0.5 and
		/// an important city (multiplier 2), the fade range is 10 to 20 units.
		/// </summary>
		public float rawMinTextFadeDist = 10;
		public float rawMaxTextFadeDist = 20;
		public float importantTextFadeDistMultiplier = 2;

		Color _nameTextColor;
		Color _infoTextColor;
		bool _cityTextEnabled;

		// used to make destination text slow and stable
		Timer showMilesInfoTimer;
		float showMilesInfoTime = 0.2f;


		public float cityPosMultiplier = 1;
		bool m_showCity = true;
		bool m_showName = true;
		/// <summary>
		/// Showing re-enables the object at once. Hiding only starts the dot fade; UpdateDotOpacity
		/// deactivates the object once the fade reaches zero.
		/// </summary>
		public bool showCity {
			get { return m_showCity; }
			set {
				if (m_showCity != value) {
					if (value) {
						gameObject.SetActive(true);
					}
					if (m_cityText != null) {
						m_cityText.gameObject.SetActive(value);
					}
				}
				m_showCity = value;
			}
		}
		public bool showName {
			get { return m_showName; }
			set {
				m_showName = value;
			}
		}
		public bool showCityImage {
			get { return m_cityLandmarkImage.showImage; }
			set { m_cityLandmarkImage.showImage = value; }
		}


		bool m_isSelected;
		bool m_isHovered;
		public bool isSelectedOrHovered { get { return isSelected || isHovered; } }
		public bool isSelected {
			get { return m_isSelected; }
			set {
				m_isSelected = value;
				m_cityDot.isSelected = value;
				UpdateState();
			}
		}
		public bool isHovered {
			get { return m_isHovered; }
			set {
				m_isHovered = value;
				m_cityDot.isHovered = value;
				UpdateState();
			}
		}

		bool m_currentLocation;
		public bool isCurrentLocation {
			get { return m_currentLocation; }
			set {
				if (m_currentLocation != value) {
					m_currentLocation = value;
					UpdateState();
				}
			}
		}

		bool m_hasClue;
		/// <summary>
		/// Setters that compare before assigning skip UpdateState when the value does not change.
		/// </summary>
		public bool isAvailableDestination { get { return m_isAvailableDestination; } set { if (m_isAvailableDestination != value) { m_isAvailableDestination = value; UpdateState(); } } }
		public bool hasClue { get { return m_hasClue; } set { if (m_hasClue != value) { m_hasClue = value; UpdateState(); } } }
		bool m_isBeingDemonstrated;
		public bool isBeingDemonstrated { get { return m_isBeingDemonstrated; } set { m_isBeingDemonstrated = value; UpdateState(); } }
		public CityState currentState { get { return m_currentState; } set { m_currentState = value; m_cityDot.cityDotState = value; } }
		public GameObject GetGameObject() { return gameObject; }

		CityState m_currentState;
		bool m_isAvailableDestination;

		public ICityInfo cityInfo { get; set; }

		/// <summary>
		/// The fade range grows with the city's world scale and by importantTextFadeDistMultiplier
		/// for selected, hovered or current cities, so those cities stay labelled from farther
		/// away.
		/// </summary>
		public float calculatedMinTextFadeDist { get { return rawMinTextFadeDist * cityScale * currentCityMultiplier; } }
		public float calculatedMaxTextFadeDist { get { return rawMaxTextFadeDist * cityScale * currentCityMultiplier; } }

		float currentCityMultiplier { get { var curCityIsThisCity = (player != null && player.currentCity == cityInfo); return (isSelectedOrHovered || curCityIsThisCity) ? importantTextFadeDistMultiplier : 1; } }
		float cityScale { get { return transform.lossyScale.Average(); } }	// should only need to be calculated once since the city should never change size
		public Vector3 cityEarthNormal {
			get {
				var cityLocation = cityInfo.location;
				var dir = GlobeMaths.CoordinatesToWorld(cityLocation);
				return dir;
			}
		}

		CityDot m_cityDot;
		CityLandmarkImage m_cityLandmarkImage;

		/// <summary>
		/// Requires children named "Dot" and "CityImage" with these components; otherwise later
		/// member accesses throw.
		/// </summary>
		void Awake() {
			var dotGameObject = gameObject.FindChildWithName("Dot");
			m_cityDot = dotGameObject.GetComponent<CityDot>();

			var cityImageGameObject = gameObject.FindChildWithName("CityImage");
			m_cityLandmarkImage = cityImageGameObject.GetComponent<CityLandmarkImage>();
		}

		/// <summary>
		/// cityInfo must be assigned before Start, since both placement and the text rely on it.
		/// </summary>
		void Start() {
			var localpos = GlobeMaths.WorldPosToTransform(cityPosMultiplier * cityEarthNormal);
			transform.localPosition = localpos.translation;
			transform.localRotation = localpos.rotation;

			CreateCityText();
			m_cityLandmarkImage.cityName = cityInfo.name;
		}

		void Update() {
			UpdateCityText();
			UpdateDotOpacity();
		}

		void OnDestroy() {
			DestroyCityText();
		}

		#region City text
		CityText m_cityText;
		/// <summary>
		/// Both text colours start with alpha zero, so the labels fade in rather than pop in. The
		/// prefab's colours are kept apart from their alpha.
		/// </summary>
		void CreateCityText() {
			m_cityText = Instantiate(cityTextPrefab, transform);
			m_cityText.city = this;
			var textObj = m_cityText.gameObject;
			textObj.name = gameObject.name + " Text";
			nameText.text = cityInfo.displayName.ToUpper();
			_nameTextColor = nameText.color;
			nameTextColor = nameText.color.WithA(0);
			_infoTextColor = infoText.color;
			infoTextColor = infoText.color.WithA(0);
			_cityTextEnabled = m_cityText.textCanvas.gameObject.activeSelf;
		}

		void UpdateCityText() {
			if (m_cityText != null) {
				var shouldShowDestinationInfo = UpdateInfoTextContents();
				// Whether the text is a distance is found by searching its contents for the suffix
				// added in UpdateMilesInfo. Changing that suffix breaks the smaller text and the
				// dimming.
				var infoTextIsMiles = infoText.text.Contains("miles away");

				var desiredNameOpacity = CalculateDesiredNameOpacity();
				var desiredInfoOpacity = shouldShowDestinationInfo ? desiredNameOpacity : 0;
				desiredInfoOpacity *= (infoTextIsMiles ? milesAwayOpacityMultiplier : 1);

				// The change per frame is capped at textFadeSpeed * deltaTime. For example, at
				// speed 1 and 60 fps, a full fade takes about one second.
				nameTextColor = nameText.color.WithA(Maths.MoveTowards(nameTextColor.a, desiredNameOpacity, textFadeSpeed * Time.deltaTime));
				infoTextColor = infoText.color.WithA(Maths.MoveTowards(infoTextColor.a, desiredInfoOpacity, textFadeSpeed * Time.deltaTime));
				// The text canvas is turned off while both texts are fully transparent, and turned
				// back on as soon as either needs alpha.
				cityTextEnabled = (nameText.color.a > 0 || infoText.color.a > 0);

				m_cityText.useLargeNameText = cityInfo.isLondon && Game.Static.game != null && !Game.Static.game.hasBegunGame;
				m_cityText.useSmallInfoText = infoTextIsMiles;
			}
		}
		Color nameTextColor {
			get {
				return _nameTextColor;
			}
			set {
				if (value != nameTextColor) {
					nameText.color = value;
					_nameTextColor = value;
				}
			}
		}
		Color infoTextColor {
			get {
				return _infoTextColor;
			}
			set {
				if (value != infoTextColor) {
					infoText.color = value;
					_infoTextColor = value;
				}
			}
		}
		bool cityTextEnabled {
			get {
				return _cityTextEnabled;
			}
			set {
				if (value != cityTextEnabled) {
					_cityTextEnabled = value;
					m_cityText.textCanvas.gameObject.SetActive(value);
				}
			}
		}
		/// <summary>
		/// The dot fades over one second each way, since the rate is deltaTime per frame.
		/// </summary>
		void UpdateDotOpacity() {
			// Calculate the city's drawing opacity
			m_cityDot.drawOpacity = Maths.MoveTowards(
				m_cityDot.drawOpacity,
				showCity ? 1.0f : 0.0f,
				Time.deltaTime
				);

			// Unspawn the gameObject since it's invisible. 
			// Also, if it's unspawned, it will show instantly once it spawns.
			if (!showCity && m_cityDot.drawOpacity == 0.0f)
				gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns the target alpha from 0 to 1 for the name. Any failed check returns 0, and the
		/// caller fades toward it.
		/// </summary>
		float CalculateDesiredNameOpacity() {
			bool shouldShow = showName;
			if (!shouldShow || !globeView.show2DLayer) {
				return 0;
			}

			// update show based on 'visibility'
			// cities need to be showing period since there is no point text being visible but not the city
			// but if the city is showing then we can enable/disable the text separately
			var isSelectedOrHovered = this.isSelectedOrHovered;
			var curCityIsThisCity = (player != null && player.currentCity == cityInfo);
			var isImportantCity = isSelectedOrHovered || curCityIsThisCity;
			var isLondonAndHasntBegunGame = false;
			var hasBegunGame = Game.Static.game == null || Game.Static.game.hasBegunGame;
			if (cityInfo.isLondon) {
				if (Game.Static.game != null) {
					isLondonAndHasntBegunGame = !hasBegunGame && (Game.Static.game.globeCameraControls.mode != GlobeCameraControls.Mode.Zoomed); // shows london afterwards if you zoom in
					shouldShow |= isLondonAndHasntBegunGame; // london should show before the game starts no matter what month it is starting in
				}
			} else {
				shouldShow &= hasBegunGame;
			}
			// Cities behind the camera get no label, whatever their importance.
			shouldShow &= !isCityBehindCamera;

			if (shouldShow) {
				// special short-circuit for important cities
				if (isImportantCity)
					shouldShow = globeView.IsNormalOnThisSideOfWorld(transform.up);
				else
					shouldShow = globeView.ShouldShowOverlayWithEarthNormal(transform.up);
			}
			if (!shouldShow)
				return 0;

			// Stays at MaxValue when London is shown before the game begins, so its opacity is
			// never scaled by distance.
			var sqrDist = float.MaxValue;
			// dist
			if (shouldShow && !isLondonAndHasntBegunGame) {
				var camPos = Camera.main.transform.position;
				var diff = (transform.position - camPos);
				sqrDist = diff.sqrMagnitude;
				if (!isBeingDemonstrated && !isImportantCity)
					shouldShow = diff.sqrMagnitude <= calculatedMaxTextFadeDist.Square();
			}

			if (shouldShow) {
				if (isBeingDemonstrated) {
					return 1; // I would like it to fade in but it doesn't since this method is ran after that update.
				}
				float desiredNameOpacity = 1;    // alpha
				if (!isLondonAndHasntBegunGame) {
					var dist = Mathf.Sqrt(sqrDist);
					// The name is fully opaque at the minimum fade distance and gone at the
					// maximum. For example, with a range of 10 to 20, a distance of 15 gives an
					// alpha of 0.5.
					desiredNameOpacity = 1 - Utils.Maths.Norm(dist, calculatedMinTextFadeDist, calculatedMaxTextFadeDist);
				}
				if (!isSelectedOrHovered) {
					desiredNameOpacity *= nonSelectedOpacityMultiplier;
				}
				// only have opacity if we are on the route
				if (desiredNameOpacity > 0 && globeController != null && player != null) {
					var selectedCity = globeController.selectedCity?.cityInfo;
					// Ok, so if we a city selected that is on our computed route, but then we hover
					// over a fresh city, it will clear the cities along the selected route, since
					// the hover route will be showing, so we need to check the destination city of 
					// both routes so we can get the cities along both of them
					if (desiredNameOpacity > 0 && selectedCity != null &&
						selectedCity != player.currentCity && !isSelectedOrHovered &&
						cityInfo != player.currentCity) {	// exclude location city always, since it will be on the route if the selected city is coming soon

						// When no route has been computed, the route filter is skipped and the
						// opacity is left as it is.
						bool hasActiveRoute = player.routeFinder != null && player.routeFinder.bestRoute != null;
						if (hasActiveRoute) {
							bool onSelectedRoute = false;
							if (player.routeFinder.bestRoute.citiesOnRoute.Contains(cityInfo)) onSelectedRoute = true;
							if (globeController.hoverCity != null && player.hoverRouteFinder != null && player.hoverRouteFinder.bestRoute != null  && player.hoverRouteFinder.bestRoute.citiesOnRoute.Contains(cityInfo)) onSelectedRoute = true;
							if (!onSelectedRoute) desiredNameOpacity = 0;
						}
					}
				}
				return desiredNameOpacity;
			} else {
				return 0;
			}
		}

		/// <summary>
		/// The first call only starts the timer and returns null. Text is only produced while the
		/// timer is running, which delays the distance text briefly.
		/// </summary>
		string UpdateMilesInfo() {
			string retval = null;
			if (showMilesInfoTimer == null) {
				showMilesInfoTimer = new Timer(showMilesInfoTime);
				showMilesInfoTimer.Start();
			} else if (showMilesInfoTimer.timerState == TimerState.Playing) {
				var dist = GlobeMaths.SurfaceDistanceInMiles(GlobeMaths.SurfaceDistanceBetweenCoordinates(player.coordinates, cityInfo.location));
				// Rounded to two significant figures. For example, 1,234 miles shows as "1,200
				// miles away".
				dist = Utils.Maths.RoundToSignificantFigures((int)dist, 2);
				retval = string.Format("{0:N0}", dist);
				retval += " miles away";
			}
			return retval;
		}

		// returns true if there is info text to show, false if there is none
		bool UpdateInfoTextContents() {
			// write the miles text directly onto the text since the text is done manually at runtime
			var retval = false;
			var oldText = infoText.text;
			string info = null;
			var player = City.player;
			var game = Game.Static.game;
			var playerCity = player?.currentCity;
			if (game != null && game.globeCameraControls.mode == GlobeCameraControls.Mode.Zoomed) {
				return false; // don't show destination names when we're in city mode
			}
			var hoverRoute = player?.hoverRouteFinder?.bestRoute;
			var hoverCity = (globeController != null && globeController.hoverCity != null) ? globeController.hoverCity.cityInfo : null;
			var selectedCity = (globeController != null && globeController.selectedCity != null) ? globeController.selectedCity.cityInfo : null;

			var route = player?.routeFinder?.bestRoute; // the selected route
			if (selectedCity != null && selectedCity != playerCity) {
				if (player.currentCity == cityInfo) {
					// available destination is showing or would show
					// prioritize the selected route, but if you've chosen a route to make then show the route being made instead
					if (route != null && hoverRoute == null) {
						info = "departs " + player.DescriptionOfDaysUntilNextSailingOf(route.journeys.First());
					}
				} else if (selectedCity == cityInfo) {
					// the destination is showing
					if (route != null) {
						var currentDay = (int)clock.currentTime.days;
						// The arrival day is counted from 1, so one is subtracted before taking
						// the difference from the current day.
						var numOfDays = (route.arrivalDayNumber - 1) - currentDay;
						if (route.approximated) {
							info = TextGen.Calendar.ApproximateNumberOfDaysInWords(numOfDays);
						} else {
							info = TextGen.Calendar.ArrivalDay(numOfDays, player.dayOfWeek);
						}
					} else if (cityInfo == hoverCity) {
						retval = true;
						info = UpdateMilesInfo();
					}
				}
			}
			if (info == null && hoverCity != null && hoverCity != playerCity) {
				if (player.currentCity == cityInfo) {
					// prioritize the selected route, but if you've chosen a route to make then show the route being made instead
					if (hoverRoute != null) {
						info = "departs " + player.DescriptionOfDaysUntilNextSailingOf(hoverRoute.journeys.First());
					}
				} else if (hoverCity == cityInfo && selectedCity != cityInfo) {
					if (hoverRoute != null) {
						var currentDay = (int)clock.currentTime.days;
						var numOfDays = (hoverRoute.arrivalDayNumber - 1) - currentDay;
						if (hoverRoute.approximated) {
							info = TextGen.Calendar.ApproximateNumberOfDaysInWords(numOfDays);
						} else {
							info = TextGen.Calendar.ArrivalDay(numOfDays, player.dayOfWeek);
						}
					} else {
						retval = true;
						info = UpdateMilesInfo();
					}
				}
			}

			// When no distance text is wanted this frame, the timer is dropped, so the short delay
			// repeats the next time a distance is shown.
			if (retval) {
				showMilesInfoTimer.Loop();
			} else {
				showMilesInfoTimer = null;
			}
			
			// This overrides any route or distance text worked out above.
			if (cityInfo.isLondon && Game.Static.game != null && !Game.Static.game.hasBegunGame && Game.Static.globeController.showClickLondonText) {
				info = "Click to begin";
			}

			// software rendering optimization: text is hardware accelerated, but slow to set to itself
			var hasValidInfo = (info != null);
			// Setting text is costly even when the value is the same, so it is only set when it
			// has changed. When there is no info, the old text is left in place and only faded
			// out.
			if (hasValidInfo && info != oldText)
				infoText.text = info;

			return hasValidInfo;
		}

		bool isCityBehindCamera {
			get {
				// transform to world space to screen space and check depth coordinate
				var camera = Camera.main;
				var screenPosOfCity = camera.WorldToScreenPoint(transform.position);
				// A point behind the camera gets a screen depth that is below the near clip plane.
				return screenPosOfCity.z < camera.nearClipPlane;
			}
		}

		void DestroyCityText() {
			if (m_cityText != null) {
				Destroy(m_cityText.gameObject);
				m_cityText = null;
			}
		}
		#endregion

		public Vector3 CalculateCityTextPosition() {
			return CalculateCityTextPosition(Vector3.zero);
		}

		public Vector3 CalculateCityTextPosition(Vector3 offset) {
			return globeView.WorldPositionToUIPosition(transform.position + offset);
		}

		/// <summary>
		/// Priority order is current location, then available destination, then clue, then normal.
		/// </summary>
		void UpdateState() {
			if (isCurrentLocation) {
				currentState = CityState.CurrentLocation;
			} else if (isAvailableDestination) {
				currentState = CityState.AvailableDestination;
			} else if (hasClue) {
				currentState = CityState.HasClue;
			} else {
				currentState = CityState.Normal;
			}
		}

		// shortcuts
		Text nameText { get { return m_cityText != null ? m_cityText.nameText : null; } }
		Text infoText { get { return m_cityText != null ? m_cityText.infoText : null; } }
		static IClock clock { get { return GameData.Static.clock; } }
		static Game.Player.IPlayer player { get { return Game.Static.player; } }
		static Game.GlobeController globeController { get { return Game.Static.globeController; } }
		static IGlobeView globeView { get { return Static.globeView; } }
		static GlobeCameraControls globeCameraControls { get { return Game.Static.globeCameraControls; } }
	}
}
