/*
 * Declares IGameData, the root through which the clock, money, markets, cities, journeys, items,
 * randomness, multiplayer and clue generation are reached, and IGameRandom, the seeded random
 * source. Loading state is exposed as a flag plus a Task from U3D.Threading.Tasks rather than
 * System.Threading.Tasks.
 */
using Game.Conversation;
using Weekday = GameData.Constants.Weekday;
using GameData.Journeys;
using GameData.Multiplayer;
using GameResources;
using GameResources.Conversation;
using GameResources.Facts;
using GameResources.Items;
using GameResources.MapData;
using GameViews.Globe;
using System;
using System.Collections.Generic;
using U3D.Threading.Tasks;
using UnityEngine;

namespace GameData {

	public interface IGameData {

		bool hasFinishedLoading { get; }
		Task asyncLoadTask { get; }

		void Reset ();

		IMutableClock clock { get; }
		IMutableMoney money { get; }
		IMarkets markets { get; }
		ICities cities { get; }
		IJourneyData journeyData { get; }
		IItems items { get; }
		IGameRandom random { get; }
		IMultiplayerData multiplayerData { get; } 
		IClueGeneration clueGeneration { get; }

		/// <summary>
		/// Day numbers convert to weekdays here; DayNumberForRelativeWeekday takes a start day, a
		/// target weekday and an offset in whole weeks.
		/// </summary>
		Weekday DayOfWeekFromDayNumber(int dayNumber);
		int DayNumberForRelativeWeekday (int startDayNumber, Weekday desiredWeekday, int numWeeksOffset);

		IVersionNumber appVersionNumber {get;}

		IGameResources resources { get; }
	}

	/// <summary>
	/// The Tweak and combination methods each take a seed string alongside the numeric seed index.
	/// The PickViable overloads take no seed string, only a collection, an optional rule and an
	/// expected number of rejections.
	/// </summary>
	public interface IGameRandom {

		int debugFixedSeedIndex { get; set; }
		int seedIndex { get; set; }  //current index
		int maximumNumberOfSeeds { get; }
		void StartNewSeed ();
		float tweakSeed { get; }
		string currentSeedString { get; }

		float TweakValueForString (string sourceString);
		int TweakIndexForArrayWithSeedString (int numElementsInArray, string seedString);
		T TweakElementFromArrayWithSeedString<T>(IList<T> array, string seedString);
		IList<T> CreateBooleanCombinationFromArrayWithSeed<T> (IList<T> sourceArray, int numElementsToChoose, string seedString);

		T PickViableElementFromArray<T>(ICollection<T> inputElements, float expectedNumberOfRejections);
		T PickViableElementFromArray<T>(ICollection<T> inputElements, Func <T, bool> includeRule, float expectedNumberOfRejections);
		U PickViableElementFromArray<T, U>(ICollection<T> inputElements, Func <T, U> rule, float expectedNumberOfRejections);
	}
}
