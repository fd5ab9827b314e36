/*
 * Fetches other players' playthroughs, as Ghost objects, and their incidents through Parse cloud
 * functions. It converts the returned ParseObjects into game objects on the Unity main thread.
 * AsyncFetchPlaythroughsAndIncidents calls refreshFeed, converts the incidents first and then the
 * playthroughs, and joins both results before handing read-only lists to the caller. Converting
 * playthroughs also registers any custom journeys they contain with the globe view's custom
 * journey manager. Per-ghost incident loads call incidentsForPlaythrough and return a Task that
 * callers can poll until the handler has received its incidents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using Newtonsoft.Json.Linq;
using UnityEngine;
using GameData.Journeys;
using GameViews;
using GameResources.MapData;
using GameViews.Globe;

namespace GameData
{
	namespace Multiplayer
	{
		namespace Parse
		{
			public class MultiplayerDataProvider : MonoBehaviour
			{
				public bool isRefreshing
				{
					get {return _isRefreshing;}
					private set {_isRefreshing = value;}
				}
				
				public void Awake()
				{
				}
				
				public void OnDestroy()
				{
					StopCoroutine("AsyncLoadIncidentsForGhostsCoroutine");
					StopCoroutine("AsyncIncidentArrayFromParseObjectsCoroutine");
					// Teardown leaves isRefreshing false, whatever request may still be in flight.
					isRefreshing = false;
				}
				
				public void AsyncFetchPlaythroughsAndIncidents(int playthroughCount, int incidentCount, System.Action<IList<Ghost>, IList<IIncident>> resultHandler)
				{
					// Set false on the success and failure paths; after an exception it stays
					// true.
					isRefreshing = true;

					var clockTime = gameData.clock.currentTime;
					// Sent as whole minutes; a fractional value such as 125.7 becomes 125.
					int clockMinutes = (int) clockTime.minutes;
					int gameSeed = global::GameData.Static.random.seedIndex;
					// The keys are the parameter names that refreshFeed receives; the version
					// bounds are fixed here rather than taken from the game.
					var cloudFunctionparams = new Dictionary<string, object>
					{ 
						{"incidentLimit", incidentCount},
						{"playthroughLimit", playthroughCount},
						{"clockTime", clockMinutes},
						{"minVersion", 3},
						{"maxVersion", 5},
						{"gameSeed", gameSeed}
					};
					ParseCloud.CallFunctionAsync<IDictionary<string, object>>("refreshFeed", cloudFunctionparams).ContinueWith(parseResponse =>
					{
						try
						{
							if (!parseResponse.IsFaulted && parseResponse.Result != null)
							{
								var results = parseResponse.Result;
							
								var incidentResultSource = new U3D.Threading.Tasks.TaskCompletionSource<IList<IIncident>>();
								// TaskCompletionSources turn the callback-style converters into
								// tasks, so their results can be awaited together below.
								AsyncIncidentArrayFromParseObjects(ToParseObjectList(results["incidents"]), (incidentReadResults) =>
																	  									   {incidentResultSource.SetResult(incidentReadResults);});
								var playthroughResultSource = new U3D.Threading.Tasks.TaskCompletionSource<IList<Ghost>>();
								// Playthrough conversion starts only after incident conversion has
								// finished, so the two run one after another rather than
								// interleaved.
								incidentResultSource.Task.ContinueInMainThreadWith((task) =>
								                            		{
																		AsyncGhostArrayFromPlaythroughParseObjects(ToParseObjectList(results["playthroughs"]), (playthroughReadResults) =>
																											   {playthroughResultSource.SetResult(playthroughReadResults);});
								                                 	});
							
								U3D.Threading.Tasks.Task.WhenAll(new U3D.Threading.Tasks.Task[]{incidentResultSource.Task, playthroughResultSource.Task}).ContinueInMainThreadWith((task) =>
								                                          {
																			IList<IIncident> incidents = incidentResultSource.Task.Result;
																			IList<Ghost> playthroughs = playthroughResultSource.Task.Result;
																		  	// The handler runs on the main thread, and
																		  	// isRefreshing is cleared only after the handler has
																		  	// returned.
																		  	resultHandler(playthroughs.AsReadOnly(), incidents.AsReadOnly());
																			isRefreshing = false;
								                                      	  });
							}
							else
							{
								ParseHelpers.LogParseResponseErrors(parseResponse);
								// On failure the caller still receives the same callback, on the
								// main thread, with two empty read-only lists.
								U3D.Threading.Tasks.Task.RunInMainThread(() =>
								{
									resultHandler(new List<Ghost>().AsReadOnly(), new List<IIncident>().AsReadOnly());
									isRefreshing = false;
								});
							}
						}
						catch (System.Exception)
						{
						}
					});
				}
				
				private void AsyncLoadIncidentsForGhosts(IList<Ghost> playthroughs, System.Action resultHandler)
				{
					U3D.Threading.Tasks.Task.RunInMainThread(() =>
					{
						// Unity's overloaded equality makes a destroyed component compare equal to
						// null, so a continuation arriving after destruction does not start a
						// coroutine on it.
						if (this != null)
						{
							StartCoroutine(AsyncLoadIncidentsForGhostsCoroutine(playthroughs, resultHandler));
						}
					});
				}
				
				/// <summary>
				/// Loads are sequential: each ghost's fetch must finish before the next begins, so
				/// at most one request is outstanding.
				/// </summary>
				private IEnumerator AsyncLoadIncidentsForGhostsCoroutine(IList<Ghost> playthroughs, System.Action resultHandler)
				{
					foreach (Ghost currPlaythrough in playthroughs)
					{
						Task currLoadTask = LoadIncidentsForGhost(currPlaythrough);
						while (!currLoadTask.IsCompleted)
						{
							// Polls the task once per frame.
							yield return new WaitForEndOfFrame();
						}
					}
					resultHandler();
				}
				
				private Task LoadIncidentsForGhost(Ghost currPlaythrough)
				{
					return AsyncFetchIncidentsForGhost(currPlaythrough, (IList<IIncident> incidents) =>
					{
						if (incidents != null)
						{
							// Incidents are stored sorted by clockTime in ascending order; times
							// of 300, 45 and 120 minutes are stored as 45, 120, 300.
							currPlaythrough.incidents = incidents.OrderBy(incident => {return incident.clockTime;}).ToList().AsReadOnly();
						}
						else
						{
							currPlaythrough.incidents = null;
						}
					});
				}

				private IList<global::Parse.ParseObject> ToParseObjectList(object result)
				{
					// Cloud results arrive as untyped object lists; each element is cast to
					// ParseObject, and any element of another type throws InvalidCastException.
					IList<object> list = (IList<object>)result;
					return list.Select(obj => (global::Parse.ParseObject)obj).ToList();
				}
				
				public Task AsyncFetchIncidentsForGhost(Ghost ghost, System.Action<IList<IIncident>> resultHandler)
				{
					// A ghost without a playthrough id makes no request, returns null and never
					// invokes the handler.
					if (ghost.parsePlaythroughId != null)
					{
						var parseQuery = new Dictionary<string, object>
						{
							{"playthroughId", ghost.parsePlaythroughId}
						};

						// The bool carries no meaning; the task only signals that this fetch has
						// finished.
						var loadSource = new TaskCompletionSource<bool>();
						ParseCloud.CallFunctionAsync<IList<global::Parse.ParseObject>>("incidentsForPlaythrough", parseQuery).ContinueWith(parseResponse =>
						{
							try
							{
								if (!parseResponse.IsFaulted && parseResponse.Result != null)
								{
									IList<global::Parse.ParseObject> incidentObjects = parseResponse.Result;
									// The task completes only after the conversion coroutine has
									// delivered the incidents, so a finished task means the
									// handler has already run.
									AsyncIncidentArrayFromParseObjects(incidentObjects, (IList<IIncident> parsedResults)=>
																	  									  {resultHandler(parsedResults); loadSource.TrySetResult(true);});
								}
								else
								{
									ParseHelpers.LogParseResponseErrors(parseResponse);
									resultHandler(null);
									loadSource.TrySetResult(true);
								}
							}
							catch (System.Exception)
							{
								loadSource.TrySetResult(true);
							}
						});
						return loadSource.Task;
					}
					return null;
				}
				
				public void AsyncFetchGhostForPlaythroughId(string playthroughId, System.Action<Ghost> resultHandler)
				{
					// The object starts with only its id set; FetchAsync fills in its fields. The
					// handler runs on the continuation's thread and is called only when a result
					// is returned.
					ParseObject playthroughParseObject = ParseObject.CreateWithoutData("Playthrough", playthroughId);

					playthroughParseObject.FetchAsync().ContinueWith(parseResponse =>
					{
						var result = parseResponse.Result;
						if (result != null)
						{
							Ghost ghost = Ghost.GhostWithPlaythroughParseObject(result);

							resultHandler(ghost);
						}
						else
						{
							ParseHelpers.LogParseResponseErrors(parseResponse);
						}
					});
				}
				
				private static IGameData gameData
				{
					get {return Static.gameData;}
				}
				
				private void AsyncIncidentArrayFromParseObjects(IList<global::Parse.ParseObject> incidentObjects, System.Action<IList<IIncident>> resultHandler)
				{
					U3D.Threading.Tasks.Task.RunInMainThread(() =>
					{
						if (this != null)
						{
							StartCoroutine(AsyncIncidentArrayFromParseObjectsCoroutine(incidentObjects, resultHandler));
						}
					});
				}
				
				private IEnumerator AsyncIncidentArrayFromParseObjectsCoroutine(IList<global::Parse.ParseObject> incidentObjects, System.Action<IList<IIncident>> resultHandler)
				{
					IList<IIncident> incidents = new List<IIncident>();
					// An empty input reaches the handler with an empty list, without waiting for
					// any frame.
					if (incidentObjects.Count > 0)
					{
						foreach (var incidentObject in incidentObjects)
						{
							try
							{
								// An object whose conversion throws or returns null is skipped, so
								// the result can hold fewer incidents than the input.
								IIncident incident = ParseIncident.IncidentWithParseObject(incidentObject);
								if (incident != null)
								{
									incidents.Add(incident);
								}
							}
							catch (System.Exception)
							{
							}
							// Yields after every object, failed ones included, so 30 objects take
							// at least 30 frames.
							yield return new WaitForEndOfFrame();
						}
					}
					resultHandler(incidents);
				}
				
				private void AsyncGhostArrayFromPlaythroughParseObjects(IList<global::Parse.ParseObject> playthroughObjects, System.Action<IList<Ghost>> resultHandler)
				{
					if (playthroughObjects.Count > 0)
					{
						// An empty task that serves as the head of a continuation chain; each
						// ghost is built in its own main-thread continuation, in input order.
						U3D.Threading.Tasks.Task ghostArrayTask = U3D.Threading.Tasks.Task.Run(() =>
						                               {return;});

						IList<Ghost> ghosts = new List<Ghost>();
						IList<IJourneyInfo> ghostCustomJourneys = new List<IJourneyInfo>();
						foreach (global::Parse.ParseObject currPlaythroughObject in playthroughObjects)
						{
							// Always refer to the copy version of the parse object, as the whole saveData chain will be 
							// executed out of order.
							global::Parse.ParseObject currPlaythroughObjectCopyRef = currPlaythroughObject;
							ghostArrayTask = ghostArrayTask.ContinueInMainThreadWith((task) =>
							                                                   	{
																					Ghost ghost = Ghost.GhostWithPlaythroughParseObject(currPlaythroughObjectCopyRef);
																					if (ghost != null)
																					{
																						// Custom journeys are collected here and registered
																						// only after every ghost has been built.
																						foreach (IJourneyInfo currJourney in ghost.journeysOnRoute)
																						{
																							if (currJourney.isCustom)
																							{
																								ghostCustomJourneys.Add(currJourney);
																							}
																						}
																						ghosts.Add(ghost);
																					}
							                                                      
							                                                   	});
						}
						ghostArrayTask = ghostArrayTask.ContinueInMainThreadWith((task) =>
						{
							foreach (IJourneyInfo customJourney in ghostCustomJourneys)
							{
								// Registration finishes before the handler receives the ghosts.
								customJourneyManager.AddCustomJourney(customJourney);
							}
						});
						ghostArrayTask.ContinueInMainThreadWith((task2) =>
						{
							resultHandler(ghosts);
                        }); 
					}
					else
					{
						resultHandler(new List<Ghost>());
					}
				}
				
				private static IGlobeView globeView
				{
					get {return GameViews.Static.globeView;}
				}
				
				private static ICustomJourneyManagerMutable customJourneyManager
				{
					get
					{
						var currGlobeView = globeView;
						// Null when there is no globe view.
						return (currGlobeView != null) ? currGlobeView.journeyManager.customJourneyManagerMutable : null;
					}
				}
				
				private bool _isRefreshing = false;
			}
		}
	}
}
