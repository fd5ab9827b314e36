/*
 * Spawns GlobeIncidentView markers on a countdown and destroys them once they report finished.
 * Once the clock passes day 1, Update keeps the countdown running while the player is logged in to
 * multiplayer and incidents are enabled. When it reaches zero, Update picks an incident,
 * instantiates a view under the UI canvas and restarts the countdown. Picks come from a shuffled
 * list of remote incidents, or, when a breadcrumb trail is shown, from stepping through the local
 * player's or the selected ghost's incident history. A candidate too close to incidents already on
 * screen, to the player or to the player's destination cities is rejected.
 */
using System.Collections.Generic;
using Game;
using Game.Player;
using GameData;
using GameData.Multiplayer;
using UnityEngine;
using Maths = Utils.Maths;
using IGame = Game.IGame;
using Time = Utils.Time;
using Random = Utils.Random;

namespace GameViews.Globe.Impl
{
    public class IncidentDisplayTrigger : MonoBehaviour
    {
		// Public fields
		public GameObject uiCanvas;
		public Transform earthTransform;

		public GlobeIncidentView incidentViewPrefab;

		/// <summary>
		/// When true, the trail uses the local player's history even if a ghost is selected.
		/// </summary>
		public bool showLocalPlayerIncidentBreadcrumbTrail;

        /// <summary>
        /// Null means no countdown is running. Update starts one when the player is logged in, and
        /// clears it when logged out, when incidents are hidden, or while the clock's day count is
        /// 1 or less.
        /// </summary>
        private Time _incidentTimer;
		private bool _showIncidents = true;

		private IList<GlobeIncidentView> _currentIncidentViews = new List<GlobeIncidentView>();
		/// <summary>
		/// Position in the current trail list. Each pick advances it by RandomInt(5, 10), and it
		/// wraps back once it passes the end.
		/// </summary>
		private int _currIncidentBreadcrumbTrailShowIndex = 0;

        /// <summary>
        /// True when the local trail is forced on or when a ghost is selected.
        /// </summary>
        private bool showIncidentBreadcrumbTrail
        {
            get { return showLocalPlayerIncidentBreadcrumbTrail || selectedGhost != null; }
        }

	    public bool showIncidents
	    {
	        get { return _showIncidents; }
            set { _showIncidents = value; }
        }

		#region Unity life cycle

		private void Awake()
        {
        }
 
        private void Update()
		{
		    if (clock != null && clock.currentTime.days > 1)
		    {
		        // A new countdown starts only when none is running, so a countdown in progress is
		        // not reset each frame.
		        if (multiplayerData.isLoggedIn && isTimerRunning == false)
		        {
		            StartTimer();
		        }
		        if (multiplayerData.isLoggedIn == false)
		        {
		            ClearTimer();
		        }

		        if (showIncidents)
		        {
		            var timerCompleted = UpdateTimer(Time.deltaTime);
		            if (timerCompleted)
		            {
		                // ShowIncident may spawn nothing if no candidate passes, but the countdown
		                // restarts either way.
		                ShowIncident();
		                StartTimer();
		            }
		        }
		        else
		        {
		            ClearTimer();
		        }

		        // Finished views are pruned every frame past day 1, even while incidents are
		        // hidden.
		        UpdateCurrentIncidentViews();
		    }
		    else
		    {
		        ClearTimer();
		    }
        }

		#endregion

		// Private methods

		private void ClearTimer()
		{
            _incidentTimer = null;
		}

        private bool isTimerRunning
        {
            // The static object.Equals checks the reference for null without going through any ==
            // operator Time may define.
            get { return object.Equals(_incidentTimer, null) == false; }
        }

		private void StartTimer()
		{
		    _incidentTimer = timeUntilNextIncident;
		}

		private bool UpdateTimer(Time deltaTime)
		{
			if(_incidentTimer != null)
			{
				// Clamped at zero so a frame that overshoots still lands exactly on zero. For
				// example, 0.01 s left minus a 0.016 s frame gives -0.006, which becomes zero and
				// passes the equality test.
				_incidentTimer = Time.Max(_incidentTimer - deltaTime, Time.zero);
				if(_incidentTimer == Time.zero)
				{
                    // Cleared on completion, so the caller must call StartTimer again to schedule
                    // the next incident.
                    _incidentTimer = null;
					return true;
				}
			}
			return false;
		}

		private void ShowIncident() 
		{
			var descriptor = incidentToDisplay;
			if(descriptor != null)
		    {
		        // The new view gets its earth transform and incident here, before its own Start
		        // runs and reads them.
		        var incidentView = Instantiate(incidentViewPrefab);
		        incidentView.transform.SetParentKeepingLocalTransform(uiCanvas.transform);
                incidentView.earthTransform = earthTransform;
                incidentView.incident = descriptor;
				_currentIncidentViews.Add(incidentView);
		    }
		}

	    private IList<IIncident> breadcrumbTrailIncidents
		{
			get
			{
				IList<IIncident> result;
				// A selected ghost's incidents are used only when the local trail isn't forced on;
				// otherwise the local player's history is used.
				if (selectedGhost != null && !showLocalPlayerIncidentBreadcrumbTrail)
				{
					result = selectedGhost.incidents;
				}
				else
				{
					result = currentPlaythroughIncidents;
				}
				return result;
			}
		}

	    private Time timeUntilNextIncident
	    {
	        get
	        {
	            Time timeInterval;
				// In trail mode the intervals are fixed. The interval is 250 ms while the index is
				// still inside the list or the list is null. It is 7 s once the index has run past
				// the end, which gives a pause before the trail loops.
				if(showIncidentBreadcrumbTrail)
				{
					var numCurrPlaythroughIncidents = breadcrumbTrailIncidents?.Count ?? 0;
					if (breadcrumbTrailIncidents == null || _currIncidentBreadcrumbTrailShowIndex < numCurrPlaythroughIncidents)
					{
						timeInterval = kBreadcrumbTrailBurstRate;
					}
					else
					{
						timeInterval = kBreadcrumtTrailLongInterval;
					}
				}
				else
				{
					// Outside trail mode, with probability 0.55 the next interval is a random
					// point between 250 ms and 1 s; otherwise it falls between 3 s and 7 s.
					if (Random.RandomFloat() < kProbabilityOfContinuingBurst)
					{
						timeInterval = Time.Lerp(kBurstIntervalRange[0], kBurstIntervalRange[1], Random.RandomFloat());
					} 
					else
					{
						timeInterval = Time.Lerp(kLongIntervalRange[0], kLongIntervalRange[1], Random.RandomFloat());
					}
				}
				return timeInterval;
	        }
	    }

		/// <summary>
		/// Positions a new incident must stay clear of: every incident on screen, the local player,
		/// and each city the player can travel to next.
		/// </summary>
		private IEnumerable<Vector2> coordinatesToAvoidForIncidents
		{
			get
			{
			    IList<Vector2> result = new List<Vector2>();
				foreach(var incidentView in _currentIncidentViews)
				{
				    result.Add(incidentView.incident.coordinates);
				}
				
				IPlayer player = Game.Static.player;
				if (player != null)
				{
                    result.Add(player.coordinates);
				    foreach (var city in player.availableDestinationCities)
				    {
				        result.Add(city.location);
				    }
				}
			    return result;
			}
		}

		private IIncident incidentToDisplay
		{
			get
			{
			    IEnumerable<Vector2> coordsToAvoid = coordinatesToAvoidForIncidents;
				// Squared so it compares with sqrMagnitude; a candidate within 0.02 coordinate
				// units of any avoided point is rejected.
				float minDistForIncidents = Maths.Square(0.02f);
			    IList<IIncident> incidents = multiplayerData.remoteIncidents;
				// Shuffled before picking so the remote-mode attempts below try a varying set of
				// incidents from one call to the next.
				incidents.Shuffle();
			    IIncident result = null;
                int maxAttempts = 5;
			    // Up to five attempts, with index running from 0 to 4. The loop stops at the first
			    // candidate that passes the distance test.
			    for(int i = maxAttempts; result == null && i > 0; --i)
			    {
					IIncident incidentCandidate = null;
			        int index = maxAttempts - i;

					if (showIncidentBreadcrumbTrail)
					{
						var trailIncidents = breadcrumbTrailIncidents;
						// The check index < Count limits attempts to the list size; for example, a
						// trail of 2 incidents allows only attempts 0 and 1.
						if(trailIncidents != null && index < trailIncidents.Count && trailIncidents.Count > 0)
						{
							if (_currIncidentBreadcrumbTrailShowIndex >= trailIncidents.Count)
							{
								// If we're at the end, we're doing re-runs. Loop back to start.
								if (index == 0)
								{
									// For example, with 12 trail incidents and the index at 15, it
									// wraps to 3. Only the first attempt wraps; a later attempt at
									// the end stops the loop.
									_currIncidentBreadcrumbTrailShowIndex = _currIncidentBreadcrumbTrailShowIndex % trailIncidents.Count;
								}
								else
								{
									// We should only ever need 1 attempt at most in this situation.
									break;
								}
							}
							incidentCandidate = trailIncidents[_currIncidentBreadcrumbTrailShowIndex];

							// Skip forward in time a bit
							{
							    // Each pick jumps ahead by a random step, so the trail shows a
							    // sample of the history rather than every entry. A candidate that
							    // is then rejected still moves the index.
							    _currIncidentBreadcrumbTrailShowIndex += Utils.Random.RandomInt(5, 10);
							}
						}
					}
					else
					{
						if(index < incidents.Count)
						{
							incidentCandidate = incidents[index];
						}
					}

			        if (incidentCandidate != null)
			        {
			            var itsCoordinates = incidentCandidate.coordinates;
			            bool isAtLeastThisDistanceFromPlayer = true;
			            foreach(var coord in coordsToAvoid)
			            {
			                if((coord - itsCoordinates).sqrMagnitude < minDistForIncidents)
			                {
			                    isAtLeastThisDistanceFromPlayer = false;
			                    break;
			                }
			            }

			            // A passing candidate sets result, which ends the loop. If every attempt
			            // fails, the property returns null and nothing is shown.
			            if (isAtLeastThisDistanceFromPlayer)
			            {
			                result = incidentCandidate;
			            }
			        }
			    }
                return result;
			}
		}

	    private IList<IIncident> currentPlaythroughIncidents
	    {
	        get { return player.historyOfIncidents; }
	    }

		/// <summary>
		/// Finished views are collected first and removed afterwards, because removing from a List
		/// while enumerating it throws.
		/// </summary>
		private void UpdateCurrentIncidentViews()
		{
			IList<GlobeIncidentView> viewsToRemove = new List<GlobeIncidentView>();
			foreach(var incident in _currentIncidentViews)
			{
				if(incident.isFinished)
				{
				    viewsToRemove.Add(incident);
				}
			}
			foreach(var incident in viewsToRemove)
			{
                UnityEngine.MonoBehaviour.Destroy(incident.gameObject);
				_currentIncidentViews.Remove(incident);
			}
		}

	    private static IMultiplayerData multiplayerData
	    {
	        get { return GameData.Static.multiplayerData; }
	    }

	    #region Private static helpers

		private static IPlayer player
		{
			get { return Game.Static.player; }
		}

		private static IClock clock
		{
			get { return GameData.Static.clock; }
		}

		private static IGame game
		{
			get { return Game.Static.game; }
		}

		private static GlobeController globeController
		{
			get { return game != null ? game.globeController : null; }
		}

        /// <summary>
        /// Null when there is no game or no globe controller.
        /// </summary>
        private static Ghost selectedGhost
        {
            get
            {
                return globeController != null ? globeController.selectedGhost : null;
            }
        }

	    #endregion

		// Private fields
        private const float kProbabilityOfContinuingBurst = 0.55f;
        /// <summary>
        /// Each range is a pair of values read by index 0 and 1 in timeUntilNextIncident as the low
        /// and high ends of a Lerp.
        /// </summary>
        private static readonly IList<Time> kBurstIntervalRange = new List<Time>
        {
            Time.ForMilliseconds(250), 
            Time.ForSeconds(1), 
        }.AsReadOnly();

        private static readonly IList<Time> kLongIntervalRange = new List<Time>
        {
            Time.ForSeconds(3), 
            Time.ForSeconds(7), 
        }.AsReadOnly();

        private static readonly Time kBreadcrumbTrailBurstRate = Time.ForMilliseconds(250);
        private static readonly Time kBreadcrumtTrailLongInterval = Time.ForSeconds(7);
    }
}
