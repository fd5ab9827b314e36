/*
 * Global lists of transport type and continent tags.
 */
namespace GameResources.MapData
{
	using System.Collections.ObjectModel;
	
	public interface ITags {
		ReadOnlyCollection<string> transportTypes { get; }
        ReadOnlyCollection<string> continents { get; }
    }
}
