/*
 * Shows a landmark sprite for one city, placed and scaled from per-city placement data. Start
 * fetches that data by cityName, so the name must be set before Start runs. Setting the name or
 * the data marks the landmark dirty, and Update rebuilds it only while internalDrawLandmark is on
 * or tests are running. The child hierarchy is found lazily by name and cached, and its active
 * state follows internalDrawLandmark.
 */
namespace GameViews.Globe.Impl
{
	using UnityEngine;
	using GameResources;
	using GameResources.MapData;
	
	public class CityLandmarkImage : MonoBehaviour
	{
		#region Unity Fields
		public Vector3 cityNormal = Vector3.up;
		public bool internalDrawLandmark = false;
		#endregion Unity Fields

		private GameObject _cityImageHierarchyRoot;
		private GameObject _cityImageWithOffsetObj;
		private SpriteRenderer _spriteRenderer;
		private bool _landmarkIsDirty;
		private string _cityName;
		private LandmarkImageData _imagePlacementInfo;
		private Animator _animator;
		
		#region Public variables
		public bool showImage {
			get {
				bool boolVal = _animator.GetBool(showBoolAnimatorId);
				return boolVal;
			}
			set {
				_animator.SetBool(showBoolAnimatorId, value);
			}
		}
		
		public string cityName {
			get {
				return _cityName;
			}
			set {
				if (_cityName != value) {
					_cityName = value;
					_landmarkIsDirty = true;
				}
			}
		}
		
		public LandmarkImageData imagePlacementInfo {
			get {
				return _imagePlacementInfo;
			}
			set {
				// Unlike cityName, this marks the landmark dirty even when the same value is
				// assigned.
				_imagePlacementInfo = value;
				_landmarkIsDirty = true;
			}
		}
		#endregion Public variables
		
		private void UpdateLandmarkSprite()
		{
			// Cleared before rebuilding, so one change causes one rebuild.
			if (_landmarkIsDirty) {
				_landmarkIsDirty = false;
				UpdateLandmarkFromInfo(imagePlacementInfo);
				
				if (Application.isPlaying)
				{
					// Passes the object's world-space up direction to the material; this is done
					// only while playing.
					spriteRenderer.material.SetVector("_CityNormal", transform.TransformDirection(Vector3.up));
				}
			}
		}
		
		public void UpdateLandmarkFromInfo(LandmarkImageData imagePlacementInfo)
		{
			if (imagePlacementInfo != null) {
				// Fake cities don't have landmarks
				var city = mapData.cities[cityName];
				// Fake cities keep their current sprite but still receive the offset and scale
				// below.
				if (!city.isFakeCity) {
					spriteRenderer.sprite = imagePlacementInfo.sprite;
				}
			
				// The offset is specified in pixels. We adjust the offset values to be in units of our aspect ratio.
				var localOffset = (Vector3)imagePlacementInfo.offset;
				// Example: a pixel offset x of 100 becomes about 6.14 units.
				localOffset.x *= 0.061363637f;
				localOffset.y *= 0.064435646f;
				
				cityImageWithOffsetObj.transform.localPosition = localOffset;
				cityImageWithOffsetObj.transform.localScale = new Vector3(imagePlacementInfo.scale, imagePlacementInfo.scale, imagePlacementInfo.scale);
			} else {
				// Without placement data the sprite is cleared and the object scaled to zero, so
				// nothing draws.
				spriteRenderer.sprite = null;
				cityImageWithOffsetObj.transform.localPosition = Vector3.zero;
				cityImageWithOffsetObj.transform.localScale = Vector3.zero;
			}
		}
		
		private static global::GameResources.IAssetData assetData {
			get {
				return global::GameResources.Static.assetData;
			}
		}
		
		private void Awake()
		{
			_animator = GetComponent<Animator>();
		}

		// Start is called just before any of the Update methods is called the first time.
		void Start ()
		{
			imagePlacementInfo = assetData.ImagePlacementForCity(cityName);
		}
		
		// Update is called once per frame
		void Update ()
		{
			if (internalDrawLandmark || Utils.Test.isRunningTests) {
				UpdateLandmarkSprite();
			}

			// SetActive is called only when the state differs, not on every frame.
			if(internalDrawLandmark != cityImageHierarchyRoot.activeSelf)
			{
				cityImageHierarchyRoot.SetActive(internalDrawLandmark);
			}
		}
		
		private GameObject cityImageHierarchyRoot {
			get {
				// Unity's null check also catches a destroyed object, which triggers a fresh
				// lookup.
				if (_cityImageHierarchyRoot == null) {
					_cityImageHierarchyRoot = this.gameObject.FindChildWithName("WithAspectOffset");
				}
				return _cityImageHierarchyRoot;
			}
		}
		
		private GameObject cityImageWithOffsetObj {
			get {
				if (_cityImageWithOffsetObj == null) {
					_cityImageWithOffsetObj = cityImageHierarchyRoot.FindChildWithName("WithPivotOffset").FindChildWithName("WithCustomOffset");
				}
				return _cityImageWithOffsetObj;
			}
		}
		
		private SpriteRenderer spriteRenderer {
			get {
				if (_spriteRenderer == null) {
					_spriteRenderer = cityImageWithOffsetObj.GetComponent<SpriteRenderer>();
				}
				return _spriteRenderer;
			}
		}
		
		private static IMapData mapData {
			get {
				return global::GameResources.Static.mapData;
			}
		}
		
		private static readonly int showBoolAnimatorId = Animator.StringToHash("Show");
	}
}
