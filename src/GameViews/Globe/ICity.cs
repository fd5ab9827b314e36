/*
 * City markers on the globe: ICity exposes read-only display flags such as shown, selected,
 * hovered, current location, available destination and has clue, plus a CityState and its
 * GameObject. IMutableCity redeclares each of those flags and the state with a setter using new,
 * so code holding only ICity can read them, while code holding IMutableCity can change them.
 */
namespace GameViews.Globe
{
	using GameResources.MapData;
	using UnityEngine;

	public enum CityState {
		Normal,
		AvailableDestination,
		CurrentLocation,
		HasClue
	}

	public interface ICity {
		ICityInfo cityInfo { get; }
		bool showCity { get; }
		bool showName { get; }
		bool showCityImage { get; }
		bool isSelected { get; }
		bool isHovered { get; }
		bool isCurrentLocation { get; }
        bool isAvailableDestination { get; }
        bool hasClue { get; }
        bool isBeingDemonstrated { get; }
        CityState currentState { get; }
        GameObject GetGameObject();
    }
	public interface IMutableCity : ICity {
		new bool showCity { get; set; }
		new bool showName { get; set; }
		new bool showCityImage { get; set; }
		new bool isSelected { get; set; }
		new bool isHovered { get; set; }
		new bool isCurrentLocation { get; set; }
        new bool isAvailableDestination { get; set; }
        new bool hasClue { get; set; }
        new bool isBeingDemonstrated { get; set; }
        new CityState currentState { get; set; }
	}
}
