/*
 * Current ghost groups, with lookups for a ghost's group and for a group holding exactly the given
 * ghosts.
 */
namespace GameViews.Globe.Impl
{
	using System.Collections.Generic;
    using GameData.Multiplayer;

    public interface IGhostGrouping {
        IList<IGhostGroup> currentGroups { get; }
        IGhostGroup GetGroupForGhost(Ghost ghost);
        IGhostGroup FindGroupContainingExactly(IEnumerable<Ghost> ghosts);
	}
}
