/*
 * A clickable UI icon showing the player's current transport beside its PlayerDot. Each frame
 * Update moves it to the dot's screen position, keeps it drawn last among its siblings, and drives
 * the animator's Show and Highlight flags. Show is set only while show is true and the dot's up
 * vector passes the globe view's side-of-world test. The object stays active while shown or while
 * its canvas group alpha is above zero. Clicking it asks the globe controls to focus on the
 * player.
 */
using Game;
using GameResources;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Globe
{
	public class TransportIcon : MonoBehaviour
	{
		public PlayerDot playerDot;

		public bool show
        {
            get { return _show; }
            set
            {
                _show = value;
                UpdateIsActive();
            }
		}

		public bool highlight
        {
            get { return _hightlight; }
            set
            {
                _hightlight = value;
                UpdateIsActive();
            }
		}

		/// <summary>
		/// Only a changed name reloads the sprite; a null or empty name clears it.
		/// </summary>
		public string transportName
	    {
	        get { return _transportName; }
            set
            {
                if (value != _transportName)
                {
                    _transportName = value;
                    if (!string.IsNullOrEmpty(transportName))
                    {
                        _transportIcon.sprite = assetData.IconForTransport(transportName);
                    }
                    else
                    {
                        _transportIcon.sprite = null;
                    }
                    UpdateIsActive();
                }
            }
		}

		#region Event handlers

		public void OnClicked()
		{
			globeControls.FocusOnPlayer();
		}

		#endregion

		// Private methods

		private void UpdateIsActive()
		{
		    // && binds before ||, so this reads as (show and an image exists) or alpha above zero.
		    bool isShown = show && _transportIcon != null || _canvasGroup.alpha > 0f;
            gameObject.SetActive(isShown);
		}

		#region Unity life cycle

		private void Awake()
		{
		    var imageGo = gameObject.FindChildWithName("TransportImage");
			_transportIcon = imageGo.GetComponent<Image>();
		    _rectTransform = GetComponent<RectTransform>();
		    _button = GetComponent<Button>();
		    _animator = GetComponent<Animator>();
		    _canvasGroup = GetComponent<CanvasGroup>();
		}

        private void Update()
		{
		    // Moved to last sibling every frame so it draws above the other UI under the same
		    // parent.
		    transform.SetAsLastSibling();
            var wPos = playerDot.transform.position;
		    var gPos = globeView.WorldPositionToUIPosition(wPos);
            _rectTransform.position = gPos;

		    // Both animator flags are cleared whenever show is off or the dot's up vector fails
		    // the globe view's side-of-world test.
		    if (show && _transportIcon != null && globeView.IsNormalOnThisSideOfWorld(playerDot.transform.up))
		    {
		        internalIsShown = true;
		        internalIsHighlighted = highlight;
		    }
		    else
		    {
		        internalIsHighlighted = false;
                internalIsShown = false;
		    }
            UpdateIsActive();
		}

		#endregion

        /// <summary>
        /// Setting the Show flag also enables or disables the button, so a hidden icon cannot be
        /// clicked.
        /// </summary>
        private bool internalIsShown
        {
            get { return _animator.GetBool(animatorShowParamHash); }
            set
            {
                _animator.SetBool(animatorShowParamHash, value);
                _button.enabled = value;
            }
        }

        private bool internalIsHighlighted
    	{
            get { return _animator.GetBool(animatorHighlightParamHash); }
            set { _animator.SetBool(animatorHighlightParamHash, value); }
        }

	    // Fields

        private bool _show;
        private bool _hightlight;
        private string _transportName;
	    private Image _transportIcon;
	    private Button _button;
	    private RectTransform _rectTransform;
	    private Animator _animator;
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Hashed once so the animator lookups made every frame use the cached ids.
        /// </summary>
        private static readonly int animatorShowParamHash = Animator.StringToHash("Show");
        private static readonly int animatorHighlightParamHash = Animator.StringToHash("Highlight");


        private static IAssetData assetData
        {
            get { return GameResources.Static.assetData; }
        }

        private static GlobeControls globeControls
        {
            get { return Game.Static.globeControls; }
        }

        private static IGlobeView globeView
	    {
	        get { return Static.globeView; }
	    }
	}
}
