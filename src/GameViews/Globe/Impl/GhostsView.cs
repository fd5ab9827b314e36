/*
 * Keeps one GhostView per ghost group on the UI canvas, in step with GhostGrouping. Every frame it
 * regroups the ghosts. It then destroys views whose group object has disappeared and creates views
 * for group objects it has not seen before. The group object itself is the dictionary key. Because
 * GhostGrouping reuses unchanged groups, only merges and splits cause views to be replaced.
 */
using System.Collections.Generic;
using System.Linq;
using GameData.Multiplayer;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    public class GhostsView : MonoBehaviour
    {
        public GameObject uiCanvas;
        public Transform earthTransform;
        public GhostView ghostViewPrefab;

        private GhostGrouping _ghostGrouping = new GhostGrouping();
        private IDictionary<IGhostGroup, GhostView> _ghostViews = new Dictionary<IGhostGroup, GhostView>();

        public IGhostGrouping ghostGrouping
        {
            get { return _ghostGrouping; }
        }

        void Awake()
        {
        }

        void Update()
        {
            _ghostGrouping.UpdateGroupings();
            UpdateGhostViewsToMatchGroupings();
        }

        // update function

        private void UpdateGhostViewsToMatchGroupings()
        {
            // Captured before any removal, so the check below can still see ghosts whose old group
            // is about to lose its view.
            IList<IGhostGroup> previousGhostGroups = _ghostViews.Keys.CopyShallow().ToList();
            ICollection<Ghost> previousGhosts = previousGhostGroups.SelectMany(currGroup => currGroup.ghosts).ToList();
            IList<IGhostGroup> currentGroups = _ghostGrouping.currentGroups;

            // remove defunct groups
            foreach (IGhostGroup existingGroup in _ghostViews.Keys.CopyShallow())
            {
                // The surrounding loop removes entries from _ghostViews, so it walks CopyShallow's
                // result rather than the live key collection. Membership here is checked by object
                // identity, not by matching ghosts.
                if (!currentGroups.Contains(existingGroup))
                {
                    RemoveViewForGroup(existingGroup);
                }
            }

            // add new groups
            foreach (IGhostGroup currentGroup in currentGroups)
            {
                if (!_ghostViews.ContainsKey(currentGroup))
                {
                    // if we're already showing one of these guys, then we don't need to wait for the
                    // fade, just put it on immediately
                    bool addImmediately = false;
                    // When groups merge or split, at least one member was already on screen. The
                    // new marker then appears at once instead of blinking out and fading back in.
                    foreach (Ghost ghost in currentGroup.ghosts)
                    {
                        if (previousGhosts.Contains(ghost))
                        {
                            addImmediately = true;
                            break;
                        }
                    }
                    AddViewForGroup(currentGroup, addImmediately);
                }
            }
        }

        private GhostView AddViewForGroup(IGhostGroup group, bool addImmediately)
        {
            // Awake runs during Instantiate, before the fields below are set. Start, which needs
            // those fields, runs later.
            GhostView ghostView = GhostView.Instantiate(ghostViewPrefab);
            ghostView.transform.SetParentKeepingLocalTransform(uiCanvas.transform);
            // Made the first sibling so ghost markers draw beneath the canvas's other children.
            ghostView.transform.SetSiblingIndex(0);
            ghostView.earthTransform = earthTransform;
            ghostView.ghostGroup = group;
            if (addImmediately)
            {
                // Must come after the field assignments, because the target opacity reads
                // ghostGroup and earthTransform.
                ghostView.ShowImmediately();
            }
            _ghostViews[group] = ghostView;
            return ghostView;
        }

        private void RemoveViewForGroup(IGhostGroup group)
        {
            // Callers pass only groups already present as keys.
            GhostView ghostView = _ghostViews[group];
            GameObject.Destroy(ghostView.gameObject);
            _ghostViews.Remove(group);
        }
    }
}
