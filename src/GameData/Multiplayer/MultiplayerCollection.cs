using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Parse;
using GameData.Multiplayer.Parse;
using GameResources;


namespace GameData.Multiplayer {
	public class MultiplayerCollection : MonoBehaviour {


		MultiplayerDataProvider _parseDataProvider;
		IList<Ghost> _offlineGhosts;
		IList<Ghost> _multiplayerGhosts;
		IList<IIncident> _ambientIncidents;


		/// <summary>
		/// A negative timer means stopped; UpdateRefreshTimer only counts down while the value is
		/// zero or more.
		/// </summary>
		Utils.Time _refreshTimer = Utils.Time.ForSeconds( -1 );
		static readonly Utils.Time kTimeBetweenRefresh = Utils.Time.ForMinutes(15);
		
		const int kNumberOfGhosts = 20;
		const int kMinimumNumberOfMultiplayerGhosts = 5;
		const int kNumberOfIncidentsPerFetch = 50;
		
		const string ghostsUserDataDir = "Multiplayer/Ghosts/";



		public void Awake(){
			// initialize the parse data provider
			_parseDataProvider = gameObject.AddComponent<global::GameData.Multiplayer.Parse.MultiplayerDataProvider>();
			Reset();			
		}

		/// <summary>
		/// This runs in Start so that other scripts exist before the offline-ghost event is raised.
		/// </summary>
		public void Start(){
			// important that this is on start and not awake so that all
			//  other scripts are already alive (also to avoid callbacks during
			//  first awake)
			RefreshOfflineGhosts ();
		}
		

		/// <summary>
		/// A new list is built on every read, with offline ghosts first and then cloud ghosts;
		/// changing it does not change the collection.
		/// </summary>
		public IList<Ghost> ghosts {
			get {
				// combine the multiplayer playthroughs on the server
				//  with the ones saved locally

				List<Ghost> ghosts = new List<Ghost>();
				if( _offlineGhosts != null ){
					ghosts.AddRange(_offlineGhosts);
				}
				if( _multiplayerGhosts != null ){
					ghosts.AddRange(_multiplayerGhosts);
				}
				return ghosts.ToList();
			}
		}

		public IList<IIncident> ambientIncidents {
			get{ return _ambientIncidents; }
			private set{ _ambientIncidents = ambientIncidents;}
		}



		public void Reset() {
			_multiplayerGhosts = null; // we don't hold on to multiplayer ghosts for too long
			_ambientIncidents = new List<IIncident>();
			CancelRefreshTimer ();
		}

		public void Update() {
			// tick the refresh timer only if the game has started
			//  otherwise, we don't really need to tick like this and it
			//  won't feel responsive

			if(game == null || (game.hasBegunGame && game.isGameSetupComplete) ) {
				UpdateRefreshTimer( Utils.Time.unscaledDeltaTime );
			}
		}

		public void TriggerRefresh() {
			// Zero fires on the next tick, which then restarts the 15-minute wait.
			_refreshTimer = Utils.Time.zero;
		}

		void RefreshOfflineGhosts() {

			if(_offlineGhosts == null) {
				_offlineGhosts = LoadAvailableGhosts();
				if( _offlineGhosts.Count > 0 ){
					DynamicEvent.Raise( "MultiplayerCollectionPlayersUpdated" );
				}
			}
		}

		void Refresh() {

			// nothing to do if the parse data provider is refreshing or is null
			//  it will recall this function later when refreshing is finished
			if( _parseDataProvider == null || _parseDataProvider.isRefreshing ){
				return;
			}
			RefreshOfflineGhosts ();

			// 1. refresh offline ghosts which haven't completed their journeys
			IList<Ghost> ghostsToRefresh = _offlineGhosts
				.Where( ghost => ghost.completedTrip == false && ghost.isLocalPlayer == false )
					.ToList();
			
			foreach( Ghost ghost in ghostsToRefresh ){
				ghost.RefreshFromCloud();
			}

			// 2. keep only the completed multiplayer ghosts
			IList<Ghost> multiplayerGhostsStillFresh = _multiplayerGhosts 
				!= null ? _multiplayerGhosts
					.Where( ghost => ghost.completedTrip )
						.ToList() : null;


			// determine how many ghosts we need to fetch from the server
			int cloudGhostsToFetch = kNumberOfGhosts 
				- _offlineGhosts.Count;

			cloudGhostsToFetch = Mathf.Max( cloudGhostsToFetch, kMinimumNumberOfMultiplayerGhosts );
			cloudGhostsToFetch -= multiplayerGhostsStillFresh != null 
				? multiplayerGhostsStillFresh.Count : 0;

			if( cloudGhostsToFetch < 0 ) {
				cloudGhostsToFetch = 0;
			}

			if( _parseDataProvider != null ){
				_parseDataProvider.AsyncFetchPlaythroughsAndIncidents( 
				                                                       cloudGhostsToFetch,
				                                                       kNumberOfIncidentsPerFetch,
					
				                                                       (IList<Ghost> ghosts, IList<IIncident> incidents ) => 
				{		
					List<Ghost> ghostsToUse = null;
					if( multiplayerGhostsStillFresh != null 
					   && multiplayerGhostsStillFresh.Count > 0) {
						
						// only fetch ghosts which are not already displayed in our
						//  fresh ghosts arrays
						ICollection<string> newGhostsPlaythroughIds = 
							new HashSet<string>( ghosts.Select( currGhost => currGhost.parsePlaythroughId ) );
						
						ghostsToUse = multiplayerGhostsStillFresh
							.Where( currGhost => !newGhostsPlaythroughIds.Contains( currGhost.parsePlaythroughId ) )
								.ToList();
						
						ghostsToUse.AddRange( ghosts );
					}else{
						ghostsToUse = new List<Ghost>( ghosts );
					}
					
					DidRefreshWithMultiplayerGhosts( ghostsToUse );
					MultiplayerDataProviderFetchedIncidents( incidents );
				});
			}
		}

		public void AsyncFetchIncidentsForGhost( Ghost player,
		                                         Action<IList<IIncident>> resultHandler ) {

			// just forward the call to the multiplayer data provider

			if( _parseDataProvider != null ){
				_parseDataProvider.AsyncFetchIncidentsForGhost( player, resultHandler );
			}else{
				resultHandler( null );
			}
		}

		public void AsyncFetchGhostForPlaythroughId( string playthrough, Action<Ghost> resultHandler ) {
			if( _offlineGhosts != null ){
				foreach( Ghost ghost in _offlineGhosts ){
					if( ghost.parsePlaythroughId == playthrough ){
						resultHandler( ghost );
						return;
					}
				}
			}

			if( _parseDataProvider != null ){
				_parseDataProvider.AsyncFetchGhostForPlaythroughId( playthrough, resultHandler );
			}else{
				resultHandler( null );
			}
		}

		public Ghost MostRecentLocalCompletedPlaythrough() {
			int latestCompletion = -1;
			Ghost matchingGhost = null;
			if( _offlineGhosts != null ){
				foreach( Ghost ghost in _offlineGhosts ){
					if(ghost != null 
					   && ghost.isLocalPlayer 
					   && ghost.completionIndex > latestCompletion ){
						matchingGhost = ghost;
						latestCompletion = ghost.completionIndex;
					}
				}
			}

			return matchingGhost;
		}

		/// <summary>
		/// The ghost must be added to the list before SaveGhost, because saving sets savedOffline,
		/// which RefreshFromCloud uses.
		/// </summary>
		public void AddGhost( Ghost ghost ) {
			_offlineGhosts.Add( ghost );
			SaveGhost( ghost );
			DynamicEvent.Raise( "MultiplayerCollectionPlayersUpdated" );
		}

		public void UpdateGhost( Ghost ghost) {
			SaveGhost( ghost );
		}

		public void RemoveGhost( Ghost ghost ) {
			RemoveSavedGhost( ghost );
			_offlineGhosts.Remove( ghost );
			DynamicEvent.Raise( "MultiplayerCollectionPlayersUpdated" );
		}

		/// <summary>
		/// A ghost with no file name, meaning it is not local and has no playthrough id, is flagged
		/// as not saved offline.
		/// </summary>
		void SaveGhost( Ghost ghost ) {

			// save the ghost locally
			string saveFileName = SaveLocationForGhost( ghost );
			if(saveFileName != null){
				ghost.savedOffline = true;
				Utils.Save.DoSaveToUserData( 
					SaveLocationForGhost( ghost ), ghost );
			}else{
				ghost.savedOffline = false;
			}
		}

		void RemoveSavedGhost( Ghost ghost ) {
			string saveFileName = SaveLocationForGhost( ghost );
			if( saveFileName != null ){
				Utils.UserData.RemoveEntry( saveFileName );
			}
			ghost.savedOffline = false;
		}

		string SaveLocationForGhost( Ghost ghost ) {
			string playerFileName = null;

			// save our playthrough with a different name, since we can get
			//  duplicate ids from parse objects
			if(ghost.isLocalPlayer){
				playerFileName = "completion" + ghost.completionIndex + ".bson";
			}else{
				playerFileName = ghost.parsePlaythroughId != null 
					? ghost.parsePlaythroughId + ".bson"
					: null;
			}

			if( playerFileName != null ) {
				return Path.Combine( ghostsUserDataDir, playerFileName );
			}
			return null;
		}

		public IList<Ghost> LoadAvailableGhosts() {
			
			// Only local completion saves match this pattern; files named by playthrough id are
			// never loaded back here.
			IList<string> ghostSavePaths = 
				Utils.UserData.EntriesMatching(
					"^" + ghostsUserDataDir + "completion[0-9]+[.]bson$");
			
			var parsePlaythroughs = ghostSavePaths.Select( (ghostPath) => {
				
				Ghost ghost = null;
				try{
					ghost = Utils.Save.DoLoadFromUserData< Ghost >( ghostPath );
				}catch( Exception){
					ghost = null;
				}
				if(ghost != null){
					string errorStr = ghost.Validate();
					if(errorStr != null){
						ghost = null;
					}
				}
				
				// A save that cannot be loaded or fails validation is deleted, so it is not
				// retried on every launch.
				if(ghost == null){ 
					// remove the invalid save
					Utils.UserData.RemoveEntry( ghostPath );
				}

				return ghost;
			});

			parsePlaythroughs = parsePlaythroughs.Where( ghost => ghost != null );

			return parsePlaythroughs.ToList();
		}


		void DidRefreshWithMultiplayerGhosts( IList<Ghost> ghosts ) {
			// validate the ghosts before using them. This is a regression test that 
			//  will allow us to quickly notice any issues with data in the production
			//  database.

			_multiplayerGhosts = ghosts.Select( ghost => {
				string errorStr = ghost.Validate();
				if( !string.IsNullOrEmpty( errorStr ) ){
					// filter the invalid ghost from the list
					return null;
				}
				return ghost;
			}).Where( ghost => ghost != null ).ToList();

			DynamicEvent.Raise( "MultiplayerCollectionPlayersUpdated" );
		}

		void MultiplayerDataProviderFetchedIncidents( IList<IIncident> incidents ) {
			// The private setter does not store its value, so the list created in Reset is cleared
			// and filled in place instead.
			ambientIncidents.Clear();
			ambientIncidents.AddRange( incidents.Cast<IIncident>().ToList() );
			DynamicEvent.Raise( "MultiplayerCollectionIncidentsUpdated" );
		}


		// timing -- keep internal

		void CancelRefreshTimer() {
			_refreshTimer = Utils.Time.ForSeconds( -1 );
		}

		void ResetRefreshTimer() {
			_refreshTimer = kTimeBetweenRefresh;
		}


		void UpdateRefreshTimer( Utils.Time deltaTime ) {
			if(_refreshTimer >= Utils.Time.zero) {
				// The timer is clamped at zero, so a long frame fires only one refresh instead of
				// going negative.
				_refreshTimer = Utils.Time.Max( _refreshTimer - deltaTime, Utils.Time.zero );
				if( _refreshTimer == Utils.Time.zero ) {

					TimerCausedRefresh();
					ResetRefreshTimer();
				}
			}
		}

		void TimerCausedRefresh() {
			Utils.Profiling.Timer refreshTimer = new Utils.Profiling.Timer();
			Refresh();
		}


		// -- accessors ---
		static IGameData gameData { get { return Static.gameData; } }
		static Game.IGame game { get { return Game.Static.game; } }

	}
}
