/*
 * Loads the landmark and transport placement assets from their Resources folders once, in Awake,
 * into dictionaries keyed by name, and serves read-only views of them. Lookups go through those
 * views.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameResources
{
	public class ImagePlacements : MonoBehaviour, IImagePlacements
	{
		IDictionary<string, TransportImageData> _transportPlacements;
		IDictionary<string, LandmarkImageData> _landmarkPlacements;

		void Awake ()
		{
			_landmarkPlacements = Utils.Resource.LoadAll<LandmarkImageData>("Landmark Placements");
			_transportPlacements = Utils.Resource.LoadAll<TransportImageData>("Transport Placements");
		}


		public IDictionary<string, TransportImageData> transportPlacements {
			get {
				return _transportPlacements.AsReadOnly ();
			}
		}

		public bool HasTransportPlacement (string name)
		{
			return transportPlacements.ContainsKey (name);
		}

		public TransportImageData GetTransportPlacement (string name)
		{
			// This uses the indexer rather than GetOrDefault, unlike GetLandmarkPlacement, so call
			// HasTransportPlacement first for a name that may be absent.
			return transportPlacements [name];
		}

		public IDictionary<string, LandmarkImageData> landmarkPlacements 
		{
			get {
				return _landmarkPlacements.AsReadOnly ();
			}
		}

		public bool HasLandmarkPlacement (string name)
		{
			return landmarkPlacements.ContainsKey (name);	
		}

		public LandmarkImageData GetLandmarkPlacement (string name)
		{
			// A missing landmark name gets the dictionary default.
			return landmarkPlacements.GetOrDefault (name);
		}
	}
}
