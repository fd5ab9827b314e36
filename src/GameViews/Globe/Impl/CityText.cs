/*
 * Sizes and places a city's name and info labels by camera distance. Each frame, while the text
 * canvas is active, the clamped camera distance is mapped to a uniform scale and to a vertical
 * offset. The info label sits below by a fraction of the name's offset. Font sizes are reset in
 * Awake and switched by the two toggle properties.
 */
namespace GameViews.Globe.Impl
{
	using UnityEngine;
	using UnityEngine.UI;
	using Maths = Utils.Maths;

	public class CityText : MonoBehaviour
	{
		#region Unity fields
		public City city;
		public float minTextScaleDist;
		#endregion Unity fields

		#region Private fields
		private bool _useLargeNameText = false;
		private bool _useSmallInfoText = false;
		
		// We could auto-assign these in the editor (in Inspector) with SerializeField
		[SerializeField]
		private Text _nameText;
		[SerializeField]
		private Text _infoText;
		[SerializeField]
		private Canvas _textCanvas;
		#endregion Private fields
		
		#region Public fields
		// Inspector fields
		public int fontSize = 16;
		public int largeNameFontSize = 32;
		public int smallInfoFontSize = 12;
		public float maxTextScaleDist = 1f;
		public float minTextScale = 1f;
		public float maxTextScale = 10f;

		public float minDistTextOffset = 30f;
		/// <summary>
		/// Smaller than minDistTextOffset, so the offset range runs downward: the near end of the
		/// distance range maps to 30 and the far end to 15.
		/// </summary>
		public float maxDistTextOffset = 15f;
		
		public float infoTextOffsetScaleMultiplier = 0.5f;
		#endregion Public fields
		
		#region Public properties
		public bool useLargeNameText {
			get {
				return _useLargeNameText;
			}
			set {
				if (value != this.useLargeNameText) {
					_useLargeNameText = value;
					// Runs only on a change; Awake has already set the normal size, which matches
					// the false default.
					nameText.fontSize = value ? this.largeNameFontSize : this.fontSize;
				}
			}
		}
		
		public bool useSmallInfoText {
			get {
				return _useSmallInfoText;
			}
			set {
				if (value != this.useSmallInfoText) {
					_useSmallInfoText = value;
					infoText.fontSize = value ? this.smallInfoFontSize : this.fontSize;
				}
			}
		}

		public Text nameText {
			get {
				return _nameText;
			}
		}
		
		public Text infoText {
			get {
				return _infoText;
			}
		}
		
		public Canvas textCanvas {
			get {
				return _textCanvas;
			}
		}
		#endregion Public properties
		
		#region Unity methods
		// Awake is called when the script instance is being loaded.
		private void Awake()
		{
			nameText.fontSize = fontSize;
			infoText.fontSize = fontSize;
		}

		// Start is called just before any of the Update methods is called the first time.
		void Start ()
		{
			UpdateText();
		}
		
		// Update is called once per frame
		void Update ()
		{
			UpdateText();
		}
		#endregion Unity methods

		private void UpdateText()
		{
			// Checks activeSelf, so a canvas hidden only by an inactive parent still updates.
			if (textCanvas.gameObject.activeSelf)
			{
				// Both mappings use this clamped distance, so distances outside
				// minTextScaleDist..maxTextScaleDist behave like the nearest bound.
				float textScaleRelativeDistanceFromCamera = Mathf.Clamp(distanceFromCamera, 
				                                                        minTextScaleDist, 
				                                                        maxTextScaleDist);
				float newTransformScale = Maths.ConvertBetweenRanges(textScaleRelativeDistanceFromCamera,
				                                                     minTextScaleDist, maxTextScaleDist,
				                                                     minTextScale, maxTextScale);
				this.transform.localScale = new Vector3(newTransformScale, newTransformScale, newTransformScale);
				
				float textOffsetRelativeDistanceFromCamera = Maths.ConvertBetweenRanges(textScaleRelativeDistanceFromCamera,
				                                                                        minTextScaleDist, maxTextScaleDist,
				                                                                        minDistTextOffset, maxDistTextOffset);
				nameText.transform.localPosition = nameText.transform.localPosition.WithY(textOffsetRelativeDistanceFromCamera);
				// Example: an offset of 30 puts the name at y 30 and, with a multiplier of 0.5,
				// the info text at y -15.
				infoText.transform.localPosition = infoText.transform.localPosition.WithY(-textOffsetRelativeDistanceFromCamera * infoTextOffsetScaleMultiplier);
			}
		}
		
		private float distanceFromCamera {
			get {
				return (this.transform.position - Camera.main.transform.position).magnitude;
			}
		}
	}
}
