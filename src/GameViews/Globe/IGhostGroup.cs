/*
 * A group of multiplayer ghosts: members and their journeys, coordinates, current transport image,
 * local-player and offline-save flags, and tests for one ghost or an exact set.
 */
namespace GameViews.Globe
{
	using System.Collections.Generic;
    using GameData.Multiplayer;
    using GameResources.MapData;
	using UnityEngine;

    public interface IGhostGroup {
		ICollection<Ghost> ghosts { get; }
		ICollection<IJourneyInfo> journeysOnRoutes { get; }
		Vector2 coordinates { get; }
		Vector2 coordinatesAtCurrentTime { get; }
		int numGhosts { get; }
        Sprite transportImageAtCurrentTime { get; }
        bool hasLocalPlayer { get; }
        bool hasSavedOffline { get; }
        bool ContainsGhost(Ghost ghost);
        bool ContainsExactly(IEnumerable<Ghost> ghosts);
    }
}
