/*
 * Transport size enum, plus -1 as an invalid hour-of-day marker.
 */
namespace GameResources.MapData 
{
	public enum TransportSize {
		Small,
		Normal,
		Huge
	}

	enum InvalidHourOfDay {
		Value = -1
	}
}
