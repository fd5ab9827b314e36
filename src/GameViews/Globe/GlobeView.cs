/*
 * Owns the globe's scene pieces and converts between globe, world and UI coordinates. Awake looks
 * up named children under a "3D" child and a "UICanvas" child. It caches the city, journey and
 * multiplayer managers, the player dot, the canvas and its animator, and the Earth's gradient map
 * and sphere collider. Later members read these caches, so they cannot be used before Awake runs.
 * Position helpers go from world to viewport to a point on the canvas plane. The visibility tests
 * compare a surface normal's angle to the camera against the horizon angle.
 */
namespace GameViews.Globe
{
	using UnityEngine;
	using global::GameViews.Globe.Impl;

	public class GlobeView : MonoBehaviour, IGlobeView
	{
		#region Private variables
		private GameObject _threeDChild;
		private PlayerDot _player;
		private Canvas _uiCanvas;
		private Animator _uiCanvasAnimator;
		private IGradientMap _gradientMap;
		private SphereCollider _earthSphere;
		
		private bool _showMultiplayerLayer = true;
		private bool _showMultiplayerGhosts = true;
		#endregion Private variables
		
		#region Public properties
		/// <summary>
		/// Callers using IGlobeView get the "3D" child's transform, not this object's, so the
		/// globe-space math below is relative to that child.
		/// </summary>
		Transform IGlobeView.transform {
			get {
				return _threeDChild.transform;
			}
		}
		
		public ICityManager cityManager { get; private set; }
		public IJourneyManager journeyManager { get; private set; }
		public IMultiplayerManager multiplayerManager { get; private set; }
		public IGradientMap gradientMap {
			get {
				return _gradientMap;
			}
		}
		public PlayerDot player {
			get {
				return _player;
			}
		}
		public SphereCollider earthSphere {
			get {
				return _earthSphere;
			}
		}
		
		/// <summary>
		/// Backed by the UI canvas animator's "Show" bool rather than a field; the setter writes
		/// only when the value changes.
		/// </summary>
		public bool show2DLayer {
			get {
				return _uiCanvasAnimator.GetBool(kAnimatorShowParamHash);
			}
			set {
				if (value != show2DLayer) {
					_uiCanvasAnimator.SetBool(kAnimatorShowParamHash, value);
				}
			}
		}
			
		public bool showMultiplayerLayer {
			get {
				return _showMultiplayerLayer;
			}
			set {
				if (value != showMultiplayerLayer) {
					_showMultiplayerLayer = value;
				}
			}
		}
		
		public bool showMultiplayerGhosts {
			get {
				return _showMultiplayerGhosts;
			}
			set {
				if (value != showMultiplayerGhosts) {
					_showMultiplayerGhosts = value;
				}
			}
		}
		
		/// <summary>
		/// Forwards to the multiplayer manager, so it is usable only after Awake has found that
		/// manager.
		/// </summary>
		public bool showLocalPlayerIncidentBreadcrumbTrail {
			get {
				return multiplayerManager.showLocalPlayerIncidentBreadcrumbTrail;
			}
			set {
				multiplayerManager.showLocalPlayerIncidentBreadcrumbTrail = value;
			}
		}
		#endregion Public properties
		
		#region Public methods
		/// <summary>
		/// Normalizing first puts the point on the unit sphere in the 3D child's local space before
		/// converting to world space, so the input length is ignored; a zero vector normalizes to
		/// zero and gives the child's origin.
		/// </summary>
		public Vector3 GlobeNormalToWorldPosition(Vector3 globePosition)
		{
			return ((IGlobeView)this).transform.TransformPoint(globePosition.normalized);
		}
		
		public Vector3 WorldPositionToGlobeNormal(Vector3 worldPosition)
		{
			return ((IGlobeView)this).transform.InverseTransformPoint(worldPosition).normalized;
		}
		
		public Vector3 WorldPositionToUIPosition(Vector3 worldPosition)
		{
			var viewportPosition = Camera.main.WorldToViewportPoint(worldPosition);
			return ViewportPositionToUIPosition(viewportPosition);
		}
		
		public Vector3 ScreenPositionToUIPosition(Vector3 screenPosition)
		{
			Camera playerCamera = this.uiCanvas.worldCamera != null ? this.uiCanvas.worldCamera : Camera.main;
			Vector3 viewportPosition = playerCamera.ScreenToViewportPoint(screenPosition);
			return ViewportPositionToUIPosition(viewportPosition);
		}
		
		/// <summary>
		/// ViewportToWorldPoint treats z as distance in front of the camera, and the result is then
		/// pushed a further planeDistance along the camera's forward. Example: (0.5, 0.5, 0) gives
		/// the camera position, which moves to the centre of the canvas plane. The canvas camera is
		/// preferred, with Camera.main as the fallback.
		/// </summary>
		public Vector3 ViewportPositionToUIPosition(Vector3 viewportPosition)
		{
			Camera playerCamera = this.uiCanvas.worldCamera != null ? this.uiCanvas.worldCamera : Camera.main;
			Vector3 uiPosition = playerCamera.ViewportToWorldPoint(viewportPosition);
			uiPosition += playerCamera.transform.forward * this.uiCanvas.planeDistance;
			return uiPosition;
		}
		#endregion Public methods
		
		public Canvas uiCanvas {
			get {
				return _uiCanvas;
			}
		}
		
		#region View logic
		private void Awake()
		{
			_threeDChild = this.gameObject.FindChildWithName("3D");

			var citiesGameObj = _threeDChild.FindChildWithName("Cities");
			this.cityManager = citiesGameObj.GetComponentWhichImplements<ICityManager>();

			var journeysGameObj = _threeDChild.FindChildWithName("Journeys");
			this.journeyManager = journeysGameObj.GetComponentWhichImplements<IJourneyManager>();

			var multiplayerGameObj = _threeDChild.FindChildWithName("Multiplayer");
			this.multiplayerManager = multiplayerGameObj.GetComponentWhichImplements<IMultiplayerManager>();

			var playerGameObj = _threeDChild.FindChildWithName("Player");
			_player = playerGameObj.GetComponent<PlayerDot>();

			GameObject uiCanvasGameObj = this.gameObject.FindChildWithName("UICanvas");
			_uiCanvas = uiCanvasGameObj.GetComponent<Canvas>();
			_uiCanvasAnimator = uiCanvasGameObj.GetComponent<Animator>();
			
			_gradientMap =_threeDChild.FindChildWithName("Earth").GetComponentWhichImplements<IGradientMap>();

			_earthSphere = _threeDChild.FindChildWithName("Earth").GetComponent<SphereCollider>();
		}
		
		/// <summary>
		/// Angle in radians at the Earth's centre between the camera direction and the tangent
		/// point, acos(radius / distance). Example: radius 1 with the camera 2 away gives
		/// acos(0.5), about 1.047 (60 degrees). Only the x lossy scale is used, so the Earth is
		/// treated as uniformly scaled. With the camera inside the sphere the ratio exceeds 1 and
		/// Acos returns NaN.
		/// </summary>
		private float horizonAngle {
			get {
				Vector3 cameraPos = Camera.main.transform.position;
				
				Vector3 earthPos = _threeDChild.transform.position;

				float radius = earthSphere.radius * earthSphere.transform.lossyScale.x;
				float distToEarth = (cameraPos - earthPos).magnitude;
				
				float angle = Mathf.Acos(radius / distToEarth);
				return angle;
			}
		}
		
		private Vector3 earthToCameraDir {
			get {
				Vector3 cameraPos = Camera.main.transform.position;
				Vector3 earthPos = _threeDChild.transform.position;
				
				Vector3 dirFromEarthToCamera = (cameraPos - earthPos);
				return dirFromEarthToCamera.normalized;
			}
		}
		
		private float CalcEarthCameraAngleForNormal(Vector3 testNormal)
		{
			// Vector3.Angle returns degrees, so the value is converted here to compare with the
			// radian horizon angle.
			float degrees = Vector3.Angle(testNormal, earthToCameraDir);
			float radians = degrees * Mathf.Deg2Rad;
			return radians;
		}
		
		public bool ShouldShowOverlayWithEarthNormal(Vector3 testNormal)
		{
			float angle = CalcEarthCameraAngleForNormal(testNormal);
			// Overlays need the normal well inside the visible cap: with a 60 degree horizon the
			// cut-off is 39 degrees. A NaN horizon makes both this test and
			// IsNormalOnThisSideOfWorld return false.
			float theta = 0.65f * horizonAngle;
			return angle < theta;
		}

		public bool IsNormalOnThisSideOfWorld(Vector3 testNormal)
		{
			float angle = CalcEarthCameraAngleForNormal(testNormal);
			return angle < horizonAngle;
		}
		
		static int kAnimatorShowParamHash = Animator.StringToHash("Show");
		#endregion View logic
	}
}
