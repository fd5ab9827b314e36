namespace GameViews.Globe
{
	using System.Collections.Generic;
	using GameResources.MapData;
	using UnityEngine;

	/// <summary>
	/// Finds city markers by info, name or position.
	/// </summary>
	public interface ICityManager {
		IMutableCity GetCity(ICityInfo cityInfo);
		IMutableCity GetCityWithName(string name);
		IMutableCity FindCityAtLocation(Vector2 location);
		
		bool showCities { get; set; }

		/// <summary>
		/// Read-only and mutable views of the same markers, keyed by city name.
		/// </summary>
		IDictionary<string, ICity> cities { get; }
		IDictionary<string, IMutableCity> mutableCities { get; }
	}
}
