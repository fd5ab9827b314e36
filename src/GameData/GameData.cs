/*
 * Holds the game's shared data hub: a persistent MonoBehaviour that registers itself as the static
 * instance when enabled and exposes everything through IGameData. It gathers the clock, money,
 * markets, cities, journeys, items, random, clue, version, multiplayer and resource components
 * from its own GameObject and from two named children. Constants gathers calendar, event-name,
 * item and time-rate values, plus the weekday arithmetic that the day-number helpers build on.
 * GameDataLoadFinished joins the map, fact, conversation and market loading tasks into one task,
 * and blocks on it in synchronous mode. GameDataLoadedCheck, when no GameData exists yet, turns on
 * synchronous loading and additively loads the GameData scene.
 */
using GameResources.Facts;
using GameResources.Items;
using GameResources.MapData;
using Game.Player;
using GameData.Journeys;
using GameData.Multiplayer;
using Game;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace GameData
{
    public static class Constants
    {
        /// <summary>
        /// Underlying values run from 0 (Sunday) to 6 (Saturday); the arithmetic below casts to and
        /// from int and relies on this order.
        /// </summary>
        public enum Weekday
        {
            Sunday,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday
        }
        
        //Event names
        public const string kEvent_ClockDayChanged = "ClockDayChanged";
        public const string kEvent_ClockHourChanged = "ClockHourChanged";
        public const string kEvent_ClockHourPassed = "ClockHourPassed";
        public const string kEvent_ClockMinuteChanged = "ClockMinuteChanged";
        public const string kEvent_ClockFinishedTimeCommandOnLayer = "ClockFinishedTimeCommandOnLayer";

        // The maximum number of seeds available for RandomNumberGenerator objects.
        public const int kMaximumNumberOfSeeds = 8;
        
        /// <summary>
        /// Counted from the Weekday enum, so it is 7 and follows any change to the enum.
        /// </summary>
        public static readonly int daysPerWeek = Enum.GetNames(typeof (Constants.Weekday)).Length;
        public static Constants.Weekday firstDayWeekday { get { return Constants.Weekday.Tuesday ; } }

        public const int kMaxItemRefreshTime = 10;
        public const int kMaxItemPower = 15;

        public const float kMultiplierForIncompleteSet = 0.9f;

        public const float kJonsMagicNumber = 0.479f;

	    /// <summary>
	    /// Adds offset to the weekday's index and wraps with modulo; for example Friday (5) plus 3
	    /// gives 8 % 7 = 1, which is Monday.
	    /// </summary>
	    public static Weekday OffsetWeekday(Weekday weekday, int offset)
	    {
            int day = (int)weekday;
            day += offset;
            day %= daysPerWeek;
            return (Weekday)(day);
	    }

        /// <summary>
        /// Counts days forward from currentWeekday to desiredWeekday. The raw difference can be
        /// negative, e.g. Friday to Monday gives 1 - 5 = -4, so Utils.Maths.Wrap brings it into the
        /// range bounded by 0 and daysPerWeek; the same weekday gives 0.
        /// </summary>
        public static int DaysBetweenWeekdays(Weekday currentWeekday, Weekday desiredWeekday)
        {
            return Utils.Maths.Wrap((int)desiredWeekday - (int)currentWeekday, 0, daysPerWeek);
        }

        public static readonly Utils.Time kSunriseTime = Utils.Time.ForHoursAndMinutes(6, 30);
        public static readonly Utils.Time kHotelOpeningTime = Utils.Time.ForHours(17);
        public static readonly Utils.Time kBankOpeningTime = Utils.Time.ForHours(11);
        public static readonly Utils.Time kBankClosingTime = Utils.Time.ForHours(15);
        public static readonly Utils.Time kMarketOpeningTime = Utils.Time.ForHours(7);
        public static readonly Utils.Time kMarketClosingTime = Utils.Time.ForHours(19);
        public static readonly Utils.Time kJourneyDefaultStoryTime = Utils.Time.ForHours(22);

        public static readonly int[] kItemHealthEffects = {4,20};
        
        public static class Time
        {
            // Time threshold at/above which the journey progress percentage should be displayed as minutes per day rather than just minutes
            public const float kTimeJourneyMinimumMinutesPerDayWithUI       =  2.0f;
            public const float kTimeJourneyMinimumMinutesPerDayWithoutUI    =  0.8f;

            public const float kTimeConversationTickMinutesPerDay = 18f;

            // Journey progression rates
            public static readonly IList<Utils.Time> kTimeJourneyToNextEventWithUI = Utils.List.CreateReadOnly(Utils.Time.ForSeconds(30), Utils.Time.ForSeconds(20));
            public static readonly IList<Utils.Time> kTimeJourneyToNextEventWithoutUI = Utils.List.CreateReadOnly(Utils.Time.ForSeconds(5),  Utils.Time.ForSeconds(3));

            public static readonly IList<Utils.Time> kTimeJourneyMinimumToNextEvent = Utils.List.CreateReadOnly(Utils.Time.ForSeconds(10),  Utils.Time.ForSeconds(3));
            public static readonly IList<Utils.Time> kTimeJourneyMinimumToNextEventWhenWaiting = Utils.List.CreateReadOnly(Utils.Time.ForSeconds(4), Utils.Time.ForSeconds(2));

            // Clock countdown rates
            public static readonly Utils.Time kMaximumRealTimeWhenPassingOneNight    = Utils.Time.ForSeconds(3.5f);
            /// <summary>
            /// Defined as 60% of the maximum, i.e. 2.1 seconds of real time, and follows the
            /// maximum if that changes.
            /// </summary>
            public static readonly Utils.Time kMinimumRealTimeWhenPassingOneNight    = kMaximumRealTimeWhenPassingOneNight * 0.6f;

            public const float kTimeSlowTickSecondsPerGameHour 		= 30;

            public const float kTimeNightSecondsPerGameHour 		= .35f;

            public const float kTimePreJourneySkipSecondsPerHour = 0.2f;

            public const float kTimeSlowSkipSecondsPerGameHour 		= 0.5f;

            public const float kTimeSuperFastSkipSecondsPerGameHour	= 0.03f;

            public const float kTimeStupidlyFastSkipSecondsPerGameHour = 0.001f;
            public const float kTimeSkipClockTapSecondsPerGameHour  = 0.15f;       // speed to skip time at when clock icon is tapped during journey

            public const float kTimeMarketTickSecondsPerGameHour 	= 15;
        }

	    public const string kEvent_GameRandomSeedIndexChanged = "GameRandomSeedIndexChanged";
	}


    public class GameData : MonoBehaviour, IGameData {
	    /// <summary>
	    /// Static slot for the active GameData; it is set in OnEnable and cleared in OnDisable, and
	    /// read by the instance property and by GameData.Static.
	    /// </summary>
	    private static WeakReference<GameData> _instance = new WeakReference<GameData>();
        
        public Game.IGameContainer _game;
        private IMutableClock _clock;
        private IMutableMoney _money;
        private IMarkets _markets;
        private ICities _cities;
	    private IJourneyData _journeys;
	    private IItems _items;
	    private IGameRandom _random;
	    private IMultiplayerData _multiplayerData;
	    private IClueGeneration _clueGeneration;
	    private IVersionNumber _appVersionNumber;
	    private GameDataLoadFinished _loadFinished;
	    private GameResources.IGameResources _resources;

        /// <summary>
        /// Null before any GameData has been enabled or after the registered one is disabled, so
        /// callers such as GameDataLoadedCheck test it to decide whether the data scene must be
        /// loaded.
        /// </summary>
        public static IGameData instance
        {
            get { return _instance.Target; }
        }

        /// <summary>
        /// False until OnEnable has found the GameDataLoadFinished component and its combined task
        /// has completed; the null check covers reads before enabling or after disabling.
        /// </summary>
        public bool hasFinishedLoading { get { return _loadFinished != null && _loadFinished.asyncLoadTask.IsCompleted; } }	
	    /// <summary>
	    /// Unlike hasFinishedLoading this has no null guard, so it needs the component to be
	    /// enabled.
	    /// </summary>
	    public U3D.Threading.Tasks.Task asyncLoadTask { get { return _loadFinished.asyncLoadTask; } }

        /// <summary>
        /// Resets only the clock and money; the other data components keep their state.
        /// </summary>
        public void Reset ()
        {
            clock.Reset ();
            money.Reset ();
        }

		/// <summary>
		/// player and story below go through this and return null while the container has no game
		/// result.
		/// </summary>
		public IGame game { get { return _game.Result; } }
		public IPlayer player { get { return game != null ? game.player : null; } }
		public Teltedor.Story story { get { return game != null ? game.story : null; } }
		public IMutableClock clock { get { return _clock; } }
		public IMutableMoney money { get { return _money; } }
		public IMarkets markets { get { return _markets; } }
		public ICities cities { get { return _cities; } }
		public IJourneyData journeyData { get { return _journeys; } }
		public IItems items { get { return _items; } }
		public IGameRandom random { get { return _random; } }
		public IMultiplayerData multiplayerData { get { return _multiplayerData; } }
		public IClueGeneration clueGeneration { get { return _clueGeneration; } }
		public IVersionNumber appVersionNumber { get { return _appVersionNumber; } }

		public GameResources.IGameResources resources { get { return _resources; } }

	    /// <summary>
	    /// Day number 0 is a Monday: the Monday index is added before wrapping by 7, so day 0 gives
	    /// 1 (Monday) and day 6 gives 7 % 7 = 0 (Sunday).
	    /// </summary>
	    public Constants.Weekday DayOfWeekFromDayNumber(int dayNumber)
	    {
            return (Constants.Weekday)((dayNumber + (int)Constants.Weekday.Monday) % 7);
	    }
        
        /// <summary>
        /// Jumps numWeeksOffset whole weeks from startDayNumber, then moves forward to the next
        /// desiredWeekday on or after that day. Example: start 10, Friday, 1 week gives 10 + 7 =
        /// 17, a Thursday ((17 + 1) % 7 = 4), one day short of Friday, so the result is 18.
        /// </summary>
        public int DayNumberForRelativeWeekday(int startDayNumber, Constants.Weekday desiredWeekday, int numWeeksOffset)
        {
            int offsetDayNumber = startDayNumber + (Constants.daysPerWeek * numWeeksOffset);
            Constants.Weekday offsetWeekday = DayOfWeekFromDayNumber(offsetDayNumber);
            return offsetDayNumber + (Constants.DaysBetweenWeekdays(offsetWeekday, desiredWeekday));
        }

	    #region Unity functions
        /// <summary>
        /// Survives scene loads and registers itself before collecting its parts. Most services
        /// come from components on this same GameObject; multiplayer data and game resources come
        /// from the children named Multiplayer and Resources, so both children must exist under
        /// those names.
        /// </summary>
        private void OnEnable ()
        {
            DontDestroyOnLoad(gameObject);
	        GameData._instance.Target = this;

			_clock          = this.GetComponentWhichImplements<IMutableClock>();
			_money          = this.GetComponentWhichImplements<IMutableMoney>();
			_markets        = this.GetComponentWhichImplements<IMarkets>();
			_cities         = this.GetComponentWhichImplements<ICities>();
            _journeys       = GetComponent<IJourneyData>();
            _items          = GetComponent<Items>();
            _random         = this.GetComponentWhichImplements<IGameRandom>();
            var multiplayer = gameObject.FindChildWithName("Multiplayer");
            _clueGeneration = this.GetComponentWhichImplements<IClueGeneration>();
            _appVersionNumber = this.GetComponentWhichImplements<IVersionNumber>();
            _multiplayerData = multiplayer.GetComponentWhichImplements<IMultiplayerData>();

	        var resources = gameObject.FindChildWithName("Resources");
			_resources      = resources.GetComponentWhichImplements<GameResources.IGameResources>();

			_loadFinished = this.GetComponent<GameDataLoadFinished>();
        }

        /// <summary>
        /// Clears the static slot only if it still points here, so disabling a second GameData
        /// leaves the active one registered; then it drops the cached component references.
        /// </summary>
        private void OnDisable ()
        {
            if(GameData._instance.Target == this)
                GameData._instance.Target = null;
            
			_clock = null;
			_money = null;
			_markets = null;
			_journeys = null;
            _items = null;
            _random = null;
            _multiplayerData = null;
            _appVersionNumber = null;

			_resources = null;

	        _loadFinished = null;
        }
	    
	    #endregion Unity functions
    }

	/// <summary>
	/// Joins the four loading tasks into one task, which GameData exposes through asyncLoadTask and
	/// hasFinishedLoading.
	/// </summary>
	public class GameDataLoadFinished : MonoBehaviour
	{
		private U3D.Threading.Tasks.Task _asyncLoadTask;

		public bool hasFinishedLoading { get { return _asyncLoadTask.IsCompleted; } }	
		public U3D.Threading.Tasks.Task asyncLoadTask { get { return _asyncLoadTask; } }

		/// <summary>
		/// Reads GameResources.instance and GameData.instance in Awake, so both must already be
		/// registered. In synchronous mode Wait blocks the main thread until all four loads have
		/// completed.
		/// </summary>
		void Awake()
		{
			_asyncLoadTask = U3D.Threading.Tasks.Task.WhenAll(
				gameResources.mapData.asyncLoadTask,
				gameResources.factData.asyncLoadTask,
				gameResources.conversationData.asyncLoadTask,
				gameData.markets.asyncLoadTask
			);

			if(Static.dataLoadMode == DataLoadMode.Synchronous)
			{
				_asyncLoadTask.Wait();
			}
		}

		static private GameResources.IGameResources gameResources { get { return GameResources.GameResources.instance; } }
		static private IGameData gameData { get { return GameData.instance; } }
	}
}

namespace Game
{
	public class GameDataLoadedCheck : MonoBehaviour
	{
		/// <summary>
		/// When no GameData is registered, synchronous loading is switched on before the GameData
		/// scene is loaded additively, so the GameDataLoadFinished in that scene sees the
		/// synchronous mode when it wakes and waits for its loads. When data already exists, this
		/// checker destroys its own GameObject.
		/// </summary>
		private void Awake()
		{
			if(GameData.Static.gameData == null)
			{
				GameData.Static.EnableSynchronousDataLoading();
				UnityEngine.SceneManagement.SceneManager.LoadScene("GameData", UnityEngine.SceneManagement.LoadSceneMode.Additive);
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}
}
