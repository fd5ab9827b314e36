/*
 * Keeps the globe's city views in step with game state. Start calls UpdateCityVisibility once to
 * show only the cities in the game data's visible set. UpdateCities runs each frame and sets each
 * city's current-location, selected, clue and available-destination flags from the player.
 */
using System;
using GameData.Multiplayer;
using GameResources.MapData;
using GameViews.Globe;

using System.Collections.Generic;
using System.Linq;

namespace Game
{
    public partial class GlobeController
    {
        private ICityManager cityManager => globeView != null ? globeView.cityManager : null;

        /// <summary>
        /// Yields each city view from the city manager's name-keyed dictionary, or null when no
        /// city manager exists.
        /// </summary>
        private IEnumerable<IMutableCity> cities =>
            cityManager != null
                ? ConvertEnumerable.Create<IMutableCity, KeyValuePair<string, IMutableCity>>(
                    cityManager.mutableCities,
                    pair => (pair.Value))
                : null;

        private void UpdateCityVisibilities()
        {
            UpdateCityVisibility();
        }

        private void UpdateCities()
        {
            if (player != null)
            {
                if (cities != null)
                {
                    // The destination set is fetched only while highlighting is on; otherwise it
                    // stays null and UpdateCityDot never reads it.
                    var availableDestinations = highlightAvailableDestinationCities
                        ? player.availableDestinationCities
                        : null;

                    if (cities != null)
                    {
                        foreach (var currCity in cities)
                        {
                            UpdateCityDot(currCity, availableDestinations);
                        }
                    }
                }
            }
        }

        private void UpdateCityVisibility()
        {
            // Shows exactly the cities in the game data's visible set and hides all others.
            var visible = gameData.cities.visibleCities;

            foreach (var currCity in cities)
            {
                var cityInfo = currCity.cityInfo;
                bool shouldShow = visible.Contains(cityInfo);
                currCity.showCity = shouldShow;
            }
        }

        private void UpdateCityDot(IMutableCity currCity, ICollection<ICityInfo> availableDestinations)
        {
            // The assignment inside the test records whether this is the player's current city.
            // Only other cities take their selected flag from selectedCity here, because the
            // selectedCity setter manages the current city's flag.
            if (!(currCity.isCurrentLocation = player.currentCity == currCity.cityInfo))
            {
                var isSelected = game.globeController.selectedCity != null &&
                                 game.globeController.selectedCity.cityInfo == currCity.cityInfo;
                currCity.isSelected = isSelected;
            }

            currCity.hasClue = player.HaveClueAboutCity(currCity.cityInfo);

            // The && short-circuits when highlighting is off, which keeps the possibly null
            // destination set from being read.
            currCity.isAvailableDestination = highlightAvailableDestinationCities &&
                                              availableDestinations.Contains(currCity.cityInfo);
        }
    }
}
