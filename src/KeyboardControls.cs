/*
 * Maps key presses to globe and menu actions, and ignores every key while the intro is showing.
 * Only one key is handled per frame, checked in the order Tab, left, right, Backspace, Escape,
 * Return. City cycling works on the player's available destination list. It is blocked while the
 * camera has a target object, or while the settings, market/luggage or departure view is open.
 * Backspace and Return act on the first open view in their checks, and otherwise fall back to
 * deselecting or acting on the globe's selected city.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Player;
using GameData;

public class KeyboardControls : MonoBehaviour {

	static private GameViews.IGameViews gameViews { get { return GameViews.Static.gameViews; } }
	static private IGameData gameData { get { return GameData.Static.gameData; } }
	static private Game.IGame game { get { return Game.Static.game; } }
	static private IPlayer player { get { return Game.Static.player; } }


	void Update ()
	{
		if (gameViews.introView != null)
		{
			if (gameViews.introView.isShown)
				return;
		}
		if (Input.GetKeyDown(KeyCode.Tab))
		{
			PressTab ();
		} 
		else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
		{
			PressLeft ();
		}
		else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
		{
			PressRight ();
		}
		else if (Input.GetKeyDown(KeyCode.Backspace))
		{
			PressBackspace ();
		}
		else if (Input.GetKeyDown(KeyCode.Escape))
		{
			PressEscape ();
		}
		else if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
		{
			PressReturn ();
		}
	}

	void PressLeft()
	{
		if (player.currentCity != null)
		{
			if (game.globeCameraControls.targetObject == null)
			{
				if (!gameViews.settingsView.isShown && !gameViews.marketAndLuggageView.isShown && !gameViews.departureView.isShown)
				{
					GetPreviousCity();
				}
			}
		}
	}

	void PressRight()
	{
		if (player.currentCity != null)
		{
			if (game.globeCameraControls.targetObject == null)
			{
				if (!gameViews.settingsView.isShown && !gameViews.marketAndLuggageView.isShown && !gameViews.departureView.isShown)
				{
					GetNextCity();
				}
			}
		}
	}

	void PressTab()
	{
		if (player.currentCity != null)
		{
			if (game.globeCameraControls.targetObject == null)
			{
				if (!gameViews.settingsView.isShown && !gameViews.marketAndLuggageView.isShown && !gameViews.departureView.isShown)
				{
					// Shift+Tab steps backwards and plain Tab steps forwards.
					if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					{
						GetPreviousCity();
					}
					else
					{
						GetNextCity();
					}
				}
			}
		}
	}

	void GetPreviousCity()
	{
		// With no available journeys, nothing is selected.
		if (!player.currentAvailableJourneys.IsEmpty())
		{
			int currentCityIndex = GetCurrentCityIndex();

			IList<GameResources.MapData.ICityInfo> availableDestinations = player.availableDestinationCities.ToList();

			// When no city is selected, the first destination is chosen instead of stepping.
			if (currentCityIndex == -1)
			{
				SelectCity(availableDestinations[0]);
			}
			else
			{
				SelectCity(availableDestinations.GetRepeating(currentCityIndex - 1));
			}
		}
	}

	void GetNextCity()
	{
		if (!player.currentAvailableJourneys.IsEmpty())
		{
			int currentCityIndex = GetCurrentCityIndex();

			IList<GameResources.MapData.ICityInfo> availableDestinations = player.availableDestinationCities.ToList();

			if (currentCityIndex == -1)
			{
				SelectCity(availableDestinations[0]);
			}
			else
			{
				SelectCity(availableDestinations.GetRepeating(currentCityIndex + 1));
			}
		}
	}

	int GetCurrentCityIndex ()
	{
		// -1 stands for no selected city, and callers treat it as "start from the first
		// destination".
		int index = -1;

		IList<GameResources.MapData.ICityInfo> availableDestinations = player.availableDestinationCities.ToList();

		if (game.globeController.selectedCity != null)
		{
			index = availableDestinations.FindIndex(game.globeController.selectedCity.cityInfo);
		}

		return index;
	}

	void PressBackspace ()
	{
		if (gameViews.settingsView.isShown)
		{
			gameViews.settingsView.PressBackKey ();
		}
		else if (gameViews.overviewView.isShown)
		{
			Debug.Log ("Enter Pressed: Overview Shown");
		}
		else if (gameViews.marketAndLuggageView.isShown)
		{
			gameViews.marketAndLuggageView.Hide ();
		}
		else if (gameViews.departureView.isShown)
		{
			gameViews.departureView.PressBackKey ();
		}
		else if (game.globeController.selectedCity != null)
		{
			Debug.Log (game.globeController.selectedCity);
			// Zooms out slightly, then deselects the city.
			DynamicEvent.Raise("Zoom", new Dictionary<string, object>
				{
					{ "zoom", -0.1f }
				});
			game.globeController.DeselectCity();
		}
	}

	void PressEscape ()
	{
		// Escape toggles the settings view, except while a full-screen question is shown.
		if (!gameViews.fullScreenQuestionView.isShown)
		{
			gameViews.settingsView.isShown = !gameViews.settingsView.isShown;
		}
	}

	void PressReturn ()
	{
		if (gameViews.settingsView.isShown)
		{
			gameViews.settingsView.PressEnterKey ();
		}
		else if (gameViews.overviewView.isShown)
		{
			Debug.Log ("Enter Pressed: Overview Shown");
		}
		else if (!gameViews.storyView.isShown)
		{
			if (gameViews.marketAndLuggageView.isShown)
			{
				Debug.Log ("Enter Pressed: Market/Lugagge Shown");
			}
			else if (gameViews.departureView.isShown)
			{
				gameViews.departureView.PressEnterKey ();
			}
			else if (game.globeController.selectedCity != null)
			{
				// Return on the player's own city selects it again. On another city, it opens the
				// departure view only if that journey can be taken now.
				if (game.globeController.selectedCity.cityInfo == player.currentCity)
				{
					SelectCity (player.currentCity);
				}
				else
				{
					var journey = player.CurrentAvailableJourneyFor(game.globeController.selectedCity.cityInfo);

					if (player.journeysAvailableToLeaveNow.Contains(journey))
					{
						game.gameController.ShowDepartureViewControllerForJourney (journey);
					}
				}
			}
			else if (game.globeController.selectedCity == null && player.currentCity != null)
			{
				SelectCity (player.currentCity);
			}
		}
	}

	void SelectCity (GameResources.MapData.ICityInfo cityInfo)
	{
		game.globeController.SelectCity (cityInfo);
	}
}
