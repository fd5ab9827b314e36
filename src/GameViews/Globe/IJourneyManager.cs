/*
 * Globe journeys keyed by IJourneyInfo, both as IJourney and as IJourneyMutable, with lookups by
 * name or info, plus the custom journey manager in both forms.
 */
namespace GameViews.Globe
{
    using System.Collections.Generic;
    using GameData.Journeys;
    using GameResources.MapData;

    public interface IJourneyManager {
		IJourney GetJourneyWithName(string name);
		IJourney GetJourney(IJourneyInfo journeyInfo);
		IDictionary<IJourneyInfo, IJourney> journeys { get; }
		IDictionary<IJourneyInfo, IJourneyMutable> mutableJourneys { get; }
		ICustomJourneyManager customJourneyManager { get; }
        ICustomJourneyManagerMutable customJourneyManagerMutable { get; set; }
    }
}
