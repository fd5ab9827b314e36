/*
 * Luggage slots, a limit on increases, and the extra-luggage offer.
 */
namespace GameResources.MapData
{
    public interface IJourneyLuggageInfo {
		int luggageSlots { get; }
		int maxIncreases { get; }
		IJourneyExtraLuggageInfo extraLuggage { get; }
		bool hasLimitedLuggage { get; }
	}
}
