/*
 * Drives one on-screen marker for a ghost group. Each frame it projects the group's globe position
 * into UI space and pushes the icon outward along the on-screen surface normal, with a stalk line
 * back to the point. It also refreshes the transport icon, the player count and the background
 * colour, and fades the marker in or out. GhostsView sets earthTransform and ghostGroup right
 * after instantiation, so Awake only caches child components, while Start and every later call
 * rely on those two fields. Colours and the multiple-players animator flag are fixed once in
 * Start, which works because a group's membership does not change. Clicking makes this view's
 * group the selection.
 */
using System.Collections.Generic;
using System.Linq;
using GameData;
using GameData.Multiplayer;
using GameResources;
using UnityEngine;
using UnityEngine.UI;
using Maths = Utils.Maths;

namespace GameViews.Globe.Impl
{
    public class GhostView : MonoBehaviour
    {
        /// <summary>
        /// Alpha change per unscaled second. At 60 fps each frame moves alpha by about 0.067 (4 /
        /// 60).
        /// </summary>
        private const float kFadeSpeed = 4f;

        public Transform earthTransform;
        /// <summary>
        /// Maximum camera-to-ghost distance at which the marker is drawn. shouldRender compares it
        /// in squared form.
        /// </summary>
        public float maxGhostDrawDistance = 30f;
        public IGhostGroup ghostGroup;

        public Color localNormalColor;
        public Color localSelectedColor;
        public Color savedNormalColor;
        public Color savedSelectedColor;
        public Color otherNormalColor;
        public Color otherSelectedColor;

        private Color _normalColor;
        private Color _selectedColor;
        
        /// <summary>
        /// The last usable on-screen outward direction, reused when the current one degenerates. It
        /// stays zero until a direction is first computed.
        /// </summary>
        private Vector3 _prevIconUIDirection = Vector3.zero;

        private LineRendererUI _lineRenderer;

        private Image _backgroundImage;
        private Image _transportIconImage;
        private Text _numPlayersText;

        private GameObject _mainIconObj;

        private Animator _iconAnimator;
        
        private RectTransform _rectTransform;
        
        private CanvasGroup _canvasGroup;

        private Button _button;

		/// <summary>
		/// Hashed once so that each SetBool call skips a string lookup.
		/// </summary>
		private static readonly int animatorHasMultiplePlayersNameHash = Animator.StringToHash("hasMultiplePlayers");

        public void ShowImmediately()
        {
            // Sets alpha straight to the target value, so a marker that replaces one already
            // showing the same ghost does not fade in from zero.
            _canvasGroup.alpha = targetOpacity;
        }

        void Awake()
        {
            // Child objects are found by name, so the prefab must contain StalkLine, MainIcon
            // (holding Background, TransportIcon and NumPlayersText) and Button.
            _lineRenderer = gameObject.FindChildWithName("StalkLine").GetComponent<LineRendererUI>();
            
            _mainIconObj = gameObject.FindChildWithName("MainIcon");
            _iconAnimator = _mainIconObj.GetComponent<Animator>();

            _backgroundImage = _mainIconObj.FindChildWithName("Background").GetComponent<Image>();
            _transportIconImage = _mainIconObj.FindChildWithName("TransportIcon").GetComponent<Image>();
            _numPlayersText = _mainIconObj.FindChildWithName("NumPlayersText").GetComponent<Text>();
            
            _canvasGroup = GetComponent<CanvasGroup>();
            // Starts invisible so a new marker fades in, unless ShowImmediately is called.
            _canvasGroup.alpha = 0f;

            GameObject buttonObj = gameObject.FindChildWithName("Button");
            _button = buttonObj.GetComponent<Button>();
            
            _rectTransform = (RectTransform)transform;
        }
        
        void Start()
        {
            CalculateColors();
            // The animator flag is set once: a single ghost gives false, two or more give true.
            _iconAnimator.SetBool(animatorHasMultiplePlayersNameHash, (ghostGroup.numGhosts > 1));
            UpdatePositions();
        }

        void Update()
        {
            UpdatePositions();
            UpdateOpacity();
        }

        void UpdatePositions()
        {
            Vector3 uiPos = ghostUIPos;
            Vector2 iconUIDir = iconUIDirection;

            // The pivot is first placed on the ghost's projected point, then shifted 45 local
            // units outward so the icon sits off the surface.
            _rectTransform.position = uiPos;
            Vector3 localPos = _rectTransform.localPosition;
            localPos += 45f * (Vector3)iconUIDir;
            _rectTransform.localPosition = localPos;

            Rect rect = _rectTransform.rect;
            // The stalk endpoints lie 15 and 45 units back toward the ghost from the icon's pivot,
            // given in the rect's normalized coordinates. The 45-unit end lands on the ghost's
            // point, because the icon was moved out by the same amount.
            _lineRenderer.points[0] = rect.PointToNormalized(-15f * iconUIDir);
            _lineRenderer.points[1] = rect.PointToNormalized(-45f * iconUIDir);

            UpdateIconContents();
        }

        void UpdateIconContents()
        {
            _transportIconImage.sprite = ghostGroup.transportImageAtCurrentTime;
            // No sprite means no current transport. The image is made fully transparent, and
            // shouldRender keeps the marker hidden.
            if (_transportIconImage.sprite != null)
            {
                _transportIconImage.color = Color.white;
            }
            else
            {
                _transportIconImage.color = Color.clear;
            }

            // For example, a group of three ghosts shows "x3".
            _numPlayersText.text = "x" + ghostGroup.numGhosts;

            _backgroundImage.color = isSelected ? _selectedColor : _normalColor;
        }

        void UpdateOpacity()
        {
            // Unscaled time keeps the fade running while game time is slowed or paused.
            _canvasGroup.alpha = Maths.MoveTowards(_canvasGroup.alpha, targetOpacity, kFadeSpeed * Time.unscaledDeltaTime);
            // The transport icon object and the button follow alpha, so a fully faded marker
            // cannot be clicked.
            bool shouldShowTransportIcon = (_canvasGroup.alpha > 0f);
            if (_transportIconImage.gameObject.activeSelf != shouldShowTransportIcon)
            {
                _transportIconImage.gameObject.SetActive(shouldShowTransportIcon);
            }
            _button.enabled = _canvasGroup.alpha > 0f;
        }

        private Vector3 iconUIDirection
        {
            get
            {
                Vector2 coords = ghostGroup.coordinatesAtCurrentTime;
                Vector3 normalizedPos = GlobeMaths.CoordinatesToWorld(coords);
                // This second point lies 1% further out along the surface normal. The projected
                // difference between the two points gives the normal's direction on screen.
                Vector3 normalizedPos2 = normalizedPos * 1.01f;
                Vector3 worldPos1 = earthTransform.TransformPoint(normalizedPos);
                Vector3 worldPos2 = earthTransform.TransformPoint(normalizedPos2);
                Vector3 uiPos1 = globeView.WorldPositionToUIPosition(worldPos1);
                uiPos1.z = 0f;
                Vector3 uiPos2 = globeView.WorldPositionToUIPosition(worldPos2);
                Vector3 diff = uiPos2 - uiPos1;
                diff.z = 0f;
                // When the normal points almost straight at the camera, the difference is nearly
                // zero (squared length under 0.001, so length under about 0.032). In that case the
                // last direction is kept so the icon does not jump. On the very first frame there
                // is nothing to reuse, so the small vector is normalized as it is.
                if (diff.sqrMagnitude < 0.001f && _prevIconUIDirection != Vector3.zero)
                {
                    diff = _prevIconUIDirection;
                }
                else
                {
                    diff.Normalize();
                    _prevIconUIDirection = diff;
                }
                return diff;
            }
        }

        private Vector3 ghostUIPos
        {
            get
            {
                Vector2 coords = ghostGroup.coordinatesAtCurrentTime;
                Vector3 worldPos = GlobeMaths.CoordinatesToWorld(coords);
              
                Vector3 globeWorldPosition = earthTransform.TransformPoint(worldPos);
                Vector3 uiPosition = globeView.WorldPositionToUIPosition(globeWorldPosition);
              
                return uiPosition;
            }
        }

        private float targetOpacity
        {
            get { return (shouldRender) ? 1f : 0f; }
        }

        private bool shouldRender
        {
            get
            {
                // Uses the sprite set by UpdateIconContents earlier in the same Update, so a group
                // with no current transport is never shown.
                if (_transportIconImage.sprite != null && globeView.showMultiplayerGhosts)
                {
                    Vector2 coords = ghostGroup.coordinatesAtCurrentTime;
                    Vector3 normalizedPos = GlobeMaths.CoordinatesToWorld(coords);
                    // TransformDirection turns the unit position into the world-space surface
                    // normal, ignoring translation.
                    Vector3 normal = earthTransform.TransformDirection(normalizedPos);
                    Vector3 worldPos = earthTransform.TransformPoint(normalizedPos);
                    Transform cameraTransform = Camera.main.transform;
                    Vector3 cameraPos = cameraTransform.position;
                    Vector3 cameraForward = cameraTransform.forward;
                    // A positive dot product with the camera's forward vector means the point is
                    // in front of the camera rather than behind it.
                    bool pointingTowardsCamera = Vector3.Dot(worldPos - cameraPos, cameraForward) > 0f;
                    bool normalFacesCamera = globeView.ShouldShowOverlayWithEarthNormal(normal);
                    // Comparing squared distances avoids a square root. With the default of 30,
                    // the limit is 900.
                    bool beingCloseEnough = (cameraPos - worldPos).sqrMagnitude <= Maths.Square(maxGhostDrawDistance);
                    bool notZoomedInOnCountry = Game.Static.globeCameraControls.mode != Game.GlobeCameraControls.Mode.Zoomed;
                    return globeView.showMultiplayerLayer && pointingTowardsCamera && normalFacesCamera && beingCloseEnough && notZoomedInOnCountry && !Game.Static.game.epilogueActive;
                }
                return false;
            }
        }

        private void CalculateColors()
        {
            // The priority is local player, then saved offline, then everyone else. A mixed group
            // that includes the local player always uses the local colours.
            if (ghostGroup.hasLocalPlayer)
            {
                _normalColor = localNormalColor;
                _selectedColor = localSelectedColor;
            }
            else if (ghostGroup.hasSavedOffline)
            {
                _normalColor = savedNormalColor;
                _selectedColor = savedSelectedColor;
            }
            else
            {
                _normalColor = otherNormalColor;
                _selectedColor = otherSelectedColor;
            }
        }

        public bool isSelected
        {
            // This is a reference comparison. It stays true across frames only because
            // GhostGrouping reuses the same group object while the membership is unchanged.
            get { return multiplayerManager.selectedGhostGroup == ghostGroup; }
        }

        public void OnClick()
        {
            DynamicEvent.Raise("GlobeMultiplayerPlayerClickedOnGhostView");

            // After this assignment isSelected is true for this view and false for every other
            // view, which swaps background colours on the next update.
            multiplayerManager.selectedGhostGroup = ghostGroup;
            // this is done so that it plays the sfx when we click them on the globe...
            // when selecting them from the messages UI we don't want the sound to play too frequently
            if (Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayUIClickSFX();
            }
        }

        // debug

        private string ghostDebugInfoString
        {
            get
            {
                // Null ghosts inside the group are listed as "null" rather than skipped.
                if (ghostGroup != null)
                {
                    IList<string> ghostStrings = new List<string>();

                    foreach (Ghost ghost in ghostGroup.ghosts)
                    {
                        if (ghost != null)
                        {
                            ghostStrings.Add(ghost.parsePlaythroughId);
                        }
                        else
                        {
                            ghostStrings.Add("null");
                        }
                    }

                    return "Ghost group contains: " + string.Join(", ", ghostStrings.ToArray());
                }
                else
                {
                    return "No group";
                }
            }
        }

        // static helper functions

        private static IGlobeView globeView
        {
            get { return Static.globeView; }
        }

        private static IMultiplayerManager multiplayerManager
        {
            // Null when no globe view is registered.
            get { return globeView != null ? globeView.multiplayerManager : null; }
        }
    }
}
