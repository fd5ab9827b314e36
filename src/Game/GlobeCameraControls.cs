/*
 * Drives a GlobeCamera (taken from the same GameObject in Awake) from mouse, keyboard and UI zoom
 * input, and from several automatic modes such as object zoom, travel tracking, journey framing,
 * elastic tracking, a prologue spin and an idle auto spin. Mouse and button input arrives through
 * DynamicEvent listeners that Awake registers and OnDestroy removes; the handlers only accumulate
 * state (drift speed, scroll, drag-zoom and UI zoom offsets), and each Update then consumes it in
 * a fixed order before easing mode sliders into roll, turn, tilt and target distance. Pans add
 * their vertical part to _combinedPanZoomSpeedY during the frame, UpdateModeBasedRotations applies
 * it, and Update resets it to its sentinel at the end. Public calls like SetTargetObject,
 * SetTargetJourney, SetLookAtCoordinates and StartElasticTracking first call
 * CancelAutomaticMovement, which returns to User mode and raises events for any object that lost
 * tracking, and then set a new mode and animated target.
 */
using GameData;
using GameResources;
using GameResources.MapData;
using GameViews;
using GameViews.Globe;
using GameViews.Settings;
using GameViews.Story;
using UnityEngine;
using UserInputConstants = Game.UserInput.Constants;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.UserInput;
using Game.Player;

namespace Game
{
    /// <summary>
    /// Every member reaches the camera through the globeCamera property, which is only populated in
    /// Awake, so the camera calls here assume Awake has already run.
    /// </summary>
    public class GlobeCameraControls : MonoBehaviour
    {
        #region Private Constants
        /// <summary>
        /// Shared by several unrelated steps: the roll acceleration in User mode, the per-frame
        /// tilt step, the pan-to-drift conversion and the distance window for the zoom-in
        /// threshold.
        /// </summary>
        private const float kFastRollHeadingAcceleration = 0.02f;
        private const float kFastHeadingSettleSpeed = 0.1f;
        private const float kMaxPinchToZoomSpeed = 4.0f;
        /// <summary>
        /// Only used as the gain that pulls the camera distance toward 2.0 during auto spin.
        /// </summary>
        private const float kMinimumVicinityNearnessThreshold = 0.15f;
        private const float kMaximumVicinityNearnessThreshold = 0.4f;
        private const float kMaximumVicnityDistanceThreshold = 0.5f;
        /// <summary>
        /// Together with the two durations below, SetUpAnimationTo maps a travel distance between 0
        /// and this value to an animation length between 0.9 and 2 seconds.
        /// </summary>
        private const float kAnimMaxTravelDistanceForDuration = 1.0f;
        private const float kAnimMinDuration = 0.9f;
        private const float kAnimMaxDuration = 2f;
        private const float kOrdinaryMaximumTilt = 0.8f;
        /// <summary>
        /// Target distance for Zoomed mode and the low end of the travel-height lerp; the physical
        /// zoom-in test in UpdateZoomedMode measures from this height.
        /// </summary>
        private const float kZoomedCameraHeight = 0.04f;
        /// <summary>
        /// Tilt offset reached when the zoom slider is fully eased in; blended over whatever offset
        /// the current mode asks for.
        /// </summary>
        private const float kZoomedModeTiltOffset = 0.25f;
        /// <summary>
        /// The zoom slider only starts rising once the camera is closer to the surface than this.
        /// </summary>
        private const float kZoomedModeTiltBeginDistance = 0.3f;
        private const float kZoomedModeMoveToTiltSpeed = 0.03f;
        /// <summary>
        /// Travel-track height while the journey progress scalar is at 1; at 0 the height falls to
        /// kZoomedCameraHeight.
        /// </summary>
        private const float kTravelModeHeight = 0.30f;
        private const float kTravelModeMaxBaseTilt = 0.6f;
        private const float kTravelModeMinTiltOffset = 0f;
        /// <summary>
        /// Also reused as a negative gain in UpdateMouseZoom, which is why a positive total zoom
        /// offset lowers the camera and a negative one raises it.
        /// </summary>
        private const float kTravelModeMaxTiltOffset = -0.05f;
        private const float kMinTravelModeTurnMultiplier = 0.4f;
        private const float kMaxTravelModeTurns = 0.1f;
        private const float kMaxTravelModeLocalRoll = 0.2f;
        /// <summary>
        /// SetTargetJourney adds this to the scaled journey length, so even a very short journey is
        /// framed from at least this height.
        /// </summary>
        private const float kMinCameraDistanceToTargetJourney = 0.055f;
        /// <summary>
        /// Used well beyond journeys: as the input dead zone, the per-frame local roll and
        /// tilt-offset steps, and the base of the Pow smoothing for the zoom anchor.
        /// </summary>
        private const float kMinJourneyLengthForCameraTargetting = 0.01f;
        /// <summary>
        /// Example: a surface distance of 0.21 gives (0.21 - 0.01) × 0.9 + 0.055 = 0.235 as the
        /// journey camera height.
        /// </summary>
        private const float kJourneyLengthToCameraDistanceRatio = 0.9f;
        /// <summary>
        /// Applied in Awake only; Reset does not restore it.
        /// </summary>
        private const float kDefaultElasticLerp = 0.2f;
        private const float kPrologueLookAtY = 0.4f;
        /// <summary>
        /// The prologue descent eases the distance from 2.0 down to 0.25.
        /// </summary>
        private const float kPrologueStartDistance = 2.0f;
        private const float kPrologueFinalDistance = 0.25f;

        /// <summary>
        /// Marks that no drag is in progress; HandleMouseHeldEvent ignores moves until a non-UI
        /// press stores a real position.
        /// </summary>
        private static readonly Vector2 kInvalidHeldPosition = new Vector2(-1, -1);
        /// <summary>
        /// Sentinel for the right/middle drag zoom; with both previous and current Y at
        /// float.MaxValue their difference is zero, so UpdateMouseZoom gets no drag-zoom offset.
        /// </summary>
        private const float kInvalidZoomYReference = float.MaxValue;
        /// <summary>
        /// Means no pan touched the vertical drift this frame, so UpdateModeBasedRotations leaves
        /// driftSpeed.y as it is.
        /// </summary>
        private const float kDidNotPanOrZoom = float.MaxValue;
        private const float kInvalidPrevHeldTime = -1;
        /// <summary>
        /// Seconds during which auto spin stays paused after each user pan.
        /// </summary>
        private const float kAutoSpinUserOverrideCountdownLength = 2f;
        #endregion Constants

        /// <summary>
        /// Chosen by the public entry points; CancelAutomaticMovement always returns to User.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Free user control; vertical drift comes from pans and roll settles more slowly near
            /// latitude 0.
            /// </summary>
            User,
            /// <summary>
            /// Camera moves to kZoomedCameraHeight over targetObject; isZoomed also needs that
            /// object to exist.
            /// </summary>
            Zoomed,
            /// <summary>
            /// Camera target is re-read from targetObject's position every frame, with a height
            /// that depends on journey progress.
            /// </summary>
            TravelTrack,
            /// <summary>
            /// Set by SetTargetJourney; the roll heading follows the journey direction.
            /// </summary>
            SelectJourney,
            /// <summary>
            /// Each frame eases the target toward elasticTrackingPoint and elasticTrackDistance.
            /// </summary>
            ElasticTracking,
            /// <summary>
            /// Scripted spin and descent with user interaction disabled until the descent
            /// completes.
            /// </summary>
            PrologueSpin
        }

        public Mode mode { get; private set; }
        public GameObject targetObject { get; private set; }
        /// <summary>
        /// Null when there is no target or the target has no IMutableCity component.
        /// </summary>
        public IMutableCity targetCity
        {
            get
            {
                return targetObject != null ? targetObject.GetComponentWhichImplements<IMutableCity>() : null;
            }
        }
        /// <summary>
        /// Resolves through a PlayerDot component on the target; null when either is absent.
        /// </summary>
        public global::Game.Player.IPlayer targetPlayer
        {
            get
            {
                if (targetObject != null)
                {
                    var playerDot = targetObject.GetComponentWhichImplements<PlayerDot>();
                    if (playerDot != null)
                    {
                        return playerDot.player;
                    }
                }
                return null;
            }
        }
        public IJourneyInfo targetJourney { get; private set; }

        /// <summary>
        /// Uses Unity's object truth test, so a destroyed target also reads as not zoomed.
        /// </summary>
        public bool isZoomed { get { return targetObject && mode == Mode.Zoomed; } }

        public float decellerationMultiplier { get; set; }
        /// <summary>
        /// Written by StartElasticTracking and by the public UpdateElasticTracking overload; read
        /// every frame only while in ElasticTracking mode.
        /// </summary>
        public Vector2 elasticTrackingPoint { get; set; }
        public float elasticTrackDistance { get; set; }
        /// <summary>
        /// Scales the 30 × deltaTime elastic step; at 60 fps the default 0.2 moves about a tenth of
        /// the remaining gap per frame.
        /// </summary>
        public float elasticLerp { get; set; }
        /// <summary>
        /// Only acts in User mode and only while no pan has happened in the last
        /// kAutoSpinUserOverrideCountdownLength seconds.
        /// </summary>
        public bool autoSpin { get; set; }
        public Vector2 lookAtCoordinates { get { return globeCamera.lookAtCoordinates; } }
        public float distanceFromSurface { get { return globeCamera.distanceFromSurface; } }
        /// <summary>
        /// Scales every ApplyDeltaZoom call, which covers both the "Zoom" event and keyboard zoom,
        /// but not scroll or drag zoom.
        /// </summary>
        public float uiButtonZoomDistanceMultiplier = 1f;
        public float userCameraFloor { get { return 0.05f; } }

        /// <summary>
        /// The returned Vector3 carries coordinates in x and y and a distance in z, as
        /// FrameCoordinatesInArray uses it.
        /// </summary>
        public Vector3 LookAtPointForCoords(Vector2[] coordinates)
        {
            return _globeCamera.LookAtPointForCoords(coordinates);
        }

        // Should pretty much only be used for opening and/or closing popups
        public bool userInteractionEnabled
        {
            get
            {
                return _userInteractionEnabled;
            }
            // Disabling also drops any in-progress mouse zoom and pan; enabling does not restore
            // them.
            set
            {
                _userInteractionEnabled = value;
                if (!_userInteractionEnabled)
                {
                    CancelUserControls();
                }
            }
        }

        #region Inverted Zoom

        /// <summary>
        /// Flips only the scroll-wheel sign in OnMouseScrollZoomed; keyboard, drag and button zoom
        /// are unaffected.
        /// </summary>
        public bool invertCameraZoom { get; set; }        
        #endregion

        #region Private variables
        /// <summary>
        /// The delegates are kept so OnDestroy can pass the same instances to
        /// DynamicEvent.RemoveListener.
        /// </summary>
        private EventHandler<DynamicEvent.Args> _userHeldMouse_BeginHandler;
        private EventHandler<DynamicEvent.Args> _userHeldMouseHandler;
        private EventHandler<DynamicEvent.Args> _userHeldMouse_EndHandler;
        private EventHandler<DynamicEvent.Args> _userScrolledMouseBeginHandler;
        private EventHandler<DynamicEvent.Args> _userScrolledMouseHandler;
        private EventHandler<DynamicEvent.Args> _userAltHeldMouseHandler;
        private EventHandler<DynamicEvent.Args> _userAltHeldMouse_EndHandler;
        private EventHandler<DynamicEvent.Args> _userScrollHeldMouseHandler;
        private EventHandler<DynamicEvent.Args> _userScrollHeldMouse_End;
        private EventHandler<DynamicEvent.Args> _uiZoomButton_ClickedHandler;

        /// <summary>
        /// Set by CancelMousePan and cleared only at the next on-screen press, so a cancelled drag
        /// stays inert until the button is pressed again.
        /// </summary>
        private bool _panHasBeenCancelled = false;

        /// <summary>
        /// Accumulates scroll between frames; UpdateMouseZoom negates it, uses it and zeroes it.
        /// </summary>
        private float _scrollZoomOffset;

        /// <summary>
        /// Time and position of the last drag sample, used to turn pixel deltas into a per-second
        /// pan speed.
        /// </summary>
        private float _prevHeldTime = kInvalidPrevHeldTime;
        private Vector2 _prevHeldPosition = kInvalidHeldPosition;
        /// <summary>
        /// Button and keyboard zoom accumulate here; UpdateMouseZoom moves it into the smoother's
        /// target and zeroes it.
        /// </summary>
        private float _uiZoomOffset;
        private Utils.Animation.SmoothFollowFloat _uiZoomOffsetSmoother;

        /// <summary>
        /// Read through uiZoomOffsetSmoother, which copies changed values into the existing
        /// smoother each time it is accessed.
        /// </summary>
        public float maxUISmoothedZoomAcceleration = 1f;
        public float maxUISmoothedZoomSpeed = 1f;

        /// <summary>
        /// Whether the previous UpdateMouseZoom had a non-zero offset; the change from false to
        /// true cancels automatic movement.
        /// </summary>
        private bool _hasOngoingZoom;
        /// <summary>
        /// Last scroll position, used as the zoom anchor; it is kept after scrolling ends, so later
        /// zoom frames still anchor there.
        /// </summary>
        private Vector2 _mouseScreenPos;

        /// <summary>
        /// Smoothed anchor coordinates; Vector2.zero is treated as unset and is replaced outright
        /// by the next sample.
        /// </summary>
        private Vector2 _currentZoomCoordinates;

        /// <summary>
        /// Cleared after every release and set again only by a press that passes the fullscreen or
        /// border test in OnMouseHeldDown_Begin; drags and flings require it.
        /// </summary>
        public bool clickStartedOnScreen = true;

        /// <summary>
        /// Shift doubles keyboard pan speed and Control halves it; Shift wins if both are held.
        /// </summary>
        private float keyboardSpeedUpMultiplier = 2f;
        private float keyboardSlowdownMultiplier = 0.5f;
        private float keyboardMovementSpeed = 0.3f;

        private float keyboardZoomSpeed = 3f;
        /// <summary>
        /// Updated by OnApplicationFocus; gates mouse pan handling but not keyboard input.
        /// </summary>
        public bool windowFocused = true;

        /// <summary>
        /// Right and middle drag share one zoom gesture, so the gesture only ends when both buttons
        /// are released.
        /// </summary>
        private bool isMiddleMouseDown;
        private bool isRightMouseDown;
        /// <summary>
        /// Normalised screen Y values for drag zoom; only the frame-to-frame difference of prev and
        /// curr drives zooming.
        /// </summary>
        private float _zoomYReference = kInvalidZoomYReference;
        private float _zoomYPrevPos = kInvalidZoomYReference;
        private float _zoomYCurrPos = kInvalidZoomYReference;

        private bool _userInteractionEnabled = true;

        /// <summary>
        /// Smoothed drag velocity applied once more on release as a fling.
        /// </summary>
        private Vector2 mouseUpPanSpeed = Vector2.zero;

        private GlobeCamera _globeCamera; 

        // As the user presses W/A/S/D, we damp the effect of the movement over time. For example, if the user presses
        // W, we won't start moving the camera straight away; the value is an offset that is applied to input received
        // from mouse clicks and dragging.
        private float _dampedGlobeZoomInput;
        /// <summary>
        /// Keyboard pan input after damping; _prevGlobeMoveInput remembers last frame's value so
        /// one final zero pan is sent when input ends.
        /// </summary>
        private Vector2 _dampedGlobeMoveInput = Vector2.zero;
        private Vector2 _prevGlobeMoveInput = Vector2.zero;


        // Do panning and zooming actions interact?
        private float _combinedPanZoomSpeedY = kDidNotPanOrZoom;

        // Slider for the change over to travel mode camera
        private float _travelModeSlider;

        // Slider used for changing the UI depending on zooming in on the journey
        private float _travelZoomSlider;

        // Slider for change between the user mode & the zoomed mode
        private float _zoomModeSlider;

        /// <summary>
        /// Radians from AngleFromHorizontalOnGlobe, used as the roll heading in SelectJourney mode.
        /// </summary>
        private float _targetJourneyHeading;
        /// <summary>
        /// Multiplies every zoom step in UpdateMouseZoom; Reset sets it back to 1.
        /// </summary>
        private float _pinchEffectivenessScalar = 1f;

        // Prologue
        private bool _prologueDescentActive = false;
        /// <summary>
        /// Descent length in seconds and time spent so far; the descent ends when elapsed reaches
        /// duration.
        /// </summary>
        private float _prologueDuration;
        private float _prologueTimeElapsed;
        /// <summary>
        /// Start and end look-at coordinates of the descent, captured when it starts.
        /// </summary>
        private Vector2 _prologueDescentStartLookAt;
        private Vector2 _prologueDescentTargetLookAt;

        // Was the user zoomed or not - this can get set to false without them
        // zooming out if they releases the pinch guesture.
        private bool _physicallyZoomed = false;
        /// <summary>
        /// Read and written only through the didZoomObject property.
        /// </summary>
        private WeakReference<GameObject> _didZoomObject = new WeakReference<GameObject>();

        // Biases the user control camera if it was previously automatically being moved towards the current journey
        private float _autoSpinUserOverrideCountdown = 0f;
        #endregion

        #region Anim Support
        /// <summary>
        /// _globeCamera must be fetched before Reset, because Reset calls into the camera.
        /// </summary>
        void Awake()
        {
            _globeCamera = GetComponent<GlobeCamera>();

            elasticLerp = kDefaultElasticLerp;

            Reset();

            // Each payload is read by key: "isUI" and "screenPos" for held and scroll events,
            // "offset" for scroll and "zoom" for the button event.
            _userHeldMouse_BeginHandler = DynamicEvent.AddListener(UserInputConstants.kEvent_UserHeldMouse_Begin, (object source, DynamicEvent.Args args) => {
                HandleMouseHeldBeginEvent(args.data);
            });

            _userHeldMouseHandler = DynamicEvent.AddListener(UserInputConstants.kEvent_UserHeldMouse, (object source, DynamicEvent.Args args) => {
                HandleMouseHeldEvent(args.data);
            });

            _userHeldMouse_EndHandler = DynamicEvent.AddListener(UserInputConstants.kEvent_UserHeldMouse_End, (object source, DynamicEvent.Args args) => {
                HandleMouseHeldEndEvent(args.data);
            });
            _userScrolledMouseBeginHandler = DynamicEvent.AddListener(UserInputConstants.kEvent_UserScrolledMouse_Begin, (object source, DynamicEvent.Args args) => {
                HandleMouseZoomBeginEvent(args.data);
            });

            _userScrolledMouseHandler = DynamicEvent.AddListener(UserInputConstants.kEvent_UserScrolledMouse, (object source, DynamicEvent.Args args) => {
                HandleMouseZoomEvent(args.data);
            });

            // Alt-held drag feeds the same drag-zoom path as a middle-button drag.
            _userAltHeldMouseHandler = DynamicEvent.AddListener( UserInputConstants.kEvent_UserAltHeldMouse, (object source, DynamicEvent.Args args) => {
                isRightMouseDown = true;
                Vector2 mousePos = (Vector2)args.data["screenPos"];
                OnRightMouseZoom(mousePos.y);
            });

            // The gesture state is cleared only if the middle button is also up, so swapping
            // buttons mid-drag keeps the zoom reference.
            _userAltHeldMouse_EndHandler = DynamicEvent.AddListener(UserInputConstants.kEvent_UserAltHeldMouse_End, (object source, DynamicEvent.Args args) => {
                isRightMouseDown = false;
                if (!isMiddleMouseDown)
                {
                    OnRightMouseZoomEnded();
                }
            });

            _userScrollHeldMouseHandler = DynamicEvent.AddListener(UserInputConstants.kEvent_UserScrollHeldMouse, (object source, DynamicEvent.Args args) => {
                isMiddleMouseDown = true;
                Vector2 mousePos = (Vector2)args.data["screenPos"];
                OnRightMouseZoom(mousePos.y);
            });

            _userScrollHeldMouse_End = DynamicEvent.AddListener(UserInputConstants.kEvent_UserScrollHeldMouse_End, (object source, DynamicEvent.Args args) => {
                isMiddleMouseDown = false;
                if (!isRightMouseDown)
                {
                    OnRightMouseZoomEnded();
                }
            });

            // The payload's "zoom" value goes through ApplyDeltaZoom, so it is smoothed over
            // several frames rather than applied at once.
            _uiZoomButton_ClickedHandler = DynamicEvent.AddListener("Zoom", (object source, DynamicEvent.Args args) => {
                ApplyDeltaZoom((float)args.data["zoom"]);
            });
        }

        /// <summary>
        /// Returns to User mode with no target and cleared sliders and prologue state;
        /// targetJourney, _travelZoomSlider, elastic settings and pending input offsets are left as
        /// they are, and no camera events are raised.
        /// </summary>
        public void Reset()
        {
            this.globeCamera.Reset();
            globeCamera.distanceBasedMaximumTilt = kOrdinaryMaximumTilt;
            _physicallyZoomed = false;
            targetObject = null;
            didZoomObject = null;
            mode = Mode.User;
            _zoomModeSlider = 0;
            _travelModeSlider = 0;

            _combinedPanZoomSpeedY = kDidNotPanOrZoom;
            _pinchEffectivenessScalar = 1;

            _prologueDescentActive = false;
            _prologueDuration = 0;
            _prologueTimeElapsed = 0;
        }

        /// <summary>
        /// Removes each listener Awake added, using the stored delegates.
        /// </summary>
        void OnDestroy()
        {
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserHeldMouse_Begin, _userHeldMouse_BeginHandler);
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserHeldMouse, _userHeldMouseHandler);
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserHeldMouse_End, _userHeldMouse_EndHandler);
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserScrolledMouse_Begin, _userScrolledMouseBeginHandler);
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserScrolledMouse, _userScrolledMouseHandler);
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserAltHeldMouse, _userAltHeldMouseHandler);
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserAltHeldMouse_End, _userAltHeldMouse_EndHandler);
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserScrollHeldMouse, _userScrollHeldMouseHandler);
            DynamicEvent.RemoveListener(UserInputConstants.kEvent_UserScrollHeldMouse_End, _userScrollHeldMouse_End);
            DynamicEvent.RemoveListener("Zoom", _uiZoomButton_ClickedHandler);
        }

        /// <summary>
        /// Unity calls this with false when the window loses focus, which makes the mouse pan
        /// handlers ignore input.
        /// </summary>
        private void OnApplicationFocus(bool state)
        {
            windowFocused = state;
        }
        #endregion // Anim Support

        #region Event handlers
        /// <summary>
        /// The order matters: input steps run first so their pans are collected in
        /// _combinedPanZoomSpeedY before UpdateModeBasedRotations reads it, and the reset at the
        /// end makes the next frame start clean.
        /// </summary>
        void Update()
        {
            // Scaled frame time; keyboard damping and drag timing use unscaled time instead.
            float t = Time.deltaTime;

            UpdateKeyboardInput();
            UpdateMouseZoom();
            UpdateZoomedMode(t);
            UpdateTravelMode(t);
            UpdateModeBasedRotations();
            UpdateTilt(t);
            UpdateElasticTracking(t);
            UpdatePrologueSpinWithTime(t);
            UpdateAutoSpinWithTime(t);

            _combinedPanZoomSpeedY = kDidNotPanOrZoom;
        }
        #endregion

        #region Animation Affecting Modes and Support
        /// <summary>
        /// Sets roll target, roll acceleration and roll speed per mode, then banking turn and local
        /// roll from the travel sliders.
        /// </summary>
        private void UpdateModeBasedRotations()
        {
            // heading affecting vars
            float maxDriftSpeed = kFastHeadingSettleSpeed;
            float rollHeadingAcceleration = kFastRollHeadingAcceleration;
            float rollHeading = 0;

            if(mode == Mode.User)
            {
                // Apply the vertical pan/zoom speed gathered this frame.
                if (_combinedPanZoomSpeedY != kDidNotPanOrZoom)
                {
                    // Only the vertical drift is replaced; the horizontal part was already written
                    // directly by ApplyPanInDirection.
                    globeCamera.driftSpeed = new Vector2(globeCamera.driftSpeed.x, _combinedPanZoomSpeedY);
                }

                // figure out how close we are to the ideal latitude - if we are close, slow heading changes right down
                var latitudeOffsetFromIdeal = Utils.Maths.Wrap(globeCamera.lookAtCoordinates.y, -0.5f, 0.5f);
                float absDifference = Mathf.Abs(latitudeOffsetFromIdeal);
                var normClampedNearnessToIdealPos = Utils.Maths.NormClamp(absDifference, 0, 0.2f); // when near coords, start slowing down/stopping
                maxDriftSpeed = normClampedNearnessToIdealPos * kFastHeadingSettleSpeed;
                rollHeadingAcceleration = normClampedNearnessToIdealPos * kFastRollHeadingAcceleration;
            }
            else if(mode == Mode.SelectJourney)
            {
                // The journey heading is measured from north, so subtracting a quarter turn gives
                // the roll heading the camera uses.
                rollHeading = _targetJourneyHeading - Mathf.PI / 2.0f;
            }

            // In Zoomed, TravelTrack, ElasticTracking and PrologueSpin the roll target stays 0
            // with the full settle speed and acceleration.
            globeCamera.targetRollHeading = rollHeading;
            globeCamera.rollAcceleration = rollHeadingAcceleration;
            globeCamera.rollSpeedMultiplier = maxDriftSpeed;


            // and banking
            var travelEased = Utils.Maths.Ease(_travelModeSlider);
            // kMaxTurns is π/20 ≈ 0.157; with travelEased at 1, baseTurn is 0.4 × 0.157 ≈ 0.063,
            // and _travelZoomSlider lerps from there up to 0.157.
            float kMaxTurns = Mathf.PI / 2f / 10;
            float baseTurn = travelEased * kMinTravelModeTurnMultiplier * kMaxTurns;
            globeCamera.turn = Mathf.Lerp(baseTurn, kMaxTurns, _travelZoomSlider);    
            
            // localRoll
            float localRoll = travelEased * kMaxTravelModeLocalRoll * -0.5f * Mathf.PI;
            globeCamera.localRoll = Utils.Maths.MoveTowards(globeCamera.localRoll, localRoll, kMinJourneyLengthForCameraTargetting);
        }

        /// <summary>
        /// Picks a tilt limit and offset per mode and moves the camera toward them by
        /// frame-time-scaled steps.
        /// </summary>
        private void UpdateTilt(float deltaTime) {
            var maxBaseTilt = kOrdinaryMaximumTilt;
            var maxTiltOffset = 0f;  

            if (mode == Mode.TravelTrack) {
                maxBaseTilt = Mathf.Lerp(kOrdinaryMaximumTilt, kTravelModeMaxBaseTilt, _travelZoomSlider);
                maxTiltOffset = Mathf.Lerp(0, kTravelModeMaxTiltOffset, _travelZoomSlider);
            } else if (mode == Mode.ElasticTracking) {
                maxBaseTilt = 0.5f;
                maxTiltOffset = 0.1f;
            }

            // move to tilt
            float conformanceSpeed = 30 * deltaTime;
            globeCamera.distanceBasedMaximumTilt = Utils.Maths.MoveTowards(globeCamera.distanceBasedMaximumTilt, maxBaseTilt, conformanceSpeed * kFastRollHeadingAcceleration);

            // zoomed mode override
            maxTiltOffset = Mathf.Lerp(maxTiltOffset, kZoomedModeTiltOffset, Utils.Maths.Ease(_zoomModeSlider));

            globeCamera.tiltOffset = Utils.Maths.MoveTowards(globeCamera.tiltOffset, maxTiltOffset, conformanceSpeed * kMinJourneyLengthForCameraTargetting);
        }

        // TravelModeSlider--------------
        private static float globeCameraTravelTrackDistanceScalar
        {
            get
            {
                var activeJourney = player?.activeJourney;
                var percentage = activeJourney != null ? (float)activeJourney.overallProgress : 0f;
                var scalar = 0.0f;
                if (percentage < 0.5f)
                {
                    scalar = Utils.Maths.NormClamp(percentage, 0.0f, 0.25f);
                }
                else
                {
                    scalar = 1f - Utils.Maths.NormClamp(percentage, 0.75f, 1.0f);
                }
                return Utils.Maths.Ease(scalar);
            }
        }

        /// <summary>
        /// Moves the travel slider toward 1 in TravelTrack and toward 0 otherwise, and in
        /// TravelTrack keeps re-aiming at the target.
        /// </summary>
        private void UpdateTravelMode(float deltaTime)
        {
            var conformanceSpeed = 30 * deltaTime;
            var animatingToTravelMode = mode == Mode.TravelTrack;
            var goalTravelMode = animatingToTravelMode ? 1f : 0f;
            _travelModeSlider = Utils.Maths.MoveTowards(_travelModeSlider, goalTravelMode, conformanceSpeed);

            // Set the target based on how far along the player currently is on the journey.
            var componentScalar = globeCameraTravelTrackDistanceScalar;
            // Example: a progress scalar of 0.5 gives a height halfway between 0.04 and 0.30, i.e.
            // 0.17.
            var adjustedTravelModeHeight = Mathf.Lerp(kZoomedCameraHeight, kTravelModeHeight, componentScalar);
            if (mode == Mode.TravelTrack)
            {
                // TravelTrack needs a non-null targetObject, because its transform is read here
                // every frame.
                globeCamera.target = GlobeMaths.WorldToCoordinates(targetObject.transform.position);
                globeCamera.targetDistance = adjustedTravelModeHeight;
            }
            // A product of the two values, so it is 0 whenever the mode is not fully or partly
            // travel tracking or the progress scalar is 0.
            _travelZoomSlider = Utils.Maths.Ease(_travelModeSlider * componentScalar);
        }

        // ZoomModeSlider--------------
        private void UpdateZoomedMode(float deltaTime) {
            var conformanceSpeed = 30 * deltaTime;

            // Update zoomModeSlider
            var animatingToZoomMode = isZoomed;
            // While zoomed the slider only rises below distance 0.3 and otherwise holds its value;
            // the step is 30 × 0.03 × deltaTime = 0.9 × deltaTime.
            if (animatingToZoomMode)
            {
                if (globeCamera.distanceFromSurface < kZoomedModeTiltBeginDistance)
                {
                    _zoomModeSlider = Utils.Maths.MoveTowards(_zoomModeSlider, 1f, conformanceSpeed * kZoomedModeMoveToTiltSpeed);
                }
            }
            else
            {
                _zoomModeSlider = Utils.Maths.MoveTowards(_zoomModeSlider, 0f, conformanceSpeed * kZoomedModeMoveToTiltSpeed);
            }

            var isWithinThreshold = false;
            var kZoomToObjectThreshold = kFastRollHeadingAcceleration;
            var distanceFromSurfaceToZoomLevel = globeCamera.distanceFromSurface - kZoomedCameraHeight;
            // Example: the test passes below distance 0.04 + 0.02 = 0.06 above the surface, with
            // the slider past 0.5 and a remembered zoom object.
            if(_zoomModeSlider > 0.5 && distanceFromSurfaceToZoomLevel < kZoomToObjectThreshold && didZoomObject != null)
            {
                isWithinThreshold = true;
            }

            // Edge-triggered via _physicallyZoomed, so each event fires once per crossing rather
            // than every frame.
            if (isWithinThreshold && !_physicallyZoomed)
            {
                _physicallyZoomed = true;
                OnDidZoomObject(didZoomObject, true);
                DynamicEvent.Raise("CameraDidZoomInOnObject", new Dictionary<string, object>() {
                        {"object", didZoomObject},
                    });
            }
            else if (!isWithinThreshold && _physicallyZoomed)
            {
                _physicallyZoomed = false;
                if (didZoomObject != null)
                {
                    OnDidZoomObject(didZoomObject, false);
                    DynamicEvent.Raise("CameraDidZoomOutFromObject", new Dictionary<string, object>() {
                        {"object", didZoomObject},
                    });
                }
                // After zooming out the remembered object is dropped, so another physical zoom-in
                // needs SetTargetObject with Zoomed mode again.
                didZoomObject = null;
            }
        }

        /// <summary>
        /// Shows or hides the city image on the object; objects without IMutableCity are ignored.
        /// </summary>
        private void OnDidZoomObject(GameObject didZoomObject, bool didZoom)
        {
            if (didZoomObject != null)
            {
                var maybeCity = didZoomObject.GetComponentWhichImplements<IMutableCity>();
                if(maybeCity != null)
                {
                    maybeCity.showCityImage = didZoom;
                }
            }
        }
        
        // Elastic Tracking
        private void UpdateElasticTracking(float deltaTime) 
        {
            if (mode == Mode.ElasticTracking) {
                float time = 30 * deltaTime;
                Vector2 lookAtPoint = globeCamera.target;
                globeCamera.target = LerpCoordinatesOnGlobe(lookAtPoint, elasticTrackingPoint, time * elasticLerp);
                globeCamera.targetDistance = Mathf.Lerp(globeCamera.targetDistance, elasticTrackDistance, time * elasticLerp);
            }
        }

        /// <summary>
        /// Pan and zoom speeds scale with the current distance, so the same gesture moves less when
        /// close to the surface.
        /// </summary>
        private float panZoomSpeedMultiplier { get { return globeCamera.distanceFromSurface; } }

        // PrologueSpin ------------ 
        public void StartPrologueSpin() {
            mode = Mode.PrologueSpin;
            userInteractionEnabled = false;

            var lookAt = new Vector2(0.5f, kPrologueLookAtY);
            globeCamera.lookAtCoordinates = lookAt;
            globeCamera.distanceFromSurface = kPrologueStartDistance;

            _prologueDescentActive = false;
        }

        /// <summary>
        /// Only has an effect while mode is PrologueSpin; the descent starts from wherever the spin
        /// currently looks, and targetObject must be non-null.
        /// </summary>
        public void StartPrologueDescentWithDurationTargetObject(float duration, GameObject targetObject) {
            _prologueDescentActive = true;
            _prologueDuration = duration;
            _prologueTimeElapsed = 0;

            _prologueDescentStartLookAt = globeCamera.lookAtCoordinates;
            _prologueDescentTargetLookAt = GlobeMaths.WorldToCoordinates(targetObject.transform.position);
        }


        private void UpdatePrologueSpinWithTime(float t) {
            if (mode == Mode.PrologueSpin) {

                // Simple heading update.
                const float kFullRevolutionTime = 12;
                // One revolution per 12 seconds; at 60 fps that is 1/720 of a turn per frame.
                float panRevolutions = t / kFullRevolutionTime;

                if (_prologueDescentActive) {
                    _prologueTimeElapsed += t;
                    float normFinalPos = Utils.Maths.NormClamp(_prologueTimeElapsed, 0.0f, _prologueDuration);
                    float easedDescentProgress = Utils.Maths.EaseOut(normFinalPos);

                    float finalHeight = Mathf.Lerp(kPrologueStartDistance, kPrologueFinalDistance, easedDescentProgress);
                    globeCamera.distanceFromSurface = finalHeight;

                    // The x difference is wrapped between 1 and 2 (rather than the -0.5..0.5 used
                    // for latitude above), and the lerp then runs from the start x to start x plus
                    // that amount.
                    float xPosDiff = _prologueDescentTargetLookAt.x - _prologueDescentStartLookAt.x;
                    float xPosWrapUnit = 1f;
                    xPosDiff = Utils.Maths.Wrap(xPosDiff, xPosWrapUnit, 1f + xPosWrapUnit);
                    var destination = new Vector2(_prologueDescentStartLookAt.x + xPosDiff, _prologueDescentTargetLookAt.y);
                    var lookAt = Vector2.Lerp(_prologueDescentStartLookAt, destination, easedDescentProgress);
                    globeCamera.lookAtCoordinates = lookAt;

                    // Finishing returns to User mode through CancelAutomaticMovement and then
                    // gives control back to the user.
                    if (normFinalPos >= 1.0f)
                        {
                            // Final lookat is the final object position
                            // Done - return to usercontrol
                            CancelAutomaticMovement();
                            userInteractionEnabled = true;
                        }
                }
                else
                {
                    // Simple heading update
                    var lookAt = new Vector2(Utils.Maths.Wrap(globeCamera.lookAtCoordinates.x + panRevolutions, 0, 1), kPrologueLookAtY);
                    globeCamera.lookAtCoordinates = lookAt;
                }
            }
        }

        // AutoSpin --------
        private void UpdateAutoSpinWithTime(float t) {
            if(_autoSpinUserOverrideCountdown > 0)
            {
                _autoSpinUserOverrideCountdown -= t;
            }
            else if(autoSpin && mode == Mode.User)
            {
                float kXSpeed = 0.003f;
                float kClosestPlayerDistanceAmount = kMinimumVicinityNearnessThreshold;
                float kVerticalSpeedMultiplier = 0.05f;
                float kCloserUpDesiredDistance = 2.0f;
                float kTargetLatitude = kPrologueLookAtY;

                Vector2 driftSpeed = globeCamera.driftSpeed;

                // Drift horizontally at a constant speed, vertically towards the target latitude
                float verticalSpeed = kVerticalSpeedMultiplier * (kTargetLatitude - globeCamera.lookAtCoordinates.y);
                var desiredDriftSpeed = new Vector2(kXSpeed, verticalSpeed);

                // The blend factor is the frame time itself, so the drift changes gradually rather
                // than snapping to the desired speed.
                globeCamera.driftSpeed = Vector2.Lerp(driftSpeed, desiredDriftSpeed, t);
                    
                float playerDistanceDiff = kClosestPlayerDistanceAmount * (kCloserUpDesiredDistance - globeCamera.distanceFromSurface);
                globeCamera.distanceDriftSpeed = Mathf.Lerp(globeCamera.distanceDriftSpeed, playerDistanceDiff, t);
            }
        }

        #endregion


        // User Input Handling ---------------------

        #region User Input handling
        private void HandleMouseHeldBeginEvent(IDictionary<string, object> userData)
        {
            _prevHeldPosition = kInvalidHeldPosition;
            _prevHeldTime = kInvalidPrevHeldTime;
            var isUI = (bool)userData["isUI"]; 
            if (!isUI)
            {
                // Perform this only for non-UI elements
                var heldScreenPosition = (Vector2)userData["screenPos"];
                OnMouseHeldDown_Begin(heldScreenPosition);
                UpdatePrevHeldPosition(heldScreenPosition);
            }
        }

        /// <summary>
        /// Moves are processed only after a non-UI press has stored a valid previous position.
        /// </summary>
        private void HandleMouseHeldEvent(IDictionary<string, object> userData)
        {
                if (_prevHeldPosition != kInvalidHeldPosition)
            {
                    // Holding mouse
                    var heldScreenPosition = (Vector2)userData["screenPos"];
                    OnMouseHeldDown(heldScreenPosition);
                }
        }

        /// <summary>
        /// Unlike move events, release does not check the stored position; UI releases are ignored
        /// through the "isUI" flag.
        /// </summary>
        void HandleMouseHeldEndEvent(IDictionary<string, object> userData)
        {
            var isUI = (bool)userData["isUI"];
            if (!isUI)
            {
                // Releasing mouse, no pan speed
                var heldScreenPosition = (Vector2)userData["screenPos"];
                OnMouseHeldDown_End(heldScreenPosition);
                UpdatePrevHeldPosition(heldScreenPosition);
            }
        }

        /// <summary>
        /// Decides at the start of a scroll gesture whether it is blocked: over UI it is blocked by
        /// a StoryView, an enabled IgnoreGlobeZoomControls or a SettingsView in the parents; non-UI
        /// positions are never blocked here.
        /// </summary>
        private void HandleMouseZoomBeginEvent(IDictionary<string, object> userData)
        {
            _zoomStartedOverNoZoomElement = false;
            var isUI = (bool)userData["isUI"];
            if (isUI)
            {
                var mouseScreenPosition = (Vector2)userData["screenPos"];
                var targetObject = Utils.UI.GetTargetObjectForScreenPos(mouseScreenPosition);
                if (targetObject != null)
                {
                    var storyView = targetObject.GetComponentWhichImplementsRecursiveParents<StoryView>();
                    if(storyView != null)
                    {
                        _zoomStartedOverNoZoomElement = true;
                    }

                    var ignoreGlobeControls = targetObject.GetComponentWhichImplementsRecursiveParents<IgnoreGlobeZoomControls>();
                    if(ignoreGlobeControls != null && ignoreGlobeControls.ignoreGlobeZoomControls)
                    {
                        _zoomStartedOverNoZoomElement = true;
                    }

                    var settingsView = targetObject.GetComponentWhichImplementsRecursiveParents<SettingsView>();
                    if(settingsView != null)
                    {
                        _zoomStartedOverNoZoomElement = true;
                    }
                }
            }
            _previousZoomOffset = 0;
        }

        /// <summary>
        /// Filters each scroll step through the blocking check and forwards allowed steps to
        /// OnMouseScrollZoomed.
        /// </summary>
        private void HandleMouseZoomEvent(IDictionary<string, object> userData)
        {
            var zoomOffset = (float)userData["offset"];
            const float kOffsetReferenceOffset = 0.025f;

            // a clearly larger offset than before is treated as a new zoom request
            var newZoomOffsetIsGreater = Mathf.Abs(zoomOffset) > Mathf.Abs(_previousZoomOffset) + kOffsetReferenceOffset;
            if (newZoomOffsetIsGreater)
            {
                HandleMouseZoomBeginEvent(userData);
            } 

            // Even when the gesture was not blocked at its start, each step over UI is checked
            // again for a StoryView.
            var doZoom = !_zoomStartedOverNoZoomElement;
            if (doZoom)
            {
                var isUI = (bool)userData["isUI"];
                if (isUI)
                {
                    var targetObject = Utils.UI.GetTargetObjectForScreenPos((Vector2)userData["screenPos"]);
                    // GetTargetObjectForScreenPos may return null. In this branch a null result
                    // means no story view.
                    var storyView = targetObject != null ? targetObject.GetComponentWhichImplementsRecursiveParents<StoryView>() : null;
                    if (storyView != null)
                    {
                        doZoom = false;
                    }
                }
            }

            if (doZoom)
            {
                var screenPos = (Vector2)userData["screenPos"];
                OnMouseScrollZoomed(zoomOffset, screenPos);
            }
            // Stored after the begin check, which zeroes it, so the comparison always uses the
            // last forwarded offset.
            _previousZoomOffset = zoomOffset;

        }

        private void UpdatePrevHeldPosition(Vector2 heldScreenPosition)
        {
            _prevHeldPosition = heldScreenPosition;
            _prevHeldTime = Time.unscaledTime;
        }

        /// <summary>
        /// Notification that the mouse has been held down. This may well 
        /// imply dragging.
        /// </summary>
        /// <param name="heldScreenPosition">Held screen position.</param>
        private void OnMouseHeldDown_Begin(Vector2 heldScreenPosition)
        {
            if (userInteractionEnabled && windowFocused)
            {
                var pointerOnScreen = ScreenPositionOnScreen(heldScreenPosition);
                if (pointerOnScreen)
                {
                    var fullscreenMode = Screen.fullScreen;
                    // Example: on a 1920 × 1080 window the accepted rectangle spans x 4..1916 and
                    // y 4..1076; a windowed press outside it leaves clickStartedOnScreen false,
                    // which blocks the drag.
                    var safe = new Rect(4, 4, Screen.width - 8, Screen.height - 8); // GraphicsRaycaster uses this value to clamp the raycast positions when in fullscreen 
                    var insideBorders = safe.Contains(heldScreenPosition);
                    if (fullscreenMode || insideBorders)
                    {
                        clickStartedOnScreen = true;
                    }

                    CancelAutomaticMovementDueToUserInput();

                    _panHasBeenCancelled = false;
                    mouseUpPanSpeed = Vector2.zero;
                }
            }
        }

        /// <summary>
        /// Converts each drag sample into a pan speed and applies it, while keeping a smoothed copy
        /// for the release fling.
        /// </summary>
        private void OnMouseHeldDown(Vector2 heldScreenPosition)
        {
            if (userInteractionEnabled && windowFocused)
            {
                var pointerOnScreen = ScreenPositionOnScreen(heldScreenPosition);
                if (pointerOnScreen && clickStartedOnScreen)
                {
                    // Decays the fling speed on every event, so holding still before release
                    // weakens the fling.
                    mouseUpPanSpeed = Vector2.Lerp(mouseUpPanSpeed, Vector2.zero, Time.deltaTime * 12);
                    var timeSinceMouseHeld = Time.unscaledTime - _prevHeldTime;

                    // This is a drag operation
                    if (timeSinceMouseHeld > 0 && !_panHasBeenCancelled)
                    {
                        var mouseDelta = heldScreenPosition - _prevHeldPosition;
                        // Example: 96 px of movement on a 1920 px wide camera is 0.05 of the
                        // width; over 0.05 seconds that is a pan of 1.0 screen widths per second.
                        Vector2 mouseDeltaRatio = Vector2.Scale(mouseDelta, new Vector2(1f/Camera.main.pixelWidth, 1f/Camera.main.pixelHeight));
                        var panAmount = mouseDeltaRatio / timeSinceMouseHeld;

                        mouseUpPanSpeed = Vector2.Lerp(mouseUpPanSpeed, panAmount, Time.deltaTime * 12);

                        ApplyPanInDirection(panAmount);

                        UpdatePrevHeldPosition(heldScreenPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the case that the mouse has been up. This may well
        /// imply that dragging has stopped.
        /// </summary>
        /// <param name="heldScreenPosition">Held screen position.</param>
        private void OnMouseHeldDown_End(Vector2 heldScreenPosition)
        {
            if (userInteractionEnabled && windowFocused)
            {
                var pointerOnScreen = ScreenPositionOnScreen(heldScreenPosition);
                if (pointerOnScreen && clickStartedOnScreen)
                {
                    // releasing the mouse when held will cause the mouseUpPanSpeed to 
                    // have an effect
                    ApplyPanInDirection(mouseUpPanSpeed);
                }
            }
            clickStartedOnScreen = false;
        }

        private bool ScreenPositionOnScreen(Vector2 screenPosition)
        {
            return new Rect(0, 0, Screen.width, Screen.height).Contains(screenPosition);
        }

        /// <summary>
        /// Turns a screen-space pan into camera drift, written directly for x and accumulated for
        /// y.
        /// </summary>
        private void ApplyPanInDirection(Vector2 deltaPan)
        {
            // The 'real' y-axis on the screen is represented by the camera's forward vector at this point.
            // HOWEVER: we shouldn't let the user mess with the longitude much since they can get
            // themselves into a weird/cognitive dissonance situation when trying to pan around whilst spinning.
            //
            // Strategy - transform mousePan to reflect roll heading, then panning downwards can alter both.

            var rollRotation = Quaternion.AngleAxis(Mathf.Rad2Deg * -globeCamera.rollHeading, Vector3.forward);
            // Rotating by the negative roll heading keeps the pan aligned with the screen while
            // the globe is rolled.
            var newDriftSpeed = rollRotation * (Vector3)deltaPan;

            var coordConversionSpeed = kFastRollHeadingAcceleration;
            // Apply it to the drift speed.
            var driftSpeed = globeCamera.driftSpeed;
            // Example: a pan of (1, 0) at roll 0 and distance 0.5 sets driftSpeed.x to -0.02 × 1 ×
            // 0.5 = -0.01; horizontal drift is replaced, not added.
            driftSpeed.x = -coordConversionSpeed * newDriftSpeed.x * panZoomSpeedMultiplier;
            globeCamera.driftSpeed = driftSpeed;

            // The first pan of a frame starts the sum at 0; later pans in the same frame add to
            // it.
            if (_combinedPanZoomSpeedY == kDidNotPanOrZoom)
            {
                _combinedPanZoomSpeedY = 0; // Build up from 0
            }
            _combinedPanZoomSpeedY += coordConversionSpeed * newDriftSpeed.y * panZoomSpeedMultiplier;

            if(autoSpin)
            {
                _autoSpinUserOverrideCountdown = kAutoSpinUserOverrideCountdownLength;
            }
            UserInteractedWithGlobeCamera();
        }

        /// <summary>
        /// Blocks further drag samples until the next press and removes any pending fling.
        /// </summary>
        private void CancelMousePan()
        {
            _panHasBeenCancelled = true;
            mouseUpPanSpeed = Vector2.zero;
        }

        /// <summary>
        /// Created on first use; on later reads it copies changed speed or acceleration limits into
        /// the existing instance so its value is preserved.
        /// </summary>
        private Utils.Animation.SmoothFollowFloat uiZoomOffsetSmoother
        {
            get
            {
                if (_uiZoomOffsetSmoother == null)
                {
                    _uiZoomOffsetSmoother = new Utils.Animation.SmoothFollowFloat(0, maxUISmoothedZoomSpeed, maxUISmoothedZoomAcceleration, 0);
                } else if(_uiZoomOffsetSmoother.maxSpeed != maxUISmoothedZoomSpeed || _uiZoomOffsetSmoother.maxAcceleration != maxUISmoothedZoomAcceleration)
                {
                    _uiZoomOffsetSmoother.maxSpeed = maxUISmoothedZoomSpeed;
                    _uiZoomOffsetSmoother.maxAcceleration = maxUISmoothedZoomAcceleration;
                }
                return _uiZoomOffsetSmoother;
            }
        }

        /// <summary>
        /// Keyboard pan runs only when none of the listed views is shown, while keyboard zoom runs
        /// whenever interaction is enabled.
        /// </summary>
        private void UpdateKeyboardInput()
        {
            var gameViews = GameViews.Static.gameViews;
            if (userInteractionEnabled)
            {
                IGameInput gameInput = GameInput.instance;
                var noGlobeViewsShowing = !gameViews.settingsView.isShown &&
                                          !gameViews.converseView.isShown &&
                                          !gameViews.marketAndLuggageView.isShown &&
                                          !gameViews.cloudView.isShown &&
                                          !gameViews.storyView.isShown;

                if (noGlobeViewsShowing)
                {
                    var globeMove = gameInput.globeMove;

                    // A squared-magnitude dead zone of 0.01 discards stick or key input shorter
                    // than 0.1.
                    if (globeMove.sqrMagnitude < kMinJourneyLengthForCameraTargetting)
                    {
                        globeMove = Vector2.zero;
                    }

                    var dampedMoveSpeed = 3f;

                    // This is a big input pan.
                    var dampedFactor = dampedMoveSpeed * Time.unscaledDeltaTime;
                    _dampedGlobeMoveInput = Utils.Maths.MoveTowards(_dampedGlobeMoveInput, globeMove, dampedFactor);

                    // When input has just dropped to zero this still sends one zero pan, which
                    // clears the horizontal drift the keyboard set.
                    bool droppingMoveInput = _prevGlobeMoveInput != Vector2.zero;
                    _prevGlobeMoveInput = _dampedGlobeMoveInput;
                    if (_dampedGlobeMoveInput.magnitude > 0 || droppingMoveInput)
                    {
                        if (_dampedGlobeMoveInput.magnitude > 1f)
                        {
                            _dampedGlobeMoveInput = _dampedGlobeMoveInput.normalized;
                        }

                        // Example: a full-length input pans at 0.3 in the opposite direction, 0.6
                        // with Shift and 0.15 with Control.
                        var dampedSpeed = _dampedGlobeMoveInput * -keyboardMovementSpeed;

                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        {
                            dampedSpeed *= keyboardSpeedUpMultiplier;
                        }
                        else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                        {
                            dampedSpeed *= keyboardSlowdownMultiplier;
                        }

                        ApplyPanInDirection(dampedSpeed);
                    }

                    // A keyboard - currently returning to player
                    if (Input.GetKeyDown(KeyCode.Return) || 
                        Input.GetKeyDown(KeyCode.KeypadEnter))
                    {
                        // Return or keypad Enter hands off to FocusOnPlayer on the game's globe
                        // controls.
                        global::Game.Static.game.globeControls.FocusOnPlayer();
                    }
                }

                var globeZoom = gameInput.globeZoom;

                // This is a zoom in/out action
                if (Mathf.Abs(globeZoom) < kMinJourneyLengthForCameraTargetting)
                {
                    globeZoom = 0;
                }

                // For smooth transition, over 0.1 seconds, adjust the amount of the dempedGlobeZoomInput
                var dampedZoomSpeed = 10f;
                var dampedZoomFactor = dampedZoomSpeed * Time.unscaledDeltaTime;
                _dampedGlobeZoomInput = Utils.Maths.MoveTowards(_dampedGlobeZoomInput, globeZoom, dampedZoomFactor);

                if (_dampedGlobeZoomInput != 0)
                {
                    // Example: a damped input of 1 at a 0.016 s frame gives 1 × 3 × 0.016 = 0.048
                    // before ApplyDeltaZoom's multiplier; negative values zoom out, so a locked
                    // target only keeps those.
                    var finalZoom = _dampedGlobeZoomInput * keyboardZoomSpeed * Time.deltaTime;
                    if(targetObject != null)
                    {
                        // If the camera it already locked onto an object, only serve to zoom out
                        finalZoom = Mathf.Min(finalZoom, 0);
                    }
                    ApplyDeltaZoom(finalZoom);
                }
            }
        }

        /// <summary>
        /// The first sample of a gesture sets both reference and previous Y, so the gesture's first
        /// frame produces no zoom; the reference is only tested against its sentinel.
        /// </summary>
        private void OnRightMouseZoom(float zoomYPos)
        {
            var mousePosZoomNormed = zoomYPos / Camera.main.pixelHeight;
            if (_zoomYReference == kInvalidZoomYReference)
            {
                _zoomYReference = mousePosZoomNormed;
                _zoomYPrevPos = mousePosZoomNormed;
            }
            _zoomYCurrPos = mousePosZoomNormed;

            UserInteractedWithGlobeCamera();
        }

        /// <summary>
        /// Back to the sentinels, which make UpdateMouseZoom's drag-zoom difference zero.
        /// </summary>
        void OnRightMouseZoomEnded()
        {
            _zoomYReference = kInvalidZoomYReference;
            _zoomYPrevPos = kInvalidZoomYReference;
            _zoomYCurrPos = kInvalidZoomYReference;
        }

        /// <summary>
        /// Applies inversion, limits a locked target to zoom-out and accumulates the offset for the
        /// next UpdateMouseZoom, remembering where the cursor was.
        /// </summary>
        private void OnMouseScrollZoomed(float zoomOffset, Vector2 screenPos)
        {
            if (userInteractionEnabled && Utils.Input.IsScreenPosOnScreen(screenPos))
            {
                zoomOffset = invertCameraZoom ? -zoomOffset : zoomOffset;

                if(targetObject != null)
                {
                    // Only allow zooming out if the camera is locked onto an object
                    zoomOffset = Mathf.Max(zoomOffset, 0);
                }

                if (zoomOffset != 0)
                {
                    _scrollZoomOffset += zoomOffset;
                    _mouseScreenPos = screenPos;

                    UserInteractedWithGlobeCamera();
                }
            }
        }

        private void CancelMouseZoom()
        {
            _hasOngoingZoom = false;
        }

        /// <summary>
        /// Combines scroll, drag zoom and smoothed button zoom into one distance change, then
        /// steers the look-at toward the zoom anchor for scroll zooms.
        /// </summary>
        void UpdateMouseZoom()
        {
            // handling pinch and zoom differently
            float scrollOffset = -_scrollZoomOffset;
            _scrollZoomOffset = 0;

            // Example: moving the cursor up by 2% of the screen height in one frame gives 50 ×
            // 0.02 = 1.0, which after ×3 sensitivity and a gain of -0.05 at distance 0.5 lowers
            // the camera by 0.075.
            float pinchOffset = 50 * (_zoomYCurrPos - _zoomYPrevPos);
            _zoomYPrevPos = _zoomYCurrPos;

            float totalOffset = 0;
            float uiOffset = _uiZoomOffset;

            _uiZoomOffset = 0;
            // Button zoom is added to the smoother's target and only the smoothed value's change
            // this frame is used, spreading one press over several frames.
            var previousValue = uiZoomOffsetSmoother.value;
            uiZoomOffsetSmoother.target += uiOffset;
            uiZoomOffsetSmoother.Update(Time.deltaTime);
            var deltaX = uiZoomOffsetSmoother.value;

            uiOffset = deltaX - previousValue;

            totalOffset = uiOffset + scrollOffset + pinchOffset;
            var previouslyHadZoom = _hasOngoingZoom;
            _hasOngoingZoom = totalOffset != 0;

            // Only the first frame of a zoom cancels tracking, so a continuing zoom does not
            // repeatedly clear targets.
            if (!previouslyHadZoom && _hasOngoingZoom)
            {
                // Changing from no zoom to a zoom should cancel any existing pan/zoom actions
                CancelAutomaticMovementDueToUserInput();
            }

            const float kSensitivity = 3;
            // Zooming by the mouse
            var unhandledZoomAmount = totalOffset * kSensitivity;

            // Limits a single frame's zoom to ±4 before the distance scaling.
            unhandledZoomAmount = Mathf.Clamp(unhandledZoomAmount, -kMaxPinchToZoomSpeed, kMaxPinchToZoomSpeed);
            var verticalOffset = kTravelModeMaxTiltOffset * unhandledZoomAmount * panZoomSpeedMultiplier * _pinchEffectivenessScalar;
            globeCamera.distanceFromSurface += verticalOffset;
            // A raycast miss returns Vector3.zero and the anchor falls back to the current
            // look-at.
            var zoomWorldTarget = ScreenPosToWorld(_mouseScreenPos);

            Vector2 zoomCoords;
            if (zoomWorldTarget != Vector3.zero)
            {
                zoomCoords = GlobeMaths.WorldToCoordinates(zoomWorldTarget);
            }
            else
            {
                zoomCoords = globeCamera.lookAtCoordinates;
            }

            // Prevent locking onto the center of the earth.
            if (_currentZoomCoordinates != Vector2.zero)
            {
                // Frame-rate independent smoothing: at 60 fps 0.01^0.0167 ≈ 0.926 of the old
                // anchor is kept each frame, and after one second only 1% of the old value
                // remains.
                _currentZoomCoordinates = Vector2.Lerp(zoomCoords, _currentZoomCoordinates, Mathf.Pow(kMinJourneyLengthForCameraTargetting, Time.deltaTime));
            }
            else
            {
                _currentZoomCoordinates = zoomCoords;
            }

            // approximate what would have happened if we had lerped from the pan first then zoomed
            var didScroll = scrollOffset != 0;
            // Only scroll zoom moves the look-at, and only at or above GlobeCamera.floor; drag and
            // button zoom change distance alone.
            if (didScroll && globeCamera.distanceFromSurface >= GlobeCamera.floor)
            {
                Vector2 currentCoord = globeCamera.lookAtCoordinates;
                var closeZoomLevel = globeCamera.distanceFromSurface;
                var farZoomLevel = closeZoomLevel - verticalOffset;
                // The ratio is new distance over old: zooming in from 0.55 to 0.5 gives about
                // 0.909, zooming out from 0.5 to 0.55 gives 1.1; Mathf.Max only guards against
                // negative values.
                globeCamera.lookAtCoordinates = GlobeMaths.LerpCoordinates(_currentZoomCoordinates, currentCoord, Mathf.Max(0f, closeZoomLevel / farZoomLevel));
            }
        }

        /// <summary>
        /// Positive values zoom in and negative values zoom out, because UpdateMouseZoom applies a
        /// negative gain.
        /// </summary>
        private void ApplyDeltaZoom(float zoomY)
        {
            _uiZoomOffset += uiButtonZoomDistanceMultiplier * zoomY;
            UserInteractedWithGlobeCamera();
        }

        #endregion

        #region Helpers
        /// <summary>
        /// Returns the first collider hit under the screen point, or Vector3.zero when nothing is
        /// hit.
        /// </summary>
        private Vector3 ScreenPosToWorld(Vector2 screenPos)
        {
            Ray ray = Camera.main.ScreenPointToRay(screenPos);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                Vector3 ptHit = ray.origin + ray.direction * hit.distance;
                return ptHit;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Stops the zoom-in-progress flag and any drag or pending fling.
        /// </summary>
        void CancelUserControls()
        {
            CancelMouseZoom();
            CancelMousePan();
        }
        #endregion

        #region Camera controls

        public void FrameCoordinatesInArray(System.Collections.Generic.IList<Vector2> coordArray, bool animated = true)
        {
            var count = coordArray.Count;

            // The result's x and y pass as coordinates and z as the distance from the surface.
            Vector3 lookAtPoint = globeCamera.LookAtPointForCoords(coordArray.ToArray());
            SetLookAtCoordinates(lookAtPoint, lookAtPoint.z, animated);
        }

        /// <summary>
        /// Does nothing if the object is already the target, even when a different mode is
        /// requested; newTargetObj must be non-null because its position is read for the animation.
        /// </summary>
        public void SetTargetObject(GameObject newTargetObj, Mode mode)
        {
            if (targetObject != newTargetObj)
            {
                // Cancelling first raises the lost-tracking or zoom-out event for the old target
                // before the new one is stored.
                CancelAutomaticMovement();

                targetObject = newTargetObj;
                this.mode = mode;

                // Hides the city image of an earlier zoom object that differs from the new target.
                if(didZoomObject != null && didZoomObject != targetObject)
                {
                    OnDidZoomObject(didZoomObject, false);
                }

                bool goingToZoomed = mode == Mode.Zoomed;
                bool goingToTravelTrack = mode == Mode.TravelTrack;
                if(targetObject != null)
                {
                    if (goingToZoomed)
                    {
                        DynamicEvent.Raise("CameraWillZoomInOnObject", new Dictionary<string, object>() {
                            {"object", targetObject},
                        });

                        didZoomObject = targetObject;
                        // If the camera is already physically zoomed the image is shown at once,
                        // since UpdateZoomedMode only reacts to threshold crossings.
                        if (_physicallyZoomed)
                        {
                            OnDidZoomObject(didZoomObject, true);
                        }

                        globeCamera.targetDistance = kZoomedCameraHeight;
                    }
                    else if (goingToTravelTrack)
                    {
                        DynamicEvent.Raise("CameraWillTravelTrackObject", new Dictionary<string, object>() {
                            {"object", targetObject},
                        });
                    }
                }

                // Any mode other than Zoomed, including ElasticTracking or SelectJourney, animates
                // to the travel height of 0.30.
                float targetPropHeight = goingToZoomed ? kZoomedCameraHeight : kTravelModeHeight;

                SetUpAnimationTo(GlobeMaths.WorldToCoordinates(newTargetObj.transform.position), targetPropHeight);
            }
        }

        /// <summary>
        /// Always ends automatic modes first, so a caller wanting another mode must set it
        /// afterwards, as SetTargetJourney does.
        /// </summary>
        public void SetLookAtCoordinates(Vector2 lookAtCoordinates, float distFromSurface, bool animated)
        {
            CancelAutomaticMovement();
            if (animated)
            {
                SetUpAnimationTo(lookAtCoordinates, distFromSurface);
            }
            else
            {
                this.globeCamera.lookAtCoordinates = lookAtCoordinates;
                this.globeCamera.distanceFromSurface = distFromSurface;
            }
        }

        #endregion // Camera controls

        #region Journey Support
        /// <summary>
        ///  Focus on target journey
        /// </summary>
        public void SetTargetJourney(IJourneyInfo journey) {
            var journeyStart = journey.startCity.location;
            var journeyEnd = journey.destinationCity.location;

            _targetJourneyHeading = AngleFromHorizontalOnGlobe(journeyStart, journeyEnd);
            var coordinateDistance = GlobeMaths.SurfaceDistanceBetweenCoordinates(journeyStart, journeyEnd);
            var distance = coordinateDistance - kMinJourneyLengthForCameraTargetting; // subtract min length

            // Scale the journey length by 90% to get a camera height
            float cameraHeightRatio = distance * kJourneyLengthToCameraDistanceRatio;
            float cameraHeight = cameraHeightRatio + kMinCameraDistanceToTargetJourney;

            // Get the middle coordinate and apply the desired distance.
            var midPoint = LerpCoordinatesOnGlobe(journeyStart, journeyEnd, 0.5f);
            SetLookAtCoordinates(midPoint, cameraHeight, true);

            // The mode and journey are set after SetLookAtCoordinates, because that call cancels
            // back to User mode and clears the journey.
            mode = Mode.SelectJourney;
            targetJourney = journey;
        }
        #endregion

        public bool isElasticTracking { get { return mode == Mode.ElasticTracking; } }

        /// <summary>
        /// Seeding the tracking point with the current view avoids a jump when elastic tracking
        /// starts.
        /// </summary>
        public void StartElasticTracking()
        {
            CancelAutomaticMovement();
            mode = Mode.ElasticTracking;
            globeCamera.StartTargettingWithAnimationDuration(0.1f); // snap into the right area
            elasticTrackingPoint = globeCamera.lookAtCoordinates;
            elasticTrackDistance = globeCamera.distanceFromSurface;
        }

        /// <summary>
        /// Has no effect in any other mode, so it cannot cancel an unrelated animation.
        /// </summary>
        public void StopElasticTracking()
        {
            if(mode == Mode.ElasticTracking)
            {
                CancelAutomaticMovement();
            }
        }

        /// <summary>
        /// Only updates the targets; the private per-frame UpdateElasticTracking applies them while
        /// the mode is ElasticTracking.
        /// </summary>
        public void UpdateElasticTracking(Vector2 targetCoordinates, float distanceFromSurface)
        {
            this.elasticTrackingPoint = targetCoordinates;
            this.elasticTrackDistance = distanceFromSurface;
        }

        /// <summary>
        /// Last scroll offset forwarded in the current gesture, and whether that gesture started
        /// over a blocking element.
        /// </summary>
        private float _previousZoomOffset;
        private bool _zoomStartedOverNoZoomElement;

        #region Private helpers        
        /// <summary>
        /// Picks an animation length from the straight-line difference of (longitude, latitude,
        /// distance); longitude is not wrapped, so 0.95 to 0.05 counts as 0.9 apart.
        /// </summary>
        void SetUpAnimationTo(Vector2 coordinates, float distFromSurface)
        {
            var targetDistFromSurface = distFromSurface;

            // Get the coord difference, and WorldTO world coords.
            var xy = new Vector3(globeCamera.lookAtCoordinates.x, globeCamera.lookAtCoordinates.y, globeCamera.distanceFromSurface);
            var xyz = new Vector3(coordinates.x, coordinates.y, targetDistFromSurface);
            var distanceDiff = (xy - xyz).magnitude;

            var diffScalarNorm = Mathf.Clamp01(Utils.Maths.Norm(distanceDiff, 0, kAnimMaxTravelDistanceForDuration));
            var duration = Mathf.Lerp(kAnimMinDuration, kAnimMaxDuration, diffScalarNorm);

            globeCamera.StartTargettingWithAnimationDuration(duration);
            globeCamera.target = coordinates;
            globeCamera.targetDistance = distFromSurface;
            // In-progress drag and zoom are cancelled so they do not fight the new animation.
            CancelUserControls();
        }

        /// <summary>
        /// Also clears the journey; CancelAutomaticMovement clears it too.
        /// </summary>
        void CancelAutomaticMovementDueToUserInput()
        {
            targetJourney = null;
            CancelAutomaticMovement();
        }

        /// <summary>
        /// Leaving TravelTrack raises CameraLostTravelTracking, and leaving any other mode with a
        /// target raises CameraWillZoomOutFromObject; with no target no event is raised.
        /// </summary>
        public void CancelAutomaticMovement()
        {
            // This action will always mean that we are back to user mode.
            var oldTargetObject = targetObject;
            var hadMode = mode == Mode.TravelTrack;
            targetObject = null;
            mode = Mode.User;
            targetJourney = null;

            globeCamera.StopTargetting();

            if(oldTargetObject != null)
            {
                if (hadMode)
                {
                    DynamicEvent.Raise("CameraLostTravelTracking", new Dictionary<string, object>() {
                            {"object", oldTargetObject},
                        });
                }
                else
                {
                    DynamicEvent.Raise("CameraWillZoomOutFromObject", new Dictionary<string, object>() {
                            {"object", oldTargetObject},
                        });
                }
            }
        }

        /// <summary>
        /// Atan2 takes the x difference first, so the angle is measured from +y toward +x. Example:
        /// from (0.9, 0.2) to (0.1, 0.2) the first branch gives Atan2(0.2, 0) = π/2.
        /// </summary>
        float AngleFromHorizontalOnGlobe (Vector2 start, Vector2 end) {
            // Longitude wraps in 0..1. When the start is more than half a turn east of the end,
            // the end is shifted by +1, so the heading follows the shorter way across the seam.
            // In the reverse case (end.x - start.x > 0.5) the end is shifted by -1.
            if (start.x - end.x > 0.5f)
            {
                return Mathf.Atan2(1 + end.x - start.x, end.y - start.y);
            }
            else if (end.x - start.x > 0.5f)
            {
                return Mathf.Atan2(end.x - start.x - 1, end.y - start.y);
            }
            else
            {
                return Mathf.Atan2(end.x - start.x, end.y - start.y);
            }
        }

        /// <summary>
        /// Example: from x 0.9 to x 0.1 at 0.5 the gap exceeds 0.5, so it lerps 0.9 toward 1.1,
        /// giving 1.0, which Mod 1 turns into 0; Mathf.Lerp clamps lerpValue to 0..1.
        /// </summary>
        Vector2 LerpCoordinatesOnGlobe(Vector2 point1, Vector2 point2, float lerpValue) {
            float lerpedXCoord;

            if (Mathf.Abs(point1.x - point2.x) > 0.5f) {
                if (point1.x > point2.x) {
                    lerpedXCoord = Utils.Maths.Mod(Mathf.Lerp(point1.x, point2.x + 1, lerpValue), 1);
                } else {
                    lerpedXCoord = Utils.Maths.Mod(Mathf.Lerp(point1.x + 1, point2.x, lerpValue), 1);
                }
            } else {
                lerpedXCoord = Mathf.Lerp(point1.x, point2.x, lerpValue);
            }

            var lerpedYCoord = Mathf.Lerp(point1.y, point2.y, lerpValue);

            return new Vector2(lerpedXCoord, lerpedYCoord);
        }

        /// <summary>
        /// Raised on every pan and zoom contribution, so listeners may receive it several times per
        /// frame.
        /// </summary>
        void UserInteractedWithGlobeCamera()
        {
            DynamicEvent.Raise("UserInteractedWithGlobeCamera");
        }
        #endregion

        //Static Shortcuts
        private static IPlayer player
        {
            // Can be null; the travel-distance scalar reads it with the null-conditional operator.
            get
            {
                return Static.player;
            }
        }

        private GlobeCamera globeCamera { get { return _globeCamera; } }
        /// <summary>
        /// True only between the zoom-in and zoom-out threshold crossings handled in
        /// UpdateZoomedMode.
        /// </summary>
        public bool physicallyZoomed
        {
            get { return _physicallyZoomed; }
        }
        GameObject didZoomObject
        {
            get { return _didZoomObject.Target; }
            set { _didZoomObject.Target = value; }
        }
}
}
