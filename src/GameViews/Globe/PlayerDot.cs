/*
 * Marks the local player on the globe with a dot sprite and a separate transport icon. Update
 * places the dot each frame from the player's coordinates in its parent's local space. Visibility
 * is recomputed when focussed or hidden changes, and on the player travel, transport, story and
 * arrival events. It is also recomputed every frame while a journey story section is waiting to
 * start. Awake creates the icon under the given canvas and links it back to this dot, and
 * OnDestroy removes the listeners and destroys the icon.
 */
using GameData;
using GameData.Multiplayer;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace GameViews.Globe
{
	public class PlayerDot : MonoBehaviour
	{
		/// <summary>
		/// Instantiated once in Awake, so it must be set before Awake, as must transportIconCanvas.
		/// </summary>
		public TransportIcon transportIconPrefab;
		public Canvas transportIconCanvas;

		public Game.Player.IPlayer player { get; set; }

	    /// <summary>
	    /// The setter skips repeated values, so UpdateVisualState runs only on a change; hidden
	    /// behaves the same way.
	    /// </summary>
	    public bool focussed
	    {
	        get { return _focussed; }
            set
            {
                if (_focussed != value)
                {
                    _focussed = value;
                    UpdateVisualState();
                }
            }
	    }

	    public bool hidden
	    {
	        get { return _hidden; }
            set
            {
                if (_hidden != value)
                {
                    _hidden = value;
                    UpdateVisualState();
                }
            }
	    }

	    /// <summary>
	    /// Stored on the transport icon, not here, and set only from UpdateVisualState.
	    /// </summary>
	    public bool highlighted
	    {
	        get { return _transportIcon.highlight; }
            private set { _transportIcon.highlight = value; }
	    }

		/// <summary>
		/// Reset calls UpdateVisualState itself because focussed may already be false, in which
		/// case the setter would not refresh.
		/// </summary>
		public void Reset()
        {
			focussed = false;
			SetTransportIcon(null);
            UpdateVisualState();
        }

        public void SetTransportIcon(Texture icon)
		{
        }

	    public Vector2 coordinates
	    {
	        get { return player.coordinates; }
	    }

		// Straight from coordinates
		public Vector3 playerEarthNormal
		{
            get
            {
                var coords = coordinates;
                var norm = GlobeMaths.CoordinatesToWorld(coords);
                return norm;
            }
	    }

        public Transform3 playerLocalTransform
        {
            get
            {
                return GlobeMaths.WorldPosToTransform(playerEarthNormal);
            }
        }

		// Unity

		private void Awake()
		{
		    var dotGo = gameObject.FindChildWithName("Dot");
		    _playerDot = dotGo.GetComponent<SpriteRenderer>();

			// Create transport icon
			_transportIcon = Instantiate(transportIconPrefab);
			// The icon reads this dot's transform every frame to place itself, so the link is set
			// right after the icon is created.
			_transportIcon.playerDot = this;
			_transportIcon.transform.SetParentKeepingLocalTransform(transportIconCanvas.transform);
		}
        
        private void Start()
		{
			// Listeners are added in Start, after Awake has built the sprite and icon that
			// UpdateVisualState uses, and are all removed in OnDestroy.
			_eventHelper.AddListener("PlayerBeganTravellingTo", (source, args) => PlayerBeganTravelling());
			_eventHelper.AddListener("PlayerChangedTransport", (source, args) => PlayerChangedTransport());
			_eventHelper.AddListener("PlayerJourneyStoryPoint", (source, args) => PlayerJourneyStoryPoint());
            _eventHelper.AddListener("PlayerArrivedAtCity", (source, args) => PlayerArrivedAtCity());

            UpdateVisualState();
		}

        private void OnDestroy()
        {
            _eventHelper.RemoveAllListeners();
            // The icon was created under the icon canvas in Awake and is destroyed here along with
            // this dot.
            if (_transportIcon != null)
            {
                Destroy(_transportIcon.gameObject);
            }
            _transportIcon = null;
        }

        // Event handlers
        private void PlayerBeganTravelling()
        {
			UpdateVisualState();
        }

		private void PlayerChangedTransport()
		{
			UpdateVisualState();
		}

        private void PlayerArrivedAtCity()
        {
            UpdateVisualState();
        }

        private void PlayerJourneyStoryPoint()
        {
            // Story points are ignored while the dot is focussed.
            if (!focussed)
            {
                UpdateVisualState();
            }
        }

        private void Update()
        {
            if (player != null)
            {
                var localTransform = playerLocalTransform;
                transform.localPosition = localTransform.translation;
                transform.localRotation = localTransform.rotation;

                // Polled each frame so the icon's highlight follows the story state. The check
                // reads player, so it runs only when a player is set.
                if (storySectionWaitingToStart)
                {
                    UpdateVisualState();
                }
            }
        }

		private void UpdateVisualState()
		{
		    if (player != null)
		    {
			    var hasJourney = player.activeJourney != null;
                // When hidden or with no active journey, both the dot and the icon are hidden.
                if (hidden || !hasJourney)
                {
                    _playerDot.enabled = false;
                    _transportIcon.show = false;
                }
                else
                {
                    _playerDot.enabled = true;

                    // When focussed, the dot stays visible but the icon is hidden.
                    if (focussed)
                    {
                        _transportIcon.show = false;
                    }
                    else
                    {
                        _transportIcon.show = true;
                        var transportType = player.currentTransportType;

                        _transportIcon.transportName = transportType;
                        // The icon is highlighted while a journey story section is due but not yet
                        // in progress.
                        highlighted = storySectionWaitingToStart;
                    }
                }
            }
		    else
		    {
		        // With no player, only the dot is disabled; the icon's show flag is left as it
		        // was.
		        _playerDot.enabled = false;
		    }
		}

		// Private properties

		private bool storySectionWaitingToStart
		{
			get
			{
				return player.state == Game.Player.PlayerState.JourneyStory && !gameController.storyIsInProgress;
			}
		}

		// Private fields
		private bool _focussed;
		private bool _hidden;
		private SpriteRenderer _playerDot;
		private TransportIcon _transportIcon;
		private DynamicEventHelper _eventHelper = new DynamicEventHelper();


		// Private static helpers
		private static Game.GameController gameController
		{
            get { return Game.Static.gameController; }
        }
	}
}
