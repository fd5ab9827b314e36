/*
 * Drives one city marker's sprite, colour and size. The state, selected and hovered setters all
 * call UpdateDotAppearance, which picks the sprite and the base colour. drawOpacity then scales
 * that base alpha without changing which colour was chosen. Each frame the dot rescales by its
 * camera distance, relative to the scale captured in Awake.
 */
namespace GameViews.Globe.Impl
{
	using UnityEngine;
	using Maths = Utils.Maths;
	
	public class CityDot : MonoBehaviour
	{
		// Unity fields
		#region
		public Sprite dot_Normal;
		public Sprite dot_AvailableDestination;
		public Sprite dot_CurrentLocation;
		public Sprite dot_HasClue;
		
		public Color dot_normalColour;
		public Color dot_availableDestinationColour;
		public Color dot_currentLocationColour;
		public Color dot_hasClueColour;
		#endregion Unity fields

		// Private fields
		#region
		private CityState m_cityDotState;
		private bool m_isSelected = false;
		private bool m_isHovered = false;
		private SpriteRenderer m_cityDotSpriteRenderer;
		/// <summary>
		/// Alpha of the chosen state colour, kept separately so fades multiply it instead of
		/// compounding on the renderer's already-faded alpha.
		/// </summary>
		private float m_colourBaseOpacity = 1f;
		/// <summary>
		/// Starts at 0, so the dot is fully transparent after Awake until drawOpacity is set.
		/// </summary>
		private float m_drawOpacity = 0f;
		#endregion Private fields

		#region Public fields
		public Vector3 originalLocalScale;
		public float minCameraDistForScaling = 1f;
		public float maxCameraDistForScaling = 25f;
		public float minScaleFromCamera = 0.2f;
		#endregion Public fields
		
		#region Public properties
		public bool isSelected {
			get {
				return m_isSelected;
			}
			set {
				m_isSelected = value;
				UpdateDotAppearance();
			}
		}
		
		public bool isHovered {
			get {
				return m_isHovered;
			}
			set {
				m_isHovered = value;
				UpdateDotAppearance();
			}
		}
	
		public CityState cityDotState {
			get {
				return m_cityDotState;
			}
			set {
				if (value != m_cityDotState) {
					m_cityDotState = value;
					UpdateDotAppearance();
				}
			}
		}
		
		public float drawOpacity {
			get {
				return m_drawOpacity;
			}
			// Only the renderer alpha changes: a base of 0.5 with opacity 0.4 gives 0.2. The field
			// is stored even when the value is unchanged.
			set {
				if (m_drawOpacity != value) {
					Color localColorCopy = m_cityDotSpriteRenderer.color.WithA(m_colourBaseOpacity * value);
					m_cityDotSpriteRenderer.color = localColorCopy;
				}
				m_drawOpacity = value;
			}
		}
		#endregion Public properties
		
		private void UpdateDotAppearance()
		{
			switch(cityDotState) {
			case CityState.Normal:
				m_cityDotSpriteRenderer.sprite = dot_Normal;
				break;
			case CityState.AvailableDestination:
				m_cityDotSpriteRenderer.sprite = dot_AvailableDestination;
				break;
			case CityState.CurrentLocation:
				m_cityDotSpriteRenderer.sprite = dot_CurrentLocation;
				break;
			case CityState.HasClue:
				m_cityDotSpriteRenderer.sprite = dot_HasClue;
				break;
			}
			
			SetCityColour(GetCurrentColour());
		}
		
		private Color GetCurrentColour()
		{
			// Used only if the state matches none of the cases below.
			Color currentColour = Color.green;
			switch(cityDotState) {
			case CityState.Normal:
				currentColour = dot_normalColour;
				break;
			case CityState.AvailableDestination:
				currentColour = dot_availableDestinationColour;
				break;
			case CityState.CurrentLocation:
				currentColour = dot_currentLocationColour;
				break;
			case CityState.HasClue:
				currentColour = dot_hasClueColour;
				break;
			}
			
			// Selected or hovered dots get full base alpha, which is still scaled by drawOpacity
			// afterwards.
			if (isSelected || isHovered) {
				currentColour.a = 1f;
			}
			
			return currentColour;
		}

		private void SetCityColour(Color colour)
		{
			m_colourBaseOpacity = colour.a;
			m_cityDotSpriteRenderer.color = colour.WithA(m_colourBaseOpacity * drawOpacity);
		}
		

		// Awake is called when the script instance is being loaded.
		private void Awake()
		{
			m_cityDotSpriteRenderer = GetComponent<SpriteRenderer>();
			UpdateDotAppearance();
			// Captured after the first appearance update. All later sizing scales from this value,
			// so changes made to localScale elsewhere are overwritten every frame.
			this.originalLocalScale = this.transform.localScale;
		}

		// Start is called just before any of the Update methods is called the first time.
		private void Start()
		{
			UpdateDotSize();
		}
		
		// Update is called once per frame
		private void Update()
		{
			UpdateDotSize();
		}
		
		private void UpdateDotSize()
		{
			Vector3 cameraRelativeVector = this.transform.position - Camera.main.transform.position;
			// Distance is clamped to 1..25 by default, so a camera 40 away counts as 25, before
			// being mapped onto the minScaleFromCamera..1 range.
			float clampedDistFromCamera = Mathf.Clamp(cameraRelativeVector.magnitude, 
			                                    minCameraDistForScaling, maxCameraDistForScaling);
			float testScale = Maths.ConvertBetweenRanges(clampedDistFromCamera, 
			                                             minCameraDistForScaling, maxCameraDistForScaling,
			                                             minScaleFromCamera, 1f);
			this.transform.localScale = Vector3.Scale(this.originalLocalScale, new Vector3(testScale, testScale, testScale));
		}
	}
}
