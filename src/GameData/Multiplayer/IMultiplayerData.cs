/*
 * Online play contract built on Parse objects: login, lists of local and remote incidents, the
 * current playthrough and the list of ghosts. AsyncFetchIncidentsForGhost delivers its result
 * through the callback rather than a return value.
 */
using System;
using System.Collections.Generic;
using Parse;

namespace GameData.Multiplayer
{
	public interface IMultiplayerData
    {
	    void InitiateLogin ();
	    bool isLoggedIn { get; }
		void Reset ();

		void Refresh ();

        IList<IIncident> remoteIncidents { get; }

        void AddLocalIncident(IIncident incident);
        IList<IIncident> localIncidents { get; }

        void StartNewPlaythrough ();
		void UploadUpdatedPlaythrough (Ghost ghost);
		ParseObject currentPlaythrough { get; }
		string currentPlaythroughId { get; }

		Ghost MostRecentLocalCompletedPlaythrough ();

		void AddGhost (Ghost ghost);
		void UpdateGhost (Ghost ghost);
		void RemoveGhost (Ghost ghost);
		IList<Ghost> ghosts { get; }

		void AsyncFetchIncidentsForGhost (Ghost ghost, Action<IList<IIncident>> resultHandler);
	}
	
}
