/*
 * Debug console commands for the game. In debug builds the component registers its CommandHandler
 * methods with the Opencoding command system on Awake and unregisters them on OnDestroy. Each
 * command reaches the game, player, clock, story, store and map through static accessors that
 * resolve again on every call, so they follow the current game after a reload or restart. Most
 * commands also check Debug.isDebugBuild themselves. Commands that change exploration, position,
 * health or story variables first call DisaleMultiplayerUploads.
 */
using UnityEngine;

using Opencoding.CommandHandlerSystem;

using GameData;
using GameResources;
using UserData = Utils.UserData;

using Debug = UnityEngine.Debug;
using System;
using System.Collections.Generic;
using System.Linq;

public class GameDebugCommands : MonoBehaviour
{
    /// <summary>
    /// Builds a new list on every read from the values of mapData.cities, leaving out fake cities,
    /// and sorts it with the default string comparison. Callers that need the names more than once,
    /// like TeleportTo, keep one copy in a local.
    /// </summary>
    IList<string> teleportCityNames {
        get {
            List<string> names = new List<string>();
            foreach (GameResources.MapData.ICityInfo city in mapData.cities.Values) {
                if (!city.isFakeCity) {
                    names.Add(city.name);
                }
            }
            names.Sort();
            return names;
        }
    }

    /// <summary>
    /// These accessors resolve on each use. The ones built from game return null when there is no
    /// game; the rest return whatever their Static source holds.
    /// </summary>
    static Game.IGame game { get { return Game.Static.game; } }
    static Game.Player.IPlayer player { get { return Game.Static.player; } }
    static GameResources.MapData.IMapData mapData { get { return GameResources.Static.mapData; } }
    static Utils.Debug.Views.IDebugViewController debugViewController { get { return GameViews.Static.debugViewController; } }
    static IGameRandom gameRandom { get { return GameData.Static.random; } }
    static Teltedor.Story story { get { return game != null ? game.story : null; } }
    static IMutableClock clock { get { return GameData.Static.clock; } }
    static StoreWrapper store { get { return game != null ? game.store : null; } }
    static Game.GlobeController globeController { get { return game != null ? game.globeController : null; } }

// Game Reset
    [CommandHandler]
    public void ResetGame()
    {
        // UserData is cleared before the reload is requested, so the reload runs against the
        // cleared data with a reset random seed.
        if (Debug.isDebugBuild && game != null) {
            UserData.Reset();

            game.Reload(Game.ReloadFlags.ResetRandomSeed);
        }
    }

    [CommandHandler]
    public void ResetPlayerPrefs()
    {
        if (Debug.isDebugBuild) {
            PlayerPrefs.DeleteAll();
        }
    }

    [CommandHandler]
    public void RestartGame()
    {
        if (Debug.isDebugBuild && game != null) {
            game.Restart(Game.ReloadFlags.IncrementRandomSeed);
        }
    }

    [CommandHandler]
    public void RestartGameSkipIntro()
    {
        if (Debug.isDebugBuild && game != null) {
            // The flags are combined with a bitwise OR, so this restart both skips the prologue
            // and increments the random seed.
            game.Restart(Game.ReloadFlags.SkipPrologue | Game.ReloadFlags.IncrementRandomSeed);
        }
    }

    [CommandHandler]
    public void UseFixedGameSeedIndex(int seedIndex)
    {
        if (Debug.isDebugBuild) {
            // Only stores the index on the game random source; no reload or restart is started
            // here.
            gameRandom.debugFixedSeedIndex = seedIndex;
        }
    }

    [CommandHandler]
    public void Reload()
    {
        if (Debug.isDebugBuild) {
            game.Reload(0);
        }
    }

    [CommandHandler]
    public void SaveGame()
    {
        if (Debug.isDebugBuild) {
            game.Save();
        }
    }

    [CommandHandler]
    public void RevertToPreviousSave()
    {
        if (Debug.isDebugBuild && game != null) {
            // The save is reverted first and then the game reloads with no flags, so the running
            // game picks up the reverted save.
            game.RevertSave();
            game.Reload(0);
        }
    }

    /* End Game Reset */

    [CommandHandler]
    void InjectParseFeedbackSave(string saveRefId)
    {
        // A null or empty reference id is ignored.
        if (!string.IsNullOrEmpty(saveRefId)) {
            game.InjectFeedbackUploadedSave(saveRefId);
        }
    }

    [CommandHandler]
    void InjectParseFailedLoadSave(string saveRefId)
    {
        if (!string.IsNullOrEmpty(saveRefId)) {
            game.InjectFailedLoadUploadedSave(saveRefId);
        }
    }

    [CommandHandler]
    public void ListCities() {
        if (Debug.isDebugBuild) {
            string list = string.Join(",", teleportCityNames.ToArray());
        }
    }

    [CommandHandler]
    public void ExploreCity(string cityName)
    {
        if (Debug.isDebugBuild && player != null) {
            // List.Contains compares exactly, so only the correct spelling of a non-fake city is
            // accepted. For example, "paris" is rejected where "Paris" is listed, unlike
            // TeleportTo.
            if (teleportCityNames.Contains(cityName)) {
                DisaleMultiplayerUploads();
                // The collection is read, extended and assigned back, so the change passes through
                // the player's exploredCityNames setter.
                ICollection<string> exploredCityNames = player.exploredCityNames;
                exploredCityNames.Add(cityName);
                player.exploredCityNames = exploredCityNames;

                // When the explored city is the one the player is in, the story content is marked
                // seen and the PlayerExploredCurrentCity event is raised.
                if (player != null && player.currentCity != null && player.currentCity.name == cityName) {
                    player.storyContentSeenForExplore = true;
                    DynamicEvent.Raise("PlayerExploredCurrentCity");
                }
                // Runs after the explored set changes, so journeys made visible by it are revealed
                // at once.
                globeController.journeyRevealController.RevealVisibleJourneysImmediately();
            }
        }
    }

    [CommandHandler]
    public void ExploreCurrentCity()
    {
        // Uses the current city when there is one, otherwise the destination of the active
        // journey. With neither, nothing happens.
        if (Debug.isDebugBuild && player != null) {
            if (player.currentCity != null) {
                string cityName = player.currentCity.name;
                ExploreCity(cityName);
            }
            else if (player.activeJourney != null) {
                string cityName = player.activeJourney.destinationCity.name;
                ExploreCity(cityName);
            }
        }
    }

    [CommandHandler]
    public void ExploreAllCities()
    {
        if (Debug.isDebugBuild) {
            // Replaces the whole explored set with every non-fake city. ExploreCurrentCity then
            // handles the city the player stands in or is travelling to.
            player.exploredCityNames = teleportCityNames;
            ExploreCurrentCity();
            globeController.journeyRevealController.RevealVisibleJourneysImmediately();
        }
    }

    [CommandHandler]
    public void TeleportTo(string cityName)
    {
        if (Debug.isDebugBuild) {
            // Matches the input without regard to case and swaps in the listed spelling, so
            // "PARIS" becomes "Paris" before the lookup. Input with no match is looked up as
            // typed.
            if (string.IsNullOrEmpty(cityName) == false) {
                IList<string> cityNames = teleportCityNames;
                foreach (string name in cityNames) {
                    if (name.ToLower() == cityName.ToLower()) {
                        cityName = name;
                        break;
                    }
                }

                GameResources.MapData.ICityInfo city = mapData.cities.GetOrDefault(cityName);
                // A name that finds no city changes nothing.
                if (city != null) {
                    DisaleMultiplayerUploads();
                    game.player.TeleportPlayerTo(city);
                }
            }
        }
    }

    /* Start Time */
    [CommandHandler]
    public void PauseTime()
    {
        if (Debug.isDebugBuild) {
            // Pauses on the DebugPause layer. ResumeTime cancels only that layer's command.
            clock.PauseTime(ClockLayer.DebugPause);
        }
    }

    [CommandHandler]
    public void ResumeTime()
    {
        if (Debug.isDebugBuild) {
            clock.CancelTimeCommandForLayer(ClockLayer.DebugPause);
        }
    }

    [CommandHandler]
    public void SkipHour()
    {
        if (Debug.isDebugBuild) {
            player.TrySkipHour();
        }
    }

    [CommandHandler]
    public void SkipDay()
    {
        if (Debug.isDebugBuild) {
            // The target is the current time plus one day. Time is passed forward on the
            // ClockTapSkip layer, not set directly.
            clock.PassTimeUntilGameTime(clock.currentTime + Utils.Time.ForDays(1), 0.03f, ClockLayer.ClockTapSkip);
        }
    }

    [CommandHandler]
    public void SetDay(int day)
    {
        if (Debug.isDebugBuild) {
            // Sets an absolute time, not one relative to now. SetDay(3) makes the clock read
            // Utils.Time.ForDays(3) whatever the current day is.
            clock.currentTime = Utils.Time.ForDays(day);
        }
    }

    [CommandHandler]
    public void PassTimeToDay(int day)
    {
        if (Debug.isDebugBuild) {
            // Like SetDay, the target day is absolute, but time is passed up to it on the
            // ClockTapSkip layer.
            clock.PassTimeUntilGameTime(Utils.Time.ForDays(day), 0.001f, ClockLayer.ClockTapSkip);
        }
    }
    /* End Time */

    /* Start Health */
    [CommandHandler]
    public void RefillHealth()
    {
        if (Debug.isDebugBuild) {
            // Goes through SetHealth, so multiplayer uploads are disabled here as well.
            SetHealth(100);
        }
    }

    [CommandHandler]
    public void SetHealth(int health)
    {
        if (Debug.isDebugBuild) {
            DisaleMultiplayerUploads();
            player.health = health;
        }
    }
    /* End Health */

    /* Start Money */
    [CommandHandler]
    public void RefillMoney()
    {
        if (Debug.isDebugBuild) {
            // Sets the player's money to 4000 pounds through SetMoney, which converts it with
            // MoneyValue.ForPounds.
            SetMoney(4000);
        }
    }

    [CommandHandler]
    public void SetMoney(int pounds)
    {
        if (Debug.isDebugBuild) {
            player.SetMoney(GameData.MoneyValue.ForPounds(pounds));
        }
    }

    /* End Money */

    [CommandHandler]
    public void FastStory()
    {
        if (Debug.isDebugBuild) {
            GameViews.GameViews.instance.storyView.EnableDebugFastMode();
        }
    }

    /* Game Story Injection */
    [CommandHandler]
    public void SetStoryVariable(string variableName, string value)
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(variableName)) {
            // If the text parses as none of int, float or bool, no variable is set and uploads
            // stay enabled.
            object variableValue = VariableValueToObject(value);
            if (variableValue != null) {
                DisaleMultiplayerUploads();
                story.state.SetVariable(variableName, variableValue);
            }
        }
    }

    [CommandHandler]
    public void GetStoryVariable(string variableName)
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(variableName)) {
            object variableValue = story.state.GetVariable(variableName);
        }
    }

    [CommandHandler]
    public void SetGlobeGradient(string gradientName)
    {
        if (Debug.isDebugBuild) {
            // Only null is rejected here; an empty name is still passed on.
            if (gradientName != null) {
                Game.Static.game.globeController.ShowGradientNamed(gradientName, 0);
            }
        }
    }

    // end Story Config

    /* Start Store Commands */

    [CommandHandler]
    public void HasStoreAchievement(string achievementName)
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(achievementName)) {
            bool result = store.GetAchievement(achievementName);
        }
    }

    [CommandHandler]
    public void GiveStoreAchievement(string achievementName)
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(achievementName)) {
            store.GiveAchievement(achievementName);
        }
    }

    [CommandHandler]
    public void ClearStoreAchievement(string achievementName)
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(achievementName)) {
            store.ClearAchievement(achievementName);
        }
    }

    [CommandHandler]
    public void GetStoreStatInt(string statName)
    {
        if (!string.IsNullOrEmpty(statName)) {
            int intValue;
            // Which GetStat overload runs depends on the out variable's type; GetStoreStatFloat
            // uses the float one.
            bool result = store.GetStat(statName, out intValue);
        }
    }

    [CommandHandler]
    public void SetStoreStatInt(string statName, int value)
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(statName)) {
            store.SetStat(statName, value);
        }
    }

    [CommandHandler]
    public void GetStoreStatFloat(string statName)
    {
        if (!string.IsNullOrEmpty(statName)) {
            float floatValue;
            bool result = store.GetStat(statName, out floatValue);
        }
    }

    [CommandHandler]
    public void SetStoreStatFloat(string statName, float value)
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(statName)) {
            store.SetStat(statName, value);
        }
    }

    [CommandHandler]
    public void ClearStoreStatsAndAchievements()
    {
        if (Debug.isDebugBuild) {
            store.ClearStatsAndAchievements();
        }
    }

    /* End Store Commands */

    [CommandHandler]
    public void ShowDebugView(string viewName)
    {
        if (Debug.isDebugBuild) {
            debugViewController.ShowDebugView(viewName);
        }
    }

    [CommandHandler]
    public void HideDebugView()
    {
        if (Debug.isDebugBuild) {
            debugViewController.HideDebugView();
        }
    }

    [CommandHandler]
    public void RemoveUserDataEntry(string path)
    {
        // Removes only a path that exists.
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(path) && UserData.Exists(path)) {
            UserData.RemoveEntry(path);
        }
    }

    [CommandHandler]
    public void RemoveUserDataEntriesMatching(string pathRegex)
    {
        if (Debug.isDebugBuild && !string.IsNullOrEmpty(pathRegex)) {
            // The matching paths come back as an array before any removal, so removing entries
            // does not change the set being looped over.
            string[] paths = UserData.EntriesMatching(pathRegex);
            foreach (string path in paths) {
                UserData.RemoveEntry(path);
            }
        }
    }

    /// <summary>
    /// Tries int, then float, then bool, so the first type that parses wins. "5" gives int 5, "2.5"
    /// gives float 2.5, "true" gives bool true, and "abc" or null gives null. float.TryParse uses
    /// the current culture's number format.
    /// </summary>
    object VariableValueToObject(string value)
    {
        if (value != null) {
            int intValue;
            if (int.TryParse(value, out intValue)) {
                return intValue;
            }

            float floatValue;
            if (float.TryParse(value, out floatValue)) {
                return floatValue;
            }

            bool boolValue;
            if (bool.TryParse(value, out boolValue)) {
                return boolValue;
            }

            return null;
        }
        return null;
    }

    void DisaleMultiplayerUploads()
    {
        game.DisableMultiplayerUploads();
    }

    // Unity
    void Awake()
    {
        // Registration happens only in debug builds, so outside them the commands are not
        // registered.
        if (Debug.isDebugBuild) {
            CommandHandlers.RegisterCommandHandlers(this);
        }
    }

    void OnDestroy()
    {
        // Pairs with the registration in Awake so a destroyed component does not stay registered.
        if (Debug.isDebugBuild) {
            CommandHandlers.UnregisterCommandHandlers(this);
        }
    }
}
