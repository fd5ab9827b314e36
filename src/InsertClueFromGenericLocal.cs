/*
 * Produces a line of story text: either an upper-case newspaper headline about the player's next
 * scheduled city, or a clue about a visible city from the game data's clue generator. The
 * isNewspaper and speakerName entries of the dictionary decide which one. The result can be saved
 * and restored through tokenOfData, and generatedText falls back to a random stock line when there
 * is neither a headline nor a clue.
 */
using System.Collections.Generic;
using Teltedor;
using Newtonsoft.Json.Linq;
using System;
using Game;

// Calls upon the Generic Ink clue system and fills in the returned clue into an Ink choice.

public class InsertClueFromGenericLocal : IStoryCustomContent {

	private GameData.Clues.Clue _generatedClue;
	private string _generatedText;

	public InsertClueFromGenericLocal() {}

	public InsertClueFromGenericLocal(Dictionary<string,object> userDictionary) {
		// A missing isNewspaper key counts as false. A present value that is not a bool makes the
		// cast throw.
		object isNewspaper = false;
		if (userDictionary.TryGetValue("isNewspaper", out isNewspaper) && (bool)isNewspaper) {
			_generatedText = GenerateNewsStory();
		} else {
			object speakerName;
			if (userDictionary.TryGetValue("speakerName", out speakerName)) {
				_generatedClue = GenerateClueWithSpeaker((string)speakerName);
			} else {
				_generatedClue = GenerateClueWithSpeaker(null);
			}
		}
	}

	public InsertClueFromGenericLocal(JToken data){
		tokenOfData = data;
	}

	public GameData.Clues.Clue generatedClue {
		get { return _generatedClue; }
	}

	public string generatedText {
		get { 
			if (_generatedText != null) {
				return _generatedText;
			}

			if (_generatedClue != null) {
				return _generatedClue.StatementInContext(GameData.Clues.Clue.ClueContextType.InGame);
			}

			string[] placeholders = new string[] {
				"travel can be bad for the soul.",
				"some people find conversations quite tiring.",
				"not everything you hear is always true.",
				"the weather in London had been poor.",
				"the World's Fair in Paris had been a roaring success!",
				"while we had been travelling, a bomb had gone off in Belgrade.",
				"I was quite behind on London fashions!",
				"some people can be most rude.",
				"not all jokes translate well..."
			};
			int placeholderIndex = Utils.Random.RandomInt(0, placeholders.Length);
			return " " + placeholders[placeholderIndex];
		}
	}
	/// <summary>
	/// Only the fields that are set are written into the token.
	/// </summary>
	public JToken tokenOfData {
		get {
			JObject token = new JObject();
			if (_generatedClue != null) {
				token["_generatedClue"] = _generatedClue.tokenOfData;
			}
			if (_generatedText != null) {
				token["generatedText"] = _generatedText;
			}
			return token;
		}
		set {
			_generatedClue = value.ChildAsObject<GameData.Clues.Clue>("_generatedClue");
			_generatedText = value.ChildAsObject<string>("generatedText");
		}
	}

	private string GenerateNewsStory () {
		Game.Player.IPlayer player = Game.Static.player;
		GameResources.MapData.ICityInfo upcomingCity = player.nextScheduledCity;

		string[] prefixes = new string[] {
			"in row over",
			"beleagured by",
			"tackling",
			"free from",
			"'importing'",
			"threatened by"
		};
		string[] suffixes = new string[] {
			"refugees",
			"telegraph lines",
			"copper shortage",
			"cattle influenza",
			"piracy increase",
			"gold prices"
		};

		string story = string.Format("{0} {1} {2}", upcomingCity.displayName, prefixes.GetRandomItem(), suffixes.GetRandomItem());
		// For example, a city displayed as Vienna could give "VIENNA TACKLING COPPER SHORTAGE".
		return story.ToUpper();
	}

	private GameData.Clues.Clue GenerateClueWithSpeaker (string speakerName) {
		GameData.IGameData data = GameData.Static.gameData;
		Game.Player.IPlayer player = Game.Static.player;

		// Cities go to the picker ordered relative to the player's next scheduled city. Each one
		// is turned into a clue using the clues the player already holds for it and the speaker,
		// and city-fact clues are mapped to null like a failed generation.
		var visibleCitiesOrdered = GameResources.MapData.MapUtils.OrderedCitiesFromListEastOfStartCity(data.cities.visibleCities, player.nextScheduledCity);

		GameData.Clues.Clue clue = data.random.PickViableElementFromArray(visibleCitiesOrdered, city => {
			var newClue = data.clueGeneration.ClueAboutCity(city, player.CluesForCity(city), speakerName);
			if (newClue != null && newClue.clueType != GameData.Clues.Clue.ClueType.CityFact) {
				return newClue;
			} else {
				return null;
			}
		}, 2.5f);

		// A null clue is still returned, and generatedText then falls back to a stock line.
		if (clue == null) {
			UnityEngine.Debug.Log("No proper clue found by generic clue system!");
		}
		
		return clue;
	}
}
