/*
 * Holds the globe's multiplayer selection state and passes display switches to the
 * IncidentDisplayTrigger and GhostsView on the same object, which Awake fetches. The selected
 * ghost and its group are kept in step through the ghost grouping. Setting a ghost looks up its
 * group, and setting a group selects that group's first ghost. Either setter raises
 * GlobeMultiplayerGhostSelectionChanged only when the ghost or the group actually changed.
 */
using GameData.Multiplayer;
using UnityEngine;
using System.Linq;

namespace GameViews.Globe.Impl
{
	public class MultiplayerManager : MonoBehaviour, IMultiplayerManager
	{
	    public bool isShown
	    {
	        get { return _isShown; }
            set { _isShown = value; }
        }

	    /// <summary>
	    /// Stored on the trigger, so Awake must have fetched it before this is read or written.
	    /// </summary>
	    public bool showLocalPlayerIncidentBreadcrumbTrail
	    {
            get
            {
                return _incidentDisplayTrigger.showLocalPlayerIncidentBreadcrumbTrail;
            }
            set
            {
                _incidentDisplayTrigger.showLocalPlayerIncidentBreadcrumbTrail = value;
            }
	    }

        public Ghost selectedGhost
        {
            get { return _selectedGhost; }
            set
            {
                // Compared before assignment so the event fires only on a real change.
                var selectedGhostChanged = _selectedGhost != value;
                var selectedGroupChanged = false;
                _selectedGhost = value;
                if (_selectedGhost != null)
                {
                    // The group is looked up again on every set. If the ghost is the same but its
                    // group now differs, that counts as a change and raises the event.
                    var currGroup = _ghostsView.ghostGrouping.GetGroupForGhost(_selectedGhost);
                    selectedGroupChanged = currGroup != _selectedGhostGroup;
                    _selectedGhostGroup = _ghostsView.ghostGrouping.GetGroupForGhost(_selectedGhost);
                }
                else if (_selectedGhostGroup != null)
                {
                    selectedGroupChanged = true;
                    _selectedGhostGroup = null;
                }
                if (selectedGhostChanged || selectedGroupChanged)
                {
                    DynamicEvent.Raise("GlobeMultiplayerGhostSelectionChanged");
                }
            }
        }

	    /// <summary>
	    /// The getter refreshes the cached group from the selected ghost, so a change in the
	    /// grouping is picked up on read. With no ghost selected, it returns whatever group was
	    /// last set, which may be a group with no ghosts.
	    /// </summary>
	    public IGhostGroup selectedGhostGroup
	    {
            get
            {
                if (_selectedGhost != null)
                {
                    _selectedGhostGroup = _ghostsView.ghostGrouping.GetGroupForGhost(_selectedGhost);
                }
                return _selectedGhostGroup;
            }

            set
            {
                var selectedGroupChanged = _selectedGhostGroup != value;
                var selectedGhostChanged = false;

                _selectedGhostGroup = value;
				// Read before _selectedGhost changes, so it holds the ghost that was selected
				// before this call.
				var previousGhost = selectedGhost;
                if(_selectedGhostGroup != null)
                {
                    // The group's first ghost becomes the selection; an empty group leaves no
                    // ghost selected.
                    _selectedGhost = _selectedGhostGroup.ghosts.FirstOrDefault();
                }
                else
                {
                    _selectedGhost = null;
                }
                if (selectedGhost != previousGhost)
                {
                    selectedGhostChanged = true;
                }

                if (selectedGroupChanged || selectedGhostChanged)
                {
                    DynamicEvent.Raise("GlobeMultiplayerGhostSelectionChanged");
                }
            }
	    }

	    public IGhostGroup GetGhostGroupForGhost(Ghost ghost)
	    {
	        return _ghostsView.ghostGrouping.GetGroupForGhost(ghost);
	    }

		public Ghost previousRouteGhost
	    {
	        get { return _previousRouteGhost; }
	        set { _previousRouteGhost = value; }
        }

		#region Unity life cycle

		private void Awake()
        {
 		    _incidentDisplayTrigger = gameObject.GetComponent<IncidentDisplayTrigger>();
            _ghostsView = gameObject.GetComponent<GhostsView>();
		}

        private void Update()
        {
            // Reapplied every frame, so isShown overrides any value set directly on the trigger's
            // showIncidents.
            _incidentDisplayTrigger.showIncidents = incidentsEnabled;
        }

        #endregion

		// Private properties
	    private bool incidentsEnabled
	    {
	        get { return isShown; }
	    }

		// Private fields

	    private bool _isShown = true;
		private Ghost _selectedGhost;
	    private IGhostGroup _selectedGhostGroup;
		private Ghost _previousRouteGhost;
		private GhostsView _ghostsView;
		private IncidentDisplayTrigger _incidentDisplayTrigger;
	}
}
