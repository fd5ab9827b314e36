/*
 * A city passed mid-journey, with its day, hour and surface distance.
 */
namespace GameResources.MapData
{
	public interface IViaCityInfo {
		ICityInfo viaCity { get;}
		int onDay {get;}
		int hourOfDay {get;}
		float surfaceDistance { get; }
	}

}
