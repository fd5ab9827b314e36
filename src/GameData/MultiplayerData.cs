/*
 * A Unity component that stands in front of the Parse-backed multiplayer layer. Most of its calls
 * are passed on to two helpers that are created lazily. One is a SaveUploader, made once saving to
 * Parse is enabled and a user is logged in. The other is a MultiplayerCollection component, added
 * once a user is logged in and game setup is complete. Until a helper exists, calls to it do
 * nothing or return null or empty values. Awake re-raises the collection's update events under
 * MultiplayerPlayersUpdated and MultiplayerIncidentsUpdated, and turns MultiplayerLoggedIn into a
 * refresh request that Update carries out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameData.Multiplayer.Parse;
using GameData.Multiplayer;
using Game;
using Parse;
using System;

namespace GameData
{
	namespace Multiplayer
	{
		public class MultiplayerData : MonoBehaviour, IMultiplayerData
		{
			/// <summary>
			/// Only InitiateLogin checks this switch; every other member depends on login state and
			/// on whether its helper exists.
			/// </summary>
			public static readonly bool multiplayerEnabled = true;
			
			/// <summary>
			/// Log in to the back-end service, which is presently Parse
			/// </summary>
			public void InitiateLogin()
			{
				if (multiplayerEnabled)
				{
					AutomaticUserCreation.InitiateLogin();
				}
			}

			public bool isLoggedIn
			{
				get {return AutomaticUserCreation.isLoggedIn;}
			}
			
			/// <summary>
			/// Reset any multiplayer data, for example in preparation for a new session.
			/// </summary>
			public void Reset()
			{
				// Reading multiplayerCollection goes through the lazy getter, so this check can
				// itself create the collection if the conditions have just been met.
				if (multiplayerCollection != null)
				{
					multiplayerCollection.Reset();
				}
			}

			public void Refresh()
			{
				// Only records the request; Update performs it once the collection exists, so a
				// request made before login or game setup stays pending until then.
				_tryMultiplayerRefresh = true;
			}

			private IList<IIncident> _localIncidents = new List<IIncident>();
			
			public void AddLocalIncident(IIncident incident)
			{
				// The incident is kept locally even when there is no uploader, so localIncidents
				// lists every added incident whether or not an upload was started.
				_localIncidents.Add (incident);
				if (parseSaveUploader != null)
				{
					parseSaveUploader.UploadIncident(incident);
				}
			}
			
			public IList<IIncident> remoteIncidents
			{
				get
				{
					IList<IIncident> result = new List<IIncident>();
					if (multiplayerCollection != null)
					{
						// This returns the collection's own list rather than a copy; without a
						// collection, each call returns a new empty list.
						result = multiplayerCollection.ambientIncidents;
					}
					return result;
				}
			}
			
			public IList<IIncident> localIncidents
			{
				get {return _localIncidents.AsReadOnly();}
			}
			
			public void StartNewPlaythrough()
			{
				if (parseSaveUploader != null)
				{
					parseSaveUploader.StartNewPlaythrough();
				}
			}
			
			public void UploadUpdatedPlaythrough(Ghost ghost)
			{
				if (parseSaveUploader != null)
				{
					parseSaveUploader.UploadUpdatedPlaythrough(ghost);
				}
			}
			
			public global::Parse.ParseObject currentPlaythrough
			{
				get
				{
					if (parseSaveUploader != null)
					{
						return parseSaveUploader.currentPlaythrough;
					}
					return null;
				}
			}
			
			public string currentPlaythroughId
			{
				get
				{
					if (parseSaveUploader != null)
					{
						return parseSaveUploader.currentPlaythroughObjectId;
					}
					return null;
				}
			}
			
			public Ghost MostRecentLocalCompletedPlaythrough()
			{
				if (multiplayerCollection != null)
				{
					return multiplayerCollection.MostRecentLocalCompletedPlaythrough();
				}
				return null;
			}
			
			public void AddGhost(Ghost ghost)
			{
				if (multiplayerCollection != null)
				{
					multiplayerCollection.AddGhost(ghost);
				}
			}
			
			public void UpdateGhost(Ghost ghost)
			{
				if (multiplayerCollection != null)
				{
					multiplayerCollection.UpdateGhost(ghost);
				}
			}
			
			public void RemoveGhost(Ghost ghost)
			{
				if (multiplayerCollection != null)
				{
					multiplayerCollection.RemoveGhost(ghost);
				}
			}
			
			public void AsyncFetchIncidentsForGhost(Ghost ghost, System.Action<IList<IIncident>> resultHandler)
			{
				if (multiplayerCollection != null)
				{
					multiplayerCollection.AsyncFetchIncidentsForGhost(ghost, 
					(IList<IIncident> mutableIncidents)=>
					{
						// Copies the results into a new list for the caller, and passes a null
						// result on as null rather than as an empty list.
						IList<IIncident> incidents = mutableIncidents != null ? mutableIncidents.Cast<IIncident>().ToList() : null;
						resultHandler(incidents);
					}
					);
				}
				else
				{
					// With no collection, the handler is called at once, before this method
					// returns, with an empty list.
					resultHandler(new List<IIncident>());
				}
			}

			public IList<Ghost> ghosts
			{
				get
				{
					if (multiplayerCollection != null)
					{
						return multiplayerCollection.ghosts;
					}
					return new List<Ghost>();
				}
			}
			
			void Awake()
			{
				_eventHelper.AddListener("MultiplayerCollectionPlayersUpdated", (source, data) => {DynamicEvent.Raise("MultiplayerPlayersUpdated");});
				_eventHelper.AddListener("MultiplayerCollectionIncidentsUpdated", (source, data) => {DynamicEvent.Raise("MultiplayerIncidentsUpdated");});
				// Login completion arrives as an event, so the refresh it triggers is requested
				// whenever a login finishes, including a login that found the user already signed
				// in.
				_eventHelper.AddListener("MultiplayerLoggedIn", (source, data) => {OnMultiplayerLoggedIn();});
			}
			
			void OnDestroy()
			{
				// Removes the lambdas registered in Awake, so a destroyed component no longer
				// receives events.
				_eventHelper.RemoveAllListeners();
			}
			
			void Update()
			{
				if (multiplayerCollection != null)
				{
					multiplayerCollection.Update();
					// At most one TriggerRefresh runs per frame, however many Refresh calls came
					// in since the last one, because the flag is a single bool.
					if (_tryMultiplayerRefresh)
					{
						multiplayerCollection.TriggerRefresh();
						_tryMultiplayerRefresh = false;
					}
				}
			}
			
			private Parse.SaveUploader _parseSaveUploader;
			private SaveUploader parseSaveUploader
			{
				get
				{
					if (_parseSaveUploader == null)
					{
						// Until these checks pass, every read retries them; once created, the
						// uploader is kept for the component's lifetime.
						if (Constants.kEnableSaveToParse && isLoggedIn)
						{
							_parseSaveUploader = new SaveUploader();
						}
					}
					return _parseSaveUploader;
				}
			}
			
			private MultiplayerCollection _multiplayerCollection;
			private MultiplayerCollection multiplayerCollection
			{
				get
				{
					// All of these conditions must hold at the same moment; the component is then
					// added to this GameObject and reused from then on.
					if (_multiplayerCollection == null && isLoggedIn && game != null && game.isGameSetupComplete)
					{
						_multiplayerCollection = gameObject.AddComponent<MultiplayerCollection>();
					}
					return _multiplayerCollection;
				}
			}

			private static IGame game
			{
				get {return Game.Static.game;}
			}

			private DynamicEventHelper _eventHelper = new DynamicEventHelper();
			
			private void OnMultiplayerLoggedIn()
			{
				Refresh();
			}

			private bool _tryMultiplayerRefresh;
		}
	}
}
