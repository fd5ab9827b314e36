/*
 * Contract for finding globe cities by info, by name or by map location, for toggling their
 * display, and for reading them as name-keyed dictionaries.
 */
using System;
using System.Collections.Generic;
using GameData;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe {
	public interface ICityManager {
		IMutableCity GetCity(ICityInfo cityInfo);
		IMutableCity GetCityWithName(string name);
		IMutableCity FindCityAtLocation(Vector2 location);
		
		bool showCities { get; set; }

		IDictionary<string, ICity> cities { get; }
		IDictionary<string, IMutableCity> mutableCities { get; }
	}

	[Serializable] public class ICityManagerContainer : IUnifiedContainer<ICityManager> { }
}
