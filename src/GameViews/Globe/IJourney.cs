/*
 * Read-only state of one journey on the globe: discovered and travelled distance, ghost and
 * selection flags, availability and projected-journey membership.
 */
namespace GameViews.Globe
{
    using GameResources.MapData;

    public interface IJourney {
		IJourneyInfo journeyInfo { get; }
		float discoveredDistance { get; }
		float travelledDistance { get; }
		bool isSelectedGhost { get; }
        bool isSelectedGhostGroup { get; }
        bool isGhost { get; }
		bool isAvailable { get; }
		bool isAvailableNow { get; }
		bool isSelectedJourney { get; }
		bool isPartOfProjectedJourney { get; }
	}
}
