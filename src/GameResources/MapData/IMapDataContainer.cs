/*
 * Serializable concrete container for IMapData that adds only a parameterless constructor.
 */
using System;

namespace GameResources.MapData {
    [Serializable]
    public class IMapDataContainer : IUnifiedContainer<IMapData> {
		public IMapDataContainer() {}
	}
}
