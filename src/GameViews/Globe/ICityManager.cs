using System;
using GameData;
using GameResources.MapData;
using UnityEngine;

namespace GameViews.Globe {
	/// <summary>
	/// Finds a city by name.
	/// </summary>
	public interface ICityManager {
		ICity GetCityWithName(string name);
	}

	/// <summary>
	/// Serializable, non-generic subclass so an ICityManager reference can be assigned in the
	/// inspector.
	/// </summary>
	[Serializable] public class ICityManagerContainer : Utils.IUnifiedContainer<ICityManager> { }
}
