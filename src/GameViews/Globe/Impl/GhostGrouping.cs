/*
 * Clusters the current multiplayer ghosts by position each time UpdateGroupings is called, and
 * keeps the resulting list of groups. Ghosts are first bucketed under anchor coordinates. Each
 * bucket is then matched against the groups from the previous call, so an unchanged set of ghosts
 * keeps the same GhostGroup object. Callers key views and selection by that object identity.
 * GetGroupForGhost and FindGroupContainingExactly search only the list from the most recent
 * update.
 */
using System.Collections.Generic;
using GameData;
using GameData.Multiplayer;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    public class GhostGrouping : IGhostGrouping
    {
        /// <summary>
        /// Compared against GlobeMaths.SurfaceDistanceBetweenCoordinates. A ghost joins a bucket
        /// only when the bucket's anchor is strictly closer than this value.
        /// </summary>
        private const float kMaxGroupJoinDistance = 0.002f;

        private IList<IGhostGroup> _currentGroups = new List<IGhostGroup>();

        public IList<IGhostGroup> currentGroups
        {
            get { return _currentGroups; }
        }

        public void UpdateGroupings()
        {
            IList<Ghost> ghosts = multiplayerData.ghosts;

            // Group the ghosts by their coordinates
            IDictionary<Vector2, IList<Ghost>> groupedGhosts = new Dictionary<Vector2, IList<Ghost>>();
            foreach (Ghost ghost in ghosts)
            {
                Vector2 coordinates = ghost.coordinatesAtCurrentTime;

                // we go through all of our existing groups and check if there are
                // any that we can add this ghost to... if so, we add it. otherwise
                // we create a new singular group.
                bool groupFound = false;
                // An exact coordinate match is found with a cheap key lookup before falling back
                // to the distance scan.
                if (groupedGhosts.ContainsKey(coordinates))
                {
                    groupedGhosts[coordinates].Add(ghost);
                    groupFound = true;
                }
                else
                {
                    // Compares only against each bucket's anchor, which is the coordinates of the
                    // ghost that opened it, and takes the first bucket under the threshold.
                    // Grouping is therefore not transitive. Take A–B = 0.001, B–C = 0.001 and A–C
                    // = 0.003. If A opens a bucket, B joins it, but C opens its own bucket even
                    // though it is close to B.
                    foreach (KeyValuePair<Vector2, IList<Ghost>> kvp in groupedGhosts)
                    {
                        Vector2 ghostCoordinates = kvp.Key;
                        float surfaceDistToOtherCoords = GlobeMaths.SurfaceDistanceBetweenCoordinates(coordinates, ghostCoordinates);
                        if (surfaceDistToOtherCoords < kMaxGroupJoinDistance)
                        {
                            kvp.Value.Add(ghost);
                            groupFound = true;
                            break;
                        }
                    }
                }

                if (!groupFound)
                {
                    // set up a temporary group of one for now
                    groupedGhosts[coordinates] = new List<Ghost>() { ghost };
                }
            }

            // now we use those groupings to update our groups
            // collection as necessary
            IList<IGhostGroup> newGroups = new List<IGhostGroup>();

            foreach (IList<Ghost> ghostList in groupedGhosts.Values)
            {
                // _currentGroups still holds the previous call's list at this point, because it is
                // replaced only at the end. This finds an old group with exactly the same members
                // and reuses it.
                IGhostGroup previousGroup = FindGroupContainingExactly(ghostList);
                if (previousGroup != null)
                {
                    newGroups.Add(previousGroup);
                }
                else
                {
                    newGroups.Add(new GhostGroup(ghostList));
                }
            }

            // Replacing the whole list means any group not rebuilt in this pass drops out.
            _currentGroups = newGroups;
        }

        public IGhostGroup GetGroupForGhost(Ghost ghost)
        {
            // Returns the first group holding the ghost, or null if the ghost was in no group at
            // the last update.
            foreach (IGhostGroup group in currentGroups)
            {
                if (group.ContainsGhost(ghost))
                {
                    return group;
                }
            }
            return null;
        }

        public IGhostGroup FindGroupContainingExactly(IEnumerable<Ghost> ghosts)
        {
            foreach (IGhostGroup group in currentGroups)
            {
                if (group.ContainsExactly(ghosts))
                {
                    return group;
                }
            }
            return null;
        }

        static IMultiplayerData multiplayerData
        {
            get { return GameData.Static.multiplayerData; }
        }
    }
}
