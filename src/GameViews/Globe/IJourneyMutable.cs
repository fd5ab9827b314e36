/*
 * Settable form of IJourney: each property is redeclared with new and a setter, so holders of
 * IJourneyMutable can change what IJourney exposes.
 */
namespace GameViews.Globe
{
	public interface IJourneyMutable:IJourney {
		new float discoveredDistance { get; set; }
		new float travelledDistance { get; set;}
		new bool isSelectedGhost { get; set; }
        new bool isSelectedGhostGroup { get; set; }
        new bool isGhost { get; set; }
		new bool isAvailable { get; set; }
		new bool isAvailableNow { get; set; }
		new bool isSelectedJourney { get; set; }
		new bool isPartOfProjectedJourney { get; set; }
	}
}
