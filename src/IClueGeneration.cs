using System.Collections.Generic;

using Clue = GameData.Clues.Clue;
using ICityInfo = GameResources.MapData.ICityInfo;
using IJourneyInfo = GameResources.MapData.IJourneyInfo;

/// <summary>
/// Makes the clues that characters give about cities and journeys.
/// </summary>
public interface IClueGeneration {
	Clue ClueAboutCity(ICityInfo city, IList<Clue> preExistingClues, string speakerName);
	Clue ClueAboutJourney(IJourneyInfo journey, IList<Clue> preExistingClues, string speakerName);
	bool DoExistingCluesIncludeFact(IList<Clue> existingClues, string fact);
}
