/*
 * Listens for game events to upload the player's playthrough and record local incidents. At
 * construction, and again on StartNewPlaythrough, it listens only for "GameSetupComplete". When
 * that event fires, it swaps that listener for one shared handler covering both the upload-causing
 * events and every event Incident can turn into text. Uploads need a non-empty route history and
 * are throttled to one per 30 seconds of unscaled time. Supported events are also turned into
 * incidents and added to the multiplayer data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameData;
using GameData.Journeys;
using GameData.Multiplayer;
using Game.Player;
using System.Linq;

namespace Game.Multiplayer.Parse
{
	public class ParseSaveUploadTrigger : MonoBehaviour
	{
		private const float kInvalidTimeOfLastUpload = -1f;
		private const float kMinTimeBetweenUploads = 30f;

		public ParseSaveUploadTrigger()
		{
			ResetGameEvents();
		}

		public void DisableUploads()
		{
			_disableUploads = true;
		}

		public void OnDestroy()
		{
			_eventHelper.RemoveAllListeners();
		}

		public void StartNewPlaythrough()
		{
			ResetGameEvents();
		}

		private void ResetGameEvents()
		{
			_eventHelper.RemoveAllListeners();
			_eventHelper.AddListener("GameSetupComplete", (object source, DynamicEvent.Args args) => GameSetupComplete());
		}

		public void GameSetupComplete()
		{
			// Dropping this listener first means a repeated setup event cannot register the event
			// listeners a second time.
			_eventHelper.RemoveListeners("GameSetupComplete");

			SetupUploadCausingGameEvents();
		}

		private void SetupUploadCausingGameEvents()
		{
			_eventHelper.AddListeners(allEvents, (object source, DynamicEvent.Args data) =>
			{
				GameEventTriggeredUpload(data);
			});
		}

		private void GameEventTriggeredUpload(DynamicEvent.Args eventData)
		{
			// This early return also stops incidents from being recorded, not just uploads.
			if (_disableUploads)
				return;
			
			if(uploadCausingGameEvents.Contains(eventData.name))
			{
				if(player.routeHistory.historyItems.Count > 0)
				{
					UploadUpdatedPlaythrough();
				}
			}

			// This runs for every received event, whether or not an upload happened or was
			// throttled.
			var incident = Incident.IncidentWithGameEvent(eventData);
			if(incident != null)
			{
				multiplayerData.AddLocalIncident(incident);
			}
		}

		private bool GetIfShouldUploadPlaythroughAndUpdateTimer()
		{
			float currentTime = UnityEngine.Time.unscaledTime;

			// Before any upload, the elapsed time counts as exactly the minimum, so the first
			// upload passes. For example, a last upload at 100 s and a current time of 120 s give
			// 20 s, which is below 30, so the upload is skipped.
			float timeSinceLastUpload = _timeOfLastUpload == kInvalidTimeOfLastUpload ? kMinTimeBetweenUploads : currentTime - _timeOfLastUpload;

			if(timeSinceLastUpload >= kMinTimeBetweenUploads)
			{
				_timeOfLastUpload = currentTime;
				return true;
			} else
			{
				return false;
			}
		}

		private void UploadUpdatedPlaythrough()
		{
			if(GetIfShouldUploadPlaythroughAndUpdateTimer())
			{
				var ghost = game.CreatePlayerGhost();
				multiplayerData.UploadUpdatedPlaythrough(ghost);
			} else
			{
			}
		}

		private bool _disableUploads;
		private float _timeOfLastUpload = kInvalidTimeOfLastUpload;
		DynamicEventHelper _eventHelper = new DynamicEventHelper();

		private ICollection<string> uploadCausingGameEvents
		{
			get 
			{ 
				return new List<string>
				{
					"PlayerArrivedAtCity",
					"ClockDayChanged",
					Constants.kEvent_GameDidTapShare,
                    "GameCompleted"
				};
			}
		}

		private ICollection<string> incidentEvents
		{
			get 
			{ 
				return Incident.supportedGameEventNames;
			}
		}

		private ICollection<string> allEvents 
		{
			get
			{
				// Distinct keeps an event in both lists, such as "PlayerArrivedAtCity", from
				// getting two listeners and running the handler twice.
				return uploadCausingGameEvents.Concat (incidentEvents).Distinct().ToList();
			}
		}

		private static IGame game { get { return Static.game; }	}
		private static IPlayer player { get { return Static.player; } }
		private static IMultiplayerData multiplayerData { get { return GameData.Static.multiplayerData; } }
	}
}
