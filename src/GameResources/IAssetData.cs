/*
 * Looks up image placements, transport icons, gradient names and audioscapes by name; only
 * AudioscapeForCity takes an ICityInfo instead of a string.
 */
using UnityEngine;
using GameResources.MapData;

namespace GameResources
{
	public interface IAssetData
    {
		LandmarkImageData ImagePlacementForCity (string cityName);
		TransportImageData ImagePlacementForTransport (string transportName);
		Sprite IconForTransport (string transportName);
		string	GradientNameForCityOrRegion (string cityOrRegionName);
		IAudioscape AudioscapeForCity (ICityInfo city);
		IAudioscape AudioscapeForTransport (string transportName);
		IAudioscape AudioscapeWithName (string audioscapeName);
	}

}
