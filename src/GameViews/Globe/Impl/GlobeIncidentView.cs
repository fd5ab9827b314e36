/*
 * Shows one multiplayer incident as a UI marker pinned to a point on the rotating globe. The
 * spawner must set incident and earthTransform before Start runs. Start caches the child UI parts
 * and converts the incident's coordinates to a position local to the earth. It also finds any city
 * at that spot and fills in the day text, incident text and transport icon. Each frame Update
 * moves the marker to its screen position and fades its canvas group toward 0 or 1 until the
 * animator reports every layer done. After that, isFinished stays true so the owner can destroy
 * the view.
 */
using GameData.Multiplayer;
using GameResources;
using UnityEngine;
using UnityEngine.UI;
using Maths = Utils.Maths;
using Vector3 = UnityEngine.Vector3;

namespace GameViews.Globe.Impl
{
    public class GlobeIncidentView : MonoBehaviour
    {
        /// <summary>
        /// Set by the spawner before Start runs; Start reads its coordinates, transport type, day
        /// and text from it.
        /// </summary>
        public IIncident incident;
        /// <summary>
        /// Transform of the earth model. The incident location is stored in its local space and
        /// transformed again every frame, so the marker follows the globe as it turns.
        /// </summary>
        public Transform earthTransform;

        /// <summary>
        /// The city found at the incident's coordinates in Start, or null. While that city is
        /// selected or hovered, the marker fades out.
        /// </summary>
        public ICity city
        {
            get { return _city; }
        }

        /// <summary>
        /// Once true it never goes back to false, and the trigger destroys views that report it.
        /// </summary>
        public bool isFinished
        {
            get { return _isFinished; }
        }

        #region Unity life cycle

        private void Start()
        {
            _transportImage = gameObject.FindChildWithName("TransportImage").GetComponent<Image>();
            _dayText = gameObject.FindChildWithName("DayText").GetComponent<Text>();
            _incidentText = gameObject.FindChildWithName("IncidentText").GetComponent<Text>();
            _animator = gameObject.GetComponent<Animator>();
            _canvasGroup = gameObject.GetComponent<CanvasGroup>();

            // The location is kept in earth-local space. The first placement passes false, so
            // alpha snaps to its target instead of fading from whatever value the canvas group
            // started with.
            var coordinates = incident.coordinates;
            _incidentLocation = GlobeMaths.CoordinatesToWorld(coordinates);
            UpdateIncidentScreenPosAndVisibility(false);
            _city = globeView.cityManager.FindCityAtLocation(coordinates);

            if (incident.transportType != null)
            {
                _transportImage.sprite = assetData.IconForTransport(incident.transportType);
            }

            _dayText.text = "DAY " + incident.dayAdjustedForDateLine;
            _incidentText.text = incident.text;

            // An incident with no icon, no transport type or empty text counts as finished at
            // once, so Update never moves or fades it and the owner can remove it.
            _isFinished = _transportImage.sprite == null || incident.transportType == null || string.IsNullOrEmpty(_incidentText.text);
        }

        private void Update()
        {
            // Latched: once the animator has finished on all layers, the view stays finished even
            // if another animation starts later.
            _isFinished = _isFinished || _animator.AreAllAnimationsFinishedOnAllLayers();

            if (!_isFinished)
            {
                UpdateIncidentScreenPosAndVisibility();
            }
        }

        #endregion

        #region Event handlers

        void UpdateIncidentScreenPosAndVisibility(bool blendAlpha = true)
        {
            var surfaceLocation = earthTransform.TransformPoint(_incidentLocation);
            gameObject.transform.position = globeView.WorldPositionToUIPosition(surfaceLocation);

            if (blendAlpha)
            {
                // Alpha moves at most kFadeSpeed per second. At 4 per second a full fade from 0 to
                // 1 takes a quarter of a second, about 0.067 per frame at 60 fps.
                _canvasGroup.alpha = Maths.MoveTowards(_canvasGroup.alpha, desiredAlpha, kFadeSpeed * UnityEngine.Time.deltaTime);
            }
            else
            {
                _canvasGroup.alpha = desiredAlpha;
            }
        }

        #endregion

        /// <summary>
        /// Always 1 or 0. It is 1 only when all of these hold: the multiplayer layer is on, and the
        /// globe view accepts the point's surface normal. The camera's squared distance from the
        /// earth's centre must lie strictly between 1.21 and 2500. The point must be in front of
        /// the camera, and its city must be neither selected nor hovered.
        /// </summary>
        private float desiredAlpha
        {
            get
            {
                var surfaceLocation = earthTransform.TransformPoint(_incidentLocation);
                var camera = Camera.main;
                Transform tCamera = camera.transform;
                var cPos = tCamera.position;
                var cForward = tCamera.forward;
                var eLocation = earthTransform.position;
                var surfaceLocationNormal = (surfaceLocation - eLocation).normalized;
                var cameraDistSq = (cPos - eLocation).sqrMagnitude;
                bool onCorrectSideOfEarth = globeView.ShouldShowOverlayWithEarthNormal(surfaceLocationNormal);
                bool cameraFarEnough = cameraDistSq > kMinCameraDistForAmbientIncidentsSq;
                bool cameraClose = cameraDistSq < kMaxCameraDistForAmbientIncidentsSq;
                // A positive dot product with the camera's forward vector means the point is in
                // front of the camera, not behind it.
                bool visibleFromCamera = Vector3.Dot(surfaceLocation - cPos, cForward) > 0f;
                bool isCityVisible = _city != null && (city.isSelected || city.isHovered);
                return globeView.showMultiplayerLayer && onCorrectSideOfEarth && cameraFarEnough && cameraClose && visibleFromCamera && !isCityVisible
                    ? 1f
                    : 0f;
            }
        }

        private static IAssetData assetData
        {
            get { return GameResources.Static.assetData; }
        }

        private static IGlobeView globeView
        {
            get { return Static.globeView; }
        }

        // Fields
        private bool _isFinished = false;

        private Image _transportImage;
        private Text _dayText;
        private Text _incidentText;
        private Animator _animator;
        private CanvasGroup _canvasGroup;
        private Vector3 _incidentLocation;
        private ICity _city;
        private const float kFadeSpeed = 4f;

        /// <summary>
        /// Stored squared so they compare directly with sqrMagnitude without taking a square root.
        /// </summary>
        private static readonly float kMinCameraDistForAmbientIncidentsSq = Maths.Square(1.1f);
        private static readonly float kMaxCameraDistForAmbientIncidentsSq = Maths.Square(50f);
    }
}
