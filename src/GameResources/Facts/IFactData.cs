/*
 * Asynchronously loaded fact store that looks up a city's fact and derives clues for that city,
 * given the clues already held.
 */
namespace GameResources.Facts
{
    using System.Collections.Generic;
    using global::GameResources.MapData;
    using U3D.Threading.Tasks;
    using GameData.Clues;

    public interface IFactData {

		bool hasFinishedLoading { get; }
		Task asyncLoadTask { get; }
        
        IFact FactForCity(ICityInfo city);

        IList<Clue> CluesBasedOnFactForCity(ICityInfo city, IList<Clue> existingClues);
    }

}
