/*
 * StoreWrapper records end-of-trip stats and achievements in the online store given by
 * Utils.Store.currentStore. Reads go straight to the store. Writes go straight to it when it is
 * initialised; a write that can't be made, or that the store reports as failed, is queued as a
 * pending change object. Update retries the queue about once a minute, and each queued change gets
 * at most three store calls before it is dropped. StoreWrapperHelper is found or lazily created
 * and initialises the store. It then runs a coroutine that waits for initialisation and sign-in
 * before starting asynchronous validation, whose result is held under a lock and read back through
 * StoreWrapper.validationResult.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class StoreWrapper : MonoBehaviour
{
    #region Public

    /// <summary>
    /// Incomplete is what the helper reports until the validation callback maps the store's own
    /// result onto Passed, Uncertain or Failed.
    /// </summary>
    public enum ValidationResult
    {
        Incomplete,
        Passed,
        Uncertain,
        Failed
    }

    public ValidationResult validationResult
    {
        // The first read may search the scene for a StoreWrapperHelper, or create one.
        get { return storeWrapperHelper.validationResult; }
    }
    
    // Initialises the store, which will kick off validation
    public void InitAndBeginValidation()
    {
        // The helper owns the validation coroutine, so the work is handed to it rather than done
        // on this component.
        storeWrapperHelper.InitAndBeginValidation();
    }

    public string userDisplayName
    {
        // This is null until the store is initialised, and it can still be null afterwards if
        // sign-in has not completed, so callers must handle a null name.
        get { return currentStore != null && currentStore.isInitialised ? currentStore.displayName : null; }
    }

    public void CompletedWorldwideTrip()
    {
        // With multiplayer uploads disabled, nothing is written or queued: no stats, no
        // achievements, no analytics screen.
        if (game.areMultiplayerUploadsDisabled) { return; }

        // didWin is a day-count test (80 days or fewer); no other win condition is checked here.
        bool playerWon = didWin;

        if (Strobotnik.GUA.Analytics.Instance != null)
        {
            Strobotnik.GUA.Analytics.changeScreen("CompletedGame");
        }

        // Counters like this one are only incremented when the current value can be read. If the
        // store is not initialised, GetStat returns false and the increment is skipped, not
        // queued. The min/max stats below instead fall back to writing this trip's value.
        string statCompletedTrips = "num_trips_completed";
        int numCompletedTrips;
        if (GetStat(statCompletedTrips, out numCompletedTrips))
        {
            int newValue = numCompletedTrips + 1;

            SetStat( statCompletedTrips, newValue );

            // Update the global stats too
            
            string statGlobalCompletedTrips = "global_" + statCompletedTrips;

            // The global_ stat gets the same value as the personal count: a count of 4 becomes 5,
            // and 5 is written to both names.
            SetStat(statGlobalCompletedTrips, newValue);
        }

        if (playerWon)
        {
            if (Strobotnik.GUA.Analytics.Instance != null)
            {
                Strobotnik.GUA.Analytics.changeScreen("WonGame");
            }

            string statWonTrips = "num_trips_won";
            int numWonTrips;
            if (GetStat(statWonTrips, out numWonTrips))
            {
                int newValue = numWonTrips + 1;

                SetStat(statWonTrips, newValue);

                // Update the global stats too

                string statGlobalWonTrips = "global_" + statWonTrips;

                SetStat(statGlobalWonTrips, newValue);
            }
        }

        // Worked example: 30000 pounds and 5000 debt on a winning trip gives 30000 - 5000 - 4000 +
        // 20000 = 41000. The same money on a losing trip gives 1000.
        int alteredFinalFinances = finalFinances;

        string statMinFinalFinances = "min_final_finances";
        int currentMinFinalFinances;
        if (GetStat(statMinFinalFinances, out currentMinFinalFinances))
        {
            currentMinFinalFinances = Mathf.Min(currentMinFinalFinances, alteredFinalFinances);

            SetStat(statMinFinalFinances, currentMinFinalFinances);
        }
        else
        {
            // When the stat can't be read, it is seeded with this trip's value. If the store is
            // not ready, that write is queued.
            SetStat(statMinFinalFinances, alteredFinalFinances);
        }

        string statMaxFinalFinances = "max_final_finances";
        int currentMaxFinalFinances;
        if (GetStat(statMaxFinalFinances, out currentMaxFinalFinances))
        {
            currentMaxFinalFinances = Mathf.Max(currentMaxFinalFinances, alteredFinalFinances);

            SetStat(statMaxFinalFinances, currentMaxFinalFinances);
        }
        else
        {
            SetStat(statMaxFinalFinances, alteredFinalFinances);
        }

        // This is the player's "debt" ink counter at the moment the trip ends.
        int debtToBank = debtToBankOnTrip;

        string statMinDebtToBank = "min_debt_to_bank_on_trip";
        int currentMinDebtToBank;
        if (GetStat(statMinDebtToBank, out currentMinDebtToBank))
        {
            currentMinDebtToBank = Mathf.Min(currentMinDebtToBank, debtToBank);
            
            SetStat(statMinDebtToBank, currentMinDebtToBank);
        }
        else
        {
            SetStat(statMinDebtToBank, debtToBank);
        }

        string statMaxDebtToBank = "max_debt_to_bank_on_trip";
        int currentMaxDebtToBank;
        if (GetStat(statMaxDebtToBank, out currentMaxDebtToBank))
        {
            currentMaxDebtToBank = Mathf.Max(currentMaxDebtToBank, debtToBank);
            
            SetStat(statMaxDebtToBank, currentMaxDebtToBank);
        }
        else
        {
            SetStat(statMaxDebtToBank, debtToBank);
        }

        string statTotalMoneyBorrowedFromBank = "total_money_borrowed_from_bank";
        int totalMoneyBorrowedFromBank;
        if (GetStat(statTotalMoneyBorrowedFromBank, out totalMoneyBorrowedFromBank))
        {
            // The running total adds only the debt left at the end of this trip.
            int newValue = totalMoneyBorrowedFromBank + debtToBank;

            SetStat(statTotalMoneyBorrowedFromBank, newValue);

            // Update the global stats too
            
            string statGlobalTotalMoneyBorrowedFromBank = "global_" + statTotalMoneyBorrowedFromBank;

            SetStat(statGlobalTotalMoneyBorrowedFromBank, newValue);
        }

        // This date-line-adjusted day number also drives every day-based achievement below.
        int numDaysForThisTrip = player.dayNumberAdjustedForDateLine;

        string statMinDaysForTrip = "min_number_of_days_for_trip";
        int minDaysForTrip;
        if (GetStat(statMinDaysForTrip, out minDaysForTrip))
        {
            minDaysForTrip = Mathf.Min(minDaysForTrip, numDaysForThisTrip);
            SetStat(statMinDaysForTrip, minDaysForTrip);
        }
        else
        {
            SetStat(statMinDaysForTrip, numDaysForThisTrip);
        }

        string statMaxDaysForTrip = "max_number_of_days_for_trip";
        int maxDaysForTrip;
        if (GetStat(statMaxDaysForTrip, out maxDaysForTrip))
        {
            maxDaysForTrip = Mathf.Max(maxDaysForTrip, numDaysForThisTrip);
            SetStat(statMaxDaysForTrip, maxDaysForTrip);
        }
        else
        {
            SetStat(statMaxDaysForTrip, numDaysForThisTrip);
        }

        string statTotalDaysTravelling = "total_num_days_travelling";
        int totalDaysTravelled;
        if (GetStat(statTotalDaysTravelling, out totalDaysTravelled))
        {
            int newValue = totalDaysTravelled + numDaysForThisTrip;
            SetStat( statTotalDaysTravelling, newValue );

            // Update the global stats too
            string statGlobalTotalDaysTravelling = "global_" + statTotalDaysTravelling;
            SetStat(statGlobalTotalDaysTravelling, newValue);
        }

        int numCitiesVisited = numVisitedCities;

        string statMinVisitedCities = "min_num_visited_cities";
        int minVisitedCities;
        if (GetStat(statMinVisitedCities, out minVisitedCities))
        {
            minVisitedCities = Mathf.Min(minVisitedCities, numCitiesVisited);
            SetStat(statMinVisitedCities, minVisitedCities);
        }
        else
        {
            SetStat(statMinVisitedCities, numCitiesVisited);
        }

        string statMaxVisitedCities = "max_num_visited_cities";
        int maxVisitedCities;
        if (GetStat(statMaxVisitedCities, out maxVisitedCities))
        {
            maxVisitedCities = Mathf.Max(maxVisitedCities, numCitiesVisited);
            SetStat(statMaxVisitedCities, maxVisitedCities);
        }
        else
        {
            SetStat(statMaxVisitedCities, numCitiesVisited);
        }

        string statTotalCitiesVisited = "total_num_visited_cities";
        int totalCitiesVisited;
        if (GetStat(statTotalCitiesVisited, out totalCitiesVisited))
        {
            int newValue = totalCitiesVisited + numCitiesVisited;
            SetStat( statTotalCitiesVisited, newValue );

            // Update the global stats too
            string statGlobalTotalCitiesVisited = "global_" + statTotalCitiesVisited;
            SetStat(statGlobalTotalCitiesVisited, newValue);
        }

        // The name is declared here but used twice: for the total update at 261 and for the moon
        // check at 320.
        string statTotalSurfaceDistanceTravelled = "total_distance_travelled";
        
        // The route's surface distance is converted to miles by GlobeMaths before any distance
        // stat is touched.
        float distance = surfaceDistanceInMiles;

        string statMinDistanceTravelled = "min_distance_travelled_on_trip";
        float minSurfaceDistanceTravelled;
        if (GetStat(statMinDistanceTravelled, out minSurfaceDistanceTravelled))
        {
            minSurfaceDistanceTravelled = Mathf.Min(minSurfaceDistanceTravelled, distance);
            SetStat(statMinDistanceTravelled, minSurfaceDistanceTravelled);
        }
        else
        {
            SetStat(statMinDistanceTravelled, distance);
        }

        string statMaxDistanceTravelled = "max_distance_travelled_on_trip";
        float maxSurfaceDistanceTravelled;
        if (GetStat(statMaxDistanceTravelled, out maxSurfaceDistanceTravelled))
        {
            maxSurfaceDistanceTravelled = Mathf.Max(maxSurfaceDistanceTravelled, distance);
            SetStat(statMaxDistanceTravelled, maxSurfaceDistanceTravelled);
        }
        else
        {
            SetStat(statMaxDistanceTravelled, distance);
        }

        float totalSurfaceDistanceTravelled;
        if (GetStat(statTotalSurfaceDistanceTravelled, out totalSurfaceDistanceTravelled))
        {
            float newValue = totalSurfaceDistanceTravelled + distance;
            
            SetStat(statTotalSurfaceDistanceTravelled, newValue);

            // Update the global stats too

            string statGlobalTotalDistanceTravelled = "global_" + statTotalSurfaceDistanceTravelled;
            SetStat(statGlobalTotalDistanceTravelled, newValue);
        }

        GiveAchievement( "completed_trip" );

        // not_used_bank needs zero debt at the end and a finish within 80 days.
        if (player.ValueOfInkCounter("debt") == 0 && player.dayNumberAdjustedForDateLine <= 80)
        {
            GiveAchievement( "not_used_bank" );
        }
        if (!player.usedAHotel)
        {
            GiveAchievement("not_used_hotel");
        }
        // These thresholds are cumulative. A 30-city trip earns both city achievements, and a
        // 45-day trip earns the 80, 70, 60 and 50 day ones but not the 40.
        if (player.numberOfCitiesVisited >= 20)
        {
            // visit 20 cities or more
            GiveAchievement( "20_cities_or_more" );
        }
        if (player.numberOfCitiesVisited >= 30)
        {
            // visit 30 cities or more
            GiveAchievement( "30_cities_or_more" );
        }
        // win in 80 days or less
        if (player.dayNumberAdjustedForDateLine <= 80)
        {
            GiveAchievement( "80_days_or_less" );
        }
        // win in 70 days or less
        if (player.dayNumberAdjustedForDateLine <= 70)
        {
            GiveAchievement( "70_days_or_less" );
        }
        // win in 60 days or less
        if (player.dayNumberAdjustedForDateLine <= 60)
        {
            GiveAchievement( "60_days_or_less" );
        }
        // win in 50 days or less
        if (player.dayNumberAdjustedForDateLine <= 50)
        {
            GiveAchievement( "50_days_or_less" );
        }
        // win in 40 days or less
        if (player.dayNumberAdjustedForDateLine <= 40)
        {
            GiveAchievement( "40_days_or_less" );
        }

        float distanceTravelled;
        // The total is read again after the write at 265. When the store accepted that write, the
        // value includes this trip, and 239000 miles or more earns the moon achievement. When the
        // read fails, the check is skipped.
        if (GetStat(statTotalSurfaceDistanceTravelled, out distanceTravelled))
        {
            const float kMileDistanceForTheMoon = 239000f;
            if (distanceTravelled >= kMileDistanceForTheMoon)
            {
                GiveAchievement( "distance_to_the_moon" );
            }
        }
    }
    
    public void ClearStatsAndAchievements()
    {
        // Unlike ResetStatsAndAchievements, this call is not limited to debug builds.
        currentStore.ResetStatsAndAchievements();
    }

    #endregion

    #region Trip Completion Stat Queries

    private int scoreForNumberOfDays
    {
        get { return player.dayNumberAdjustedForDateLine; } 
    }

    private int debtToBankOnTrip
    {
        get { return player.ValueOfInkCounter( "debt" ); }
    }

    private bool didWin
    {
        // Shared by CompletedWorldwideTrip and finalFinances, so a change to the 80-day limit
        // moves both the win stats and the ±20000 adjustment.
        get { return player.dayNumberAdjustedForDateLine <= 80; }
    }

    private int finalFinances
    {
        get
        {
            // The local copy shadows the static property, so the pounds read is taken from one
            // player reference.
            Game.Player.IPlayer player = StoreWrapper.player;

            int finale = (int)player.money.pounds - debtToBankOnTrip - 4000;

            if (didWin)
            {
                finale += 20000;
            }
            else
            {
                finale -= 20000;
            }

            return finale;
        }
    }
    
    private int numVisitedCities
    {
        get { return player.numberOfCitiesVisited; }
    }

    private float surfaceDistanceInMiles
    {
        // The route history's surface distance is handed to GlobeMaths for the mile conversion.
        get { return GlobeMaths.SurfaceDistanceInMiles(player.routeHistory.surfaceDistance); }
    }

    #endregion

    #region Achievements & Stats

    /// <summary>
    /// This returns true only when the store is ready, the lookup succeeds and the achievement is
    /// awarded; any other case gives false.
    /// </summary>
    public bool GetAchievement(string achievementName)
    {
        Utils.Store.IStore currentStore = StoreWrapper.currentStore;
        bool isAwarded;
        return currentStore != null && currentStore.isInitialised && currentStore.GetIfHasAchievement(achievementName, out isAwarded) && isAwarded;
    }

    /// <summary>
    /// If the store is not ready, or GiveAchievement returns false, a give request is queued for
    /// the Update retry loop.
    /// </summary>
    public void GiveAchievement(string achievementName)
    {
        Utils.Store.IStore currentStore = StoreWrapper.currentStore;
        if (!(currentStore != null && currentStore.isInitialised && currentStore.GiveAchievement(achievementName)))
        {
            _pendingStoreChanges.Add(new PendingAchievementStatChange(achievementName, true));
        }
    }

    /// <summary>
    /// Same fallback as GiveAchievement, but the queued change clears the achievement instead.
    /// </summary>
    public void ClearAchievement(string achievementName)
    {
        Utils.Store.IStore currentStore = StoreWrapper.currentStore;
        if (!(currentStore != null && currentStore.isInitialised && currentStore.ClearAchievement(achievementName)))
        {
            _pendingStoreChanges.Add(new PendingAchievementStatChange(achievementName, false));
        }
    }

    /// <summary>
    /// Reads are never queued. With no initialised store, this returns false with a value of 0, and
    /// callers use that false to choose their fallback.
    /// </summary>
    public bool GetStat(string statName, out int statValue)
    {
        Utils.Store.IStore currentStore = StoreWrapper.currentStore;
        if (currentStore != null && currentStore.isInitialised)
        {
            return currentStore.GetStat(statName, out statValue);
        }
        else
        {
            statValue = 0;
            return false;
        }
    }

    /// <summary>
    /// Failed or impossible writes are queued with the value as it is now. A later retry writes
    /// that value, not a recomputed one.
    /// </summary>
    public void SetStat(string statName, int newValue)
    {
        Utils.Store.IStore currentStore = StoreWrapper.currentStore;
        if (!(currentStore != null && currentStore.isInitialised && currentStore.SetStat(statName, newValue)))
        {
            _pendingStoreChanges.Add(new PendingIntStatChange(statName, newValue));
        }
    }

    /// <summary>
    /// This is the float counterpart of the int GetStat, with the same false-and-zero result when
    /// the store is unavailable.
    /// </summary>
    public bool GetStat(string statName, out float statValue)
    {
        Utils.Store.IStore currentStore = StoreWrapper.currentStore;
        if (currentStore != null && currentStore.isInitialised)
        {
            return currentStore.GetStat(statName, out statValue);
        }
        else
        {
            statValue = 0f;
            return false;
        }
    }

    /// <summary>
    /// This is the float counterpart of the int SetStat and queues a PendingFloatStatChange on
    /// failure.
    /// </summary>
    public void SetStat(string statName, float newValue)
    {
        Utils.Store.IStore currentStore = StoreWrapper.currentStore;
        if (!(currentStore != null && currentStore.isInitialised && currentStore.SetStat(statName, newValue)))
        {
            _pendingStoreChanges.Add(new PendingFloatStatChange(statName, newValue));
        }
    }

    public void ResetStatsAndAchievements()
    {
        // In non-debug builds, this call does nothing.
        if (Debug.isDebugBuild)
        {
            currentStore.ResetStatsAndAchievements();
        }
    }

    #endregion

    #region Update
    /// <summary>
    /// The queue is only driven while this component is enabled and receiving Update.
    /// </summary>
    private void Update()
    {
        UploadAnyPendingChanges();
    }
    #endregion

    #region Upload Queueing

    /// <summary>
    /// This delay sets both the wait before the first retry pass and the gap between later passes.
    /// </summary>
    private static readonly Utils.Time kUploadRetryDelay = Utils.Time.ForMinutes(1);
    
    /// <summary>
    /// This is the number of store calls each queued change may make during retries; the first
    /// direct attempt in SetStat/GiveAchievement does not count toward it.
    /// </summary>
    private const int kMaxUploadAttempts = 3;

    /// <summary>
    /// ApplyChange returns true when the change is finished, whether applied or given up, and false
    /// when it should stay queued for the next pass.
    /// </summary>
    private interface IPendingStoreDataChange
    {
        bool ApplyChange();
    }

    private sealed class PendingIntStatChange : IPendingStoreDataChange
    {
        public PendingIntStatChange(string statName, int newValue)
        {
            _statName = statName;
            _newValue = newValue;
            _numUploadAttemptsLeft = kMaxUploadAttempts;
        }

        /// <summary>
        /// Trace: the counter starts at 3. Passes one to three decrement it to 2, 1 and 0 and call
        /// SetStat. The fourth pass takes it to -1 and returns true, so the change is dropped. A
        /// pass made while the store is not initialised spends no attempt.
        /// </summary>
        public bool ApplyChange()
        {
            Utils.Store.IStore currentStore = StoreWrapper.currentStore;
            if (currentStore != null && currentStore.isInitialised)
            {
                --_numUploadAttemptsLeft;
                if (_numUploadAttemptsLeft >= 0)
                {
                    return currentStore.SetStat(_statName, _newValue);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // If the store has been shutdown, not going to be able to upload this stat at all
                return false;
            }
        }

        private string _statName;
        private int _newValue;
        private int _numUploadAttemptsLeft;
    }

    private sealed class PendingFloatStatChange : IPendingStoreDataChange
    {
        public PendingFloatStatChange(string statName, float newValue)
        {
            _statName = statName;
            _newValue = newValue;
            _numUploadAttemptsLeft = kMaxUploadAttempts;
        }

        /// <summary>
        /// This follows the same attempt counting as PendingIntStatChange, writing a float stat.
        /// </summary>
        public bool ApplyChange()
        {
            Utils.Store.IStore currentStore = StoreWrapper.currentStore;
            if (currentStore != null && currentStore.isInitialised)
            {
                --_numUploadAttemptsLeft;
                if (_numUploadAttemptsLeft >= 0)
                {
                    return currentStore.SetStat(_statName, _newValue);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // If the store has been shutdown, not going to be able to upload this stat at all
                return false;
            }
        }

        private string _statName;
        private float _newValue;
        private int _numUploadAttemptsLeft;

    }

    private sealed class PendingAchievementStatChange : IPendingStoreDataChange
    {

        public PendingAchievementStatChange(string achievementName, bool newValue)
        {
            _achievementName = achievementName;
            _newValue = newValue;
            _numUploadAttemptsLeft = kMaxUploadAttempts;
        }

        /// <summary>
        /// This follows the same attempt counting as the stat changes; _newValue picks give (true)
        /// or clear (false).
        /// </summary>
        public bool ApplyChange()
        {
            Utils.Store.IStore currentStore = StoreWrapper.currentStore;
            if (currentStore != null && currentStore.isInitialised)
            {
                --_numUploadAttemptsLeft;
                if (_numUploadAttemptsLeft >= 0)
                {
                    return _newValue ? currentStore.GiveAchievement(_achievementName) : currentStore.ClearAchievement(_achievementName);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                // If the store has been shutdown, not going to be able to upload this stat at all
                return false;
            }
        }

        private string _achievementName;
        private bool _newValue;
        private int _numUploadAttemptsLeft;
    }


    /// <summary>
    /// The list is replaced wholesale after each retry pass by the changes that asked to stay.
    /// </summary>
    private IList<IPendingStoreDataChange> _pendingStoreChanges = new List<IPendingStoreDataChange>();
    /// <summary>
    /// The timer starts at the full delay, so the first retry comes a minute after changes begin
    /// waiting.
    /// </summary>
    private Utils.Time _uploadRetryTimer = kUploadRetryDelay;

    private void UploadAnyPendingChanges()
    {
        // The countdown only runs while the store is initialised and the queue is non-empty. It
        // uses unscaled time, so a zero timeScale does not stall retries.
        if (currentStore.isInitialised)
        {
            if (_pendingStoreChanges.Count > 0)
            {
                _uploadRetryTimer -= Utils.Time.unscaledDeltaTime;
                if (_uploadRetryTimer <= Utils.Time.zero)
                {
                    // Every queued change is tried once per pass, in order; those returning false
                    // are collected here to form the next queue.
                    IList<IPendingStoreDataChange> cullChangesNextRetry = new List<IPendingStoreDataChange>();
                    while (_pendingStoreChanges.Count > 0)
                    {
                        // Taking First and then RemoveAt(0) drains the list from the front until
                        // it is empty.
                        IPendingStoreDataChange pendingChange = _pendingStoreChanges.First();

                        if (!pendingChange.ApplyChange())
                        {
                            cullChangesNextRetry.Add(pendingChange);
                        }

                        _pendingStoreChanges.RemoveAt(0);
                    }
                    _pendingStoreChanges = cullChangesNextRetry;
                    _uploadRetryTimer = kUploadRetryDelay;
                }
            }
            else
            {
                // An empty queue keeps the timer at full, so a newly queued change always waits
                // the whole delay.
                _uploadRetryTimer = kUploadRetryDelay;
            }
        }
    }

    #endregion

    private static Game.IGame game { get { return Game.Static.game; } }
    /// <summary>
    /// This is null when there is no current game.
    /// </summary>
    private static Game.Player.IPlayer player { get { return game != null ? game.player : null; } }

    /// <summary>
    /// It is static so the nested pending-change classes can reach the store without an instance.
    /// </summary>
    private static Utils.Store.IStore currentStore { get { return StoreWrapperHelper.currentStore; } }
    private StoreWrapperHelper storeWrapperHelper
    {
        get
        {
            if (_storeWrapperHelper == null)
            {
                // The first helper found is reused. A new one is created only when none exists, on
                // a hidden GameObject that survives scene loads via DontDestroyOnLoad.
                StoreWrapperHelper[] storeWrapperHelpers = Utils.GameObject.FindAllComponentsWhichImplement<StoreWrapperHelper>();

                if (storeWrapperHelpers.Length > 0)
                {
                    _storeWrapperHelper = storeWrapperHelpers[0];
                }

                if (_storeWrapperHelper == null)
                {
                    GameObject gameObject = new GameObject();
                    gameObject.name = "StoreWrapperHelper";   // Give it a hint for the editor
                    DontDestroyOnLoad(gameObject);
                    gameObject.hideFlags = HideFlags.HideInHierarchy;
                    _storeWrapperHelper = gameObject.AddComponent<StoreWrapperHelper>();
                }
            }
            return _storeWrapperHelper;
        }
    }

    private StoreWrapperHelper _storeWrapperHelper;

}

/// <summary>
/// StoreWrapperHelper owns the store's lifecycle: it initialises the store, runs validation, and
/// shuts the store down when destroyed.
/// </summary>
public class StoreWrapperHelper : MonoBehaviour
{
    private StoreWrapper.ValidationResult _validationResult =  StoreWrapper.ValidationResult.Incomplete;
    
    /// <summary>
    /// Every read and write of the validation result goes through this lock, so the async
    /// validation callback and readers see a whole value.
    /// </summary>
    private object _validationResultLock = new object();
    public StoreWrapper.ValidationResult validationResult
    {
        get
        {
            // The Failed default is always overwritten inside the lock before it is returned.
            StoreWrapper.ValidationResult result = StoreWrapper.ValidationResult.Failed;
            lock (_validationResultLock)
            {
                result = _validationResult;
            }
            return result;
        }
        private set
        {
            lock (_validationResultLock)
            {
                _validationResult = value;
            }
        }
    }
    
    // Initialises the store, which will kick off validation
    public void InitAndBeginValidation()
    {
        Utils.Store.IStore currentStore = StoreWrapperHelper.currentStore;
        // After the store reports initialised, further calls do nothing, so no second validation
        // coroutine is started.
        if (!currentStore.isInitialised)
        {
            currentStore.Initialise();

            StartCoroutine(ValidateCoroutine());
        }
    }

    /// <summary>
    /// Cleanup if this object is destroyed
    /// </summary>
    void OnDestroy()
    {
        // Destroying the helper shuts the store down. Pending StoreWrapper changes then get false
        // from ApplyChange and stay queued.
        Shutdown();
    }

    /// <summary>
    /// Shutdown the store if not already shutdown
    /// </summary>
    public void Shutdown()
    {
        Utils.Store.IStore currentStore = StoreWrapperHelper.currentStore;
        if (currentStore.isInitialised)
        {
            currentStore.ShutDown();
        }
    }

    /// <summary>
    /// Both classes use this one source for the store instance.
    /// </summary>
    public static Utils.Store.IStore currentStore { get { return Utils.Store.currentStore; } }

    IEnumerator ValidateCoroutine()
    {
        // This polls once a second until initialisation completes, with no upper limit.
        while (!currentStore.isInitialised)
        {
            yield return new WaitForSeconds(1);
        }

        // After validation, we need to access the player's display name, but we
        // can't guarantee that the online store has signed in - so we
        // wait a certain number of check intervals for that to happen
        int numSigninChecks = 30;
        while (numSigninChecks > 0)
        {
            if (currentStore.displayName != null)
            {
                break;
            }

            --numSigninChecks;
            yield return new WaitForSeconds(1);
        }


        // Begin validation
        currentStore.ValidateAsync(OnValidationCheckFinished);
    }

    void OnValidationCheckFinished(Utils.Store.ValidationResult validationResult)
    {
        // Any store result not listed here leaves validationResult unchanged.
        switch (validationResult)
        {
            case Utils.Store.ValidationResult.Passed:
                this.validationResult = StoreWrapper.ValidationResult.Passed;
                break;
            case Utils.Store.ValidationResult.Uncertain:
                this.validationResult = StoreWrapper.ValidationResult.Uncertain;
                break;
            case Utils.Store.ValidationResult.Failed:
                this.validationResult = StoreWrapper.ValidationResult.Failed;
                break;
        }
    }
}
