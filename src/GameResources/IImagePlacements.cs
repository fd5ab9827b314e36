/*
 * Holds transport and landmark image placements, each as a name-keyed dictionary plus Has and Get
 * lookups; these are the same data types that IAssetData returns.
 */
using System.Collections;
using System.Collections.Generic;

namespace GameResources
{
	public interface IImagePlacements
	{
		IDictionary<string, TransportImageData> transportPlacements { get; }
		bool HasTransportPlacement (string name);
		TransportImageData GetTransportPlacement (string name);

		IDictionary<string, LandmarkImageData> landmarkPlacements { get; }
		bool HasLandmarkPlacement (string name);
		LandmarkImageData GetLandmarkPlacement (string name);
	}
}
