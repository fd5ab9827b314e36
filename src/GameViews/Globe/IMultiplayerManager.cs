/*
 * Multiplayer layer state on the globe: visibility, breadcrumb trail, selected ghost and group,
 * previous route ghost, and a group lookup for a ghost.
 */
namespace GameViews.Globe
{
    using GameData.Multiplayer;

    public interface IMultiplayerManager {
        bool isShown { get; set; }
        bool showLocalPlayerIncidentBreadcrumbTrail { get; set; }
        Ghost selectedGhost { get; set; }
        IGhostGroup selectedGhostGroup { get; set; }
        IGhostGroup GetGhostGroupForGhost(Ghost ghost);
        Ghost previousRouteGhost { get; set; }
    }
}
