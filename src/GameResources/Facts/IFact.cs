/*
 * A per-city fact that derives clues, given the clues already held.
 */
namespace GameResources.Facts
{
    using System.Collections.Generic;
    using global::GameResources.MapData;
    using GameData.Clues;
    
    public interface IFact {
		ICityInfo city { get; }
		IList<Clue> CluesBasedOnFact(IList<Clue> existingClues);
    }

}
