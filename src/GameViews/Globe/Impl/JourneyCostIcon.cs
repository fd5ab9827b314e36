/*
 * Shows a journey's price as a UI label placed over the journey's midpoint on the globe. Each
 * frame UpdateIcon projects that point to the screen, then eases the opacity towards a target
 * based on camera distance and which side of the globe the point is on, and sets the scale from
 * the camera distance. Setting isShown to false lets the label fade out, and Update deactivates it
 * once the opacity reaches zero.
 */
using GameData.Journeys;
using GameResources.MapData;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Globe.Impl {
public class JourneyCostIcon : MonoBehaviour {
    /// <summary>
    /// Opacity right now, moved towards the target at iconFadeSpeed per second; it starts at 0,
    /// matching the alpha set in Awake.
    /// </summary>
    private float _currOpacity;
    private ColourScheme _colourScheme;
    private RectTransform _rectTransform;
    private Image _backgroundImage;
    private Text _costText;

    private GameData.MoneyValue _cost;

    private IJourneyInfo _targetJourney;

    private CanvasGroup _canvasGroup;
    public Color availableForegroundColour = Color.black;
    public Color abailableBackgroundColour = Color.yellow;
    public Color unavailableForegroundColour = Color.white;
    public Color unavailableBackgroundColour = Color.red;

    /// <summary>
    /// Camera distances over which opacity falls from 1 at fadeOutStartDistance to 0 at
    /// fadeOutEndDistance.
    /// </summary>
    public float fadeOutStartDistance = 5f;
    public float fadeOutEndDistance = 7f;

    /// <summary>
    /// Scale falls from 1 at scaleStartDistance to scaleDownProportion at scaleEndDistance and is
    /// clamped to that range.
    /// </summary>
    public float scaleDownProportion = 0.5f;
    public float scaleStartDistance = 4f;
    public float scaleEndDistance = 20f;
    public float iconFadeSpeed = 1f;

    private bool _isShown = true;

    public enum ColourScheme {
        Available,
        Unavailable
    }

    #region Public Properties

    public bool isShown {
        get { return _isShown; }
        set {
            _isShown = value;
            // Only showing reactivates the object immediately; hiding waits for the fade in Update
            // to reach zero.
            if (value) {
                gameObject.SetActive(value);
            }
        }
    }

    public Vector3 screenPos {
        get { return _rectTransform.position; }
        set { _rectTransform.position = value; }
    }

    public ColourScheme colourScheme {
        get { return _colourScheme; }
        set {
            if (value == ColourScheme.Available) {
                _costText.color = availableForegroundColour;
                _backgroundImage.color = abailableBackgroundColour;
            } else {
                _costText.color = unavailableForegroundColour;
                _backgroundImage.color = unavailableBackgroundColour;
            }

            _colourScheme = value;
        }
    }

    public GameData.MoneyValue cost {
        get { return _cost; }
        set {
            // Shows whole pounds only, with a pound sign in front.
            _costText.text = "£" + value.pounds.ToString();
            _cost = value;
        }
    }

    public IJourneyInfo targetJourney {
        get { return _targetJourney; }
        set {
            if (value != _targetJourney) {
                _targetJourney = value;
                // A new target moves the label straight away; a delta time of 0 leaves the opacity
                // where it is.
                UpdateIcon(0);
            }
        }
    }

    #endregion // Public Properties

    #region MonoBehaviour Overrides

    void Awake() {
        _rectTransform = gameObject.GetComponent<RectTransform>();
        _backgroundImage = GetComponent<Image>();
        _costText = gameObject.FindChildWithName("CostText").GetComponent<Text>();
        _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;
    }

    public void Update() {
        UpdateIcon(Time.deltaTime);
        if (!isShown && _currOpacity == 0) {
            gameObject.SetActive(false);
        }
    }

    #endregion // MonoBehaviour Overrides

    #region Private Methods

    private static IGlobeView globeView {
        get { return Static.globeView; }
    }

    private static IJourneyManager journeyManager {
        get { return globeView != null ? globeView.journeyManager : null; }
    }

    /// <summary>
    /// The surface point half way along the journey by distance, or Vector3.zero when there is no
    /// target, which CalcDesiredOpacityAndScale treats as hidden.
    /// </summary>
    private Vector3 CalculateGlobeNormal() {
        if (targetJourney != null) {
            Vector3 halfwayCoordinates = targetJourney.GetCoordinatesAtDistance(0.5f * targetJourney.surfaceDistance);
            return GlobeMaths.CoordinatesToWorld(halfwayCoordinates);
        }
        return Vector3.zero;
    }

    private void UpdateIcon(float deltaTime) {
        Vector3 iconNormal = CalculateGlobeNormal();
        var iconWorldPosition = globeView.GlobeNormalToWorldPosition(iconNormal);
        var iconScreenPosition = globeView.WorldPositionToUIPosition(iconWorldPosition);

        _rectTransform.position = iconScreenPosition;

        float desiredOpacity, desiredScale;
        CalcDesiredOpacityAndScale(iconNormal, iconWorldPosition, out desiredOpacity, out desiredScale);

        _currOpacity = Utils.Maths.MoveTowards(_currOpacity, desiredOpacity, iconFadeSpeed * deltaTime);

        _canvasGroup.alpha = _currOpacity;
        transform.localScale = new Vector3(desiredScale, desiredScale, desiredScale);
    }

    private void CalcDesiredOpacityAndScale(Vector3 iconNormal, Vector3 iconWorldPos, out float opacity, out float scale) {
        var distToCam = (Camera.main.transform.position - iconWorldPos).magnitude;

        // Hidden labels, labels with no target and labels on the far side of the globe aim for
        // zero opacity.
        if (isShown && iconNormal != Vector3.zero) {
            bool isFacingCamera = globeView.IsNormalOnThisSideOfWorld(iconNormal);
            var opac = 0f;
            if (isFacingCamera) {
                opac = Utils.Maths.ConvertBetweenRanges(distToCam, fadeOutEndDistance, fadeOutStartDistance, 0f, 1f);
                opac = Utils.Maths.Clamp01(opac);
            }
            opacity = opac;
        } else {
            opacity = 0f;
            scale = scaleDownProportion;
        }

        // The scale is recomputed here in every case, replacing the value set in the hidden
        // branch.
        var sca = Utils.Maths.ConvertBetweenRanges(distToCam, scaleEndDistance, scaleStartDistance, scaleDownProportion, 1f);
        sca = Mathf.Clamp(sca, scaleDownProportion, 1f);
        scale = sca;
    }

    #endregion // Private Methods

}
}  // namespace GameViews.Globe.Impl
