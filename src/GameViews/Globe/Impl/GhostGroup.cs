/*
 * Holds a fixed set of multiplayer ghosts that are drawn as one globe marker, and answers
 * questions about that set as a whole. Membership is copied into a HashSet when the group is built
 * and is not changed afterwards. Position, time-based coordinates and the transport icon all come
 * from one arbitrary member. The local-player, saved-offline and journey queries look across every
 * member.
 */
using System.Collections.Generic;
using System.Linq;
using GameData;
using GameData.Multiplayer;
using GameResources;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    public class GhostGroup : IGhostGroup
    {
        private HashSet<Ghost> _ghosts;

        /// <summary>
        /// Duplicate ghosts in the input collapse to one entry. An empty input gives a group whose
        /// coordinate and transport members throw, because First() has no element to return.
        /// </summary>
        public GhostGroup(ICollection<Ghost> ghosts)
        {
            _ghosts = new HashSet<Ghost>(ghosts);
        }

        public ICollection<Ghost> ghosts
        {
            get { return _ghosts.AsReadOnly(); }
        }

        public Vector2 coordinates
        {
            // A HashSet has no defined order, so First() returns some member. That is enough here
            // because grouping only puts together ghosts that lie within a tiny distance of each
            // other.
            get { return _ghosts.First().coordinates; }
        }

        public Vector2 coordinatesAtCurrentTime
        {
            get { return _ghosts.First().coordinatesAtCurrentTime; }
        }

        public int numGhosts
        {
            // Counts through the read-only wrapper, so the result is the number of distinct
            // ghosts.
            get { return ghosts.Count; }
        }

        public Sprite transportImageAtCurrentTime
        {
            get
            {
                string transportType = _ghosts.First().transportTypeAtCurrentTime;
                // A null or empty transport type gives a null sprite, and GhostView then hides the
                // marker.
                return (!string.IsNullOrEmpty(transportType)) ? assetData.IconForTransport(transportType) : null;
            }
        }

        public bool hasLocalPlayer
        {
            get
            {
                // Stops at the first member that is the local player. An empty group returns
                // false.
                foreach (Ghost ghost in ghosts)
                {
                    if (ghost.isLocalPlayer)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool hasSavedOffline
        {
            get
            {
                foreach (Ghost ghost in ghosts)
                {
                    if (ghost.savedOffline)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool ContainsGhost(Ghost ghost)
        {
            return _ghosts.Contains(ghost);
        }

        public bool ContainsExactly(IEnumerable<Ghost> ghosts)
        {
            // SetEquals ignores order and duplicates in the argument, so [A, B, A] matches a group
            // holding {A, B}.
            return _ghosts.SetEquals(ghosts);
        }

        public ICollection<IJourneyInfo> journeysOnRoutes
        {
            get
            {
                // The union removes repeats, so a journey shared by two ghosts appears once. A new
                // set is built on every read.
                HashSet<IJourneyInfo> journeysSet = new HashSet<IJourneyInfo>();
                foreach (Ghost ghost in ghosts)
                {
                    journeysSet.UnionWith(ghost.journeysOnRoute);
                }
                return journeysSet;
            }
        }

        static IAssetData assetData
        {
            get { return GameResources.Static.assetData; }
        }
    }
}
