/*
 * Cost and extra capacity of the extra luggage offered on a journey.
 */
namespace GameResources.MapData
{
    using GameData;

    public interface IJourneyExtraLuggageInfo {
		MoneyValue cost { get; }
		int extraCapacity { get; }
	}

}
