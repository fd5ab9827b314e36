using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Parse;
using GameResources;
using GameResources.MapData;
using GameData.Journeys;

namespace GameData.Multiplayer 
{
	/// <summary>
	/// Only members marked JsonProperty are written to local saves, so the censored name, the
	/// coordinate cache, the fetch flag and the Parse object are rebuilt or refetched after
	/// loading.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Ghost  {

		public const string kEvent_GhostDidRefresh = "GhostDidRefresh";

		/// <summary>
		/// Utils.Time.minValue stands for "nothing cached yet", because the time is a value type
		/// and cannot be null.
		/// </summary>
		Utils.Time _cachedCoordinatesTime = kInvalidCachedCoordinatesTime;
		Vector2 _cachedCoordinatesForTime;

		[JsonProperty]
		IRouteHistory _routeHistory;

		[JsonProperty]
		IList<IIncident> _incidents;
		bool _hasFetchedIncidents;

		[JsonProperty]
		string _realWorldLocationName;

		[JsonProperty]
		DateTime _lastUpdated = kInvalidUpdateTime;

		[JsonProperty]
		bool _completedTrip;

		[JsonProperty]
		bool _haveDied;

		[JsonProperty]
		Vector2 _coordinates;

		[JsonProperty]
		Utils.Time _time;

		[JsonProperty]
		string _playerName;
		string _censoredPlayerName;

		[OnDeserialized]
		void RebuildCensoredPlayerName( StreamingContext context ) {
			_censoredPlayerName = CensorPlayerName( _playerName );
		}

		[JsonProperty]
		bool _savedOffline;

		[JsonProperty]
		bool _isLocalPlayer;

		[JsonProperty]
		int _completionIndex;

		/// <summary>
		/// The counter is static and never reset, so ids keep growing for the whole session and are
		/// shared by every constructor.
		/// </summary>
		static int uniqueIdCounter = 0;
		int _internalUniqueId;


		public Ghost() {
			internalUniqueId = uniqueIdCounter ++;
		}

		public Ghost( IRouteHistory history ){
			routeHistory = history;
			internalUniqueId = uniqueIdCounter ++;
		}

		Ghost( ParseObject parsePlaythroughObj) {
			internalUniqueId = uniqueIdCounter ++;
			UpdateFromParseObject( parsePlaythroughObj );
		}
		
			
			
		public IRouteHistory routeHistory {
			get { return _routeHistory; }
			set { _routeHistory = value; }
		}

		/// <summary>
		/// This returns null while incidents are missing, and the first read starts a fetch;
		/// callers must cope with null and read again later.
		/// </summary>
		public IList<IIncident> incidents {
			get { 
				if( _incidents != null ){
					return _incidents.AsReadOnly();
				}

				// automatically trigger a fetch the first time this method is called
				if( !_hasFetchedIncidents ){
					// The flag is set before the fetch starts, so repeated reads during the fetch
					// never start a second request.
					_hasFetchedIncidents = true ;
					FetchIncidentsAsync( (IList<IIncident> fetchedIncidents) => {
						// do nothing, if there was a callback, that wouldn't automatically
						//  fetch data
					});
				}
				return null;
			}
			set { _incidents = value; }
		}

		public string realWorldLocationName {
			get { return _realWorldLocationName; }
			set { _realWorldLocationName = value; }
		}

		public DateTime lastUpdated {
			get { return _lastUpdated; }
			set { _lastUpdated = value; }
		}

		public string parsePlaythroughId {
			get { return parsePlaythrough != null ? parsePlaythrough.ObjectId : null; }
		}

		public ParseObject parsePlaythrough { get; set; } // this should definitely not be serialized

		public bool completedTrip {
			get { return _completedTrip; }
			set { _completedTrip = value; }
		}

		public bool haveDied {
			get { return _haveDied; }
			set { _haveDied = value; }
		}


		public Vector2 coordinates {
			get { return _coordinates; }
			set { _coordinates = value; }
		}

		public Utils.Time time {
			get { return _time; }
			set { _time = value; }
		}

		/// <summary>
		/// A journey that crosses the date line is counted one day shorter than its clock span.
		/// </summary>
		public int numberOfDays {
			get { 
				// Remember the number of days consider the date line. If a journey 
				//  goes from LA to Sydney, it's 1 day long.
				Utils.Time	end = routeHistory.endTime;

				// realistically, the incidents will all be finished by the route history's
				//  end time, but it's better to be safe just in case there is a Fogg
				//  event at the very end.

				IIncident lastIncident = incidents != null ? incidents.LastOrDefault() : null;
				// An incident that ends after the route's end time moves the end forward, so it
				// still falls inside the counted days.
				if( lastIncident != null && lastIncident.clockTime > end ){
					end = lastIncident.clockTime;
				}

				int days = (int)end.days;
				if( routeHistory.crossesDateLine ){
					--days;
				}

				return days; 
			}
		}

		/// <summary>
		/// A name containing any banned word reads back as null; the original stays available
		/// through uncensoredName.
		/// </summary>
		public string playerName {
			get { return _censoredPlayerName; }
			set { 
				_playerName = value; 
				_censoredPlayerName = CensorPlayerName( value );
			}
		}

		public string uncensoredName {
			get { return _playerName; }
		}

		public bool savedOffline {
			get { return _savedOffline; }
			set { _savedOffline = value; }
		}

		public bool isLocalPlayer {
			get { return _isLocalPlayer; }
			set { _isLocalPlayer = value; }
		}

		public int completionIndex {
			get { return _completionIndex; }
			set { _completionIndex = value; }
		}

		/// <summary>
		/// The loop walks backwards from the newest incident, so it only holds if incidents are
		/// sorted by ascending clock time.
		/// </summary>
		public IIncident latestIncident {
			get { 
				Utils.Time currentTime = clock.currentTime;
				int i = incidents != null ? incidents.Count : 0;
				int iRevMax = i-1;


				// find the incident whose time is just before the
				//  the current player update. As it is designed, 
				//  this function shouldn't require more than 2-3 
				//  iterations per call
				for( int iRev = iRevMax; iRev >= 0; --iRev ){
					IIncident incident = incidents[ iRev ];
					if( incident.clockTime <= currentTime ){
						return incident;
					}
				}
				return null;
			}
		}

		public MoneyValue latestMoney {
			get { 
				IIncident incident = latestIncident;
				if( incident != null ){
					return incident.money;
				}
				// With no incident reached yet, the starting values apply: 4000 pounds here and
				// full health of 100 below.
				return MoneyValue.ForPounds( 4000 );
			}
		}

		public int latestHealth {
			get { 
				IIncident incident = latestIncident;
				if( incident != null ){
					return incident.health;
				}
				return 100;
			}
		}

		/// <summary>
		/// The route lookup runs at most once per clock time; several reads in the same frame reuse
		/// the cached result.
		/// </summary>
		public Vector2 coordinatesAtCurrentTime {
			get { 
				// cache the computations

				Utils.Time currentTime = clock.currentTime;

				// check for the invalid cached time instead of null
				if( _cachedCoordinatesTime == kInvalidCachedCoordinatesTime || currentTime != _cachedCoordinatesTime ){
					_cachedCoordinatesTime = currentTime;
					_cachedCoordinatesForTime = routeHistory.CoordinatesAtClockTime( currentTime );
				}
				return _cachedCoordinatesForTime;
			}
		}

		public string transportTypeAtCurrentTime {
			get { 
				IRouteHistoryItem historyItem = routeHistory.HistoryItemAtTime( clock.currentTime );
				if( historyItem != null && historyItem.journey.info != null ){
					return historyItem.journey.info.transportType;
				}
				return null;
			}
		}

		public IList<IJourneyInfo> journeysOnRoute {
			get { return routeHistory.journeysOnRoute; }
		}

		/// <summary>
		/// Smaller values sort first, so the local player's ghosts come before offline ghosts, and
		/// those before cloud ghosts. For example, id 3 local gives -497, offline gives -197, and
		/// cloud gives 3.
		/// </summary>
		public int valueForSorting {
			get {
				int returnVal = internalUniqueId;
				if( isLocalPlayer ){
					returnVal -= 500;
				}else if( savedOffline ){
					returnVal -= 200;
				}
				return returnVal;
			}
		}

		public int internalUniqueId {
			get { return _internalUniqueId; }
			private set { _internalUniqueId = value; }
		}


		/// <summary>
		/// Null means the ghost is usable; otherwise the result is a message explaining why it is
		/// not.
		/// </summary>
		public string Validate() {
			if( routeHistory == null || routeHistory.isEmpty ){
				return "Route history is empty";
			}
			return routeHistory.Validate();
		}



		public void FetchIncidentsAsync( Action<IList<IIncident>> completionBlock ) {

			if( incidents != null ){
				completionBlock( incidents );
				return;
			}

			multiplayerData.AsyncFetchIncidentsForGhost( this, 
				(IList<IIncident> newIncidents) => 
			{
				// A null result leaves incidents unset, and the completion block is still called.
				incidents = newIncidents != null ? newIncidents.AsReadOnly() : null;

				int numFetched = newIncidents != null ? newIncidents.Count : 0;
				completionBlock( incidents );
			});
		}


		/// <summary>
		/// This needs parsePlaythrough to be set, which is true for ghosts built from Parse
		/// objects.
		/// </summary>
		public void RefreshFromCloud() {

			parsePlaythrough.FetchAsync().ContinueWith( (parseResult) => {

				// The callback runs after the fetch finishes, on a thread other than Unity's main
				// thread, so the ghost is updated back on the main thread.
				U3D.Threading.Tasks.Task.RunInMainThread( () => {
					UpdateFromParseObject( parsePlaythrough );

					DynamicEvent.Raise( kEvent_GhostDidRefresh );

					// Only ghosts that already have a local save are written back, which keeps the
					// stored copy in step with the cloud.
					if( savedOffline ){
						multiplayerData.UpdateGhost( this );
					}
				});

			});
		}


		/// <summary>
		/// The current thread's culture is swapped and then restored, so the text uses en-GB order
		/// whatever the device locale is.
		/// </summary>
		string DateTimeToConsistentFormattedString( DateTime dateTime ) {
			// fix the culture so that this string always gets parsed the same way
			//  on all systems. From Microsoft docs:
			//  https://msdn.microsoft.com/en-us/library/az4se3k1(v=vs.110).aspx
			var ci_currentOldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
			var ciGB = new System.Globalization.CultureInfo("en-GB");
			System.Threading.Thread.CurrentThread.CurrentCulture = ciGB;
			string str = dateTime.ToString ();
			System.Threading.Thread.CurrentThread.CurrentCulture = ci_currentOldCulture;
			return str;
		}

		DateTime ConsistentFormattedStringToDateTime( string formattedDateTime ) {

			// fix the culture so that the ParseDateTime function reads things
			//  using the right parse format
			IFormatProvider cultureInfo = new System.Globalization.CultureInfo("en-GB", false);
			var overridePgTimeStyle = System.Globalization.DateTimeStyles.AdjustToUniversal;

			// Parsing must use the same en-GB culture as the formatting above; a different locale
			// could swap day and month.
			return DateTime.Parse( formattedDateTime, cultureInfo, overridePgTimeStyle );
		}

		string LastUpdatedString() {
			if(lastUpdated != kInvalidUpdateTime){
				return DateTimeToConsistentFormattedString( lastUpdated );
			}
			return null;
		}

		void SetLastUpdatedString( string lastUpdatedStr ) {
			if(lastUpdatedStr != null){
				lastUpdated = ConsistentFormattedStringToDateTime( lastUpdatedStr );
			}else{
				lastUpdated = kInvalidUpdateTime;
			}
		}

		/// <summary>
		/// Two ghosts with playthrough ids are compared by id, two local ghosts by completion
		/// index, and anything else by reference. GetHashCode follows the same order so that
		/// hashing agrees with Equals.
		/// </summary>
		public override bool Equals( object theObject) {
			if( theObject is Ghost ){
				Ghost anotherPlaythrough = (Ghost)theObject;

				// normal ghosts can just compare their playthroughs
				if( !string.IsNullOrEmpty( anotherPlaythrough.parsePlaythroughId )
					&& !string.IsNullOrEmpty( parsePlaythroughId ) ) {
					return anotherPlaythrough.parsePlaythroughId == parsePlaythroughId;
				}

				// local ghosts compare their completion index, since they
				//  might not have a playthrough id
				if( anotherPlaythrough.isLocalPlayer && isLocalPlayer ) {
					return anotherPlaythrough.completionIndex == completionIndex;
				}

				return base.Equals( theObject );
			}
			return false;
		}

		public override int GetHashCode() {
			if( !string.IsNullOrEmpty( parsePlaythroughId ) ){
				return parsePlaythroughId.GetHashCode();
			}
			if( isLocalPlayer ){
				return completionIndex.GetHashCode();
			}
			return base.GetHashCode();
		}


		/// <summary>
		/// This returns null when building from Parse throws or when validation fails; it never
		/// throws.
		/// </summary>
		public static Ghost GhostWithPlaythroughParseObject( ParseObject parseObject ) {
			Ghost returnPlaythrough = null;

			try{
				returnPlaythrough = new Ghost( parseObject );
			}catch( Exception ){
				returnPlaythrough = null;
			}	

			if(returnPlaythrough != null){

				string errorStr = returnPlaythrough.Validate ();
				if (errorStr == null) {
					return returnPlaythrough;
				}
			}

			return null;
		}

		void UpdateFromParseObject( ParseObject playthrough ) {

			// parse the route history
			IDictionary<string, object> routeHistoryAsDict = playthrough.Get<IDictionary<string, object>>( "routeHistory" );
			routeHistory = RouteHistory.CreateFromParseData( routeHistoryAsDict );

			// store a reference to the original parse object
			parsePlaythrough = playthrough;

			// updatedAt set by parse only
			lastUpdated = playthrough.UpdatedAt.HasValue ? playthrough.UpdatedAt.Value : kInvalidUpdateTime;

			// check if the game was completed
			completedTrip = playthrough.Get<bool>( "completedTrip" );

			// scan out the other useful fields
			playerName = playthrough.ContainsKey( "playerName" ) ? playthrough.Get<string>( "playerName" ) : null;

			// check if the user is equal to our local multiplayer account id
			ParseUser user = playthrough.Get<ParseUser>( "user" );
			// A playthrough owned by the signed-in Parse user counts as the local player. A null
			// "user" or a null CurrentUser throws, and GhostWithPlaythroughParseObject catches
			// that.
			if( user.ObjectId != null && user.ObjectId == ParseUser.CurrentUser.ObjectId ){
				isLocalPlayer = true;
			}

			IList<float> coordinatesAsList = playthrough.Get<IList<float>>( "coordinates" );
			// The coordinates list needs at least two entries, x then y.
			coordinates = new Vector2( coordinatesAsList[0], coordinatesAsList[1] ); // scan out coordinates

			// scan out clockTime
			time = Utils.Time.ForMinutes( playthrough.Get<float>( "clockTime" ) ); // inexact, but game hasn't started anyway

			// clear out the incidents, they'll be fetched from the server again
			_incidents = null;
		}

		static readonly IList<string> _bannedWords = new List<string>{
			"anal","anus","arse","ass","balls","bastard","bitch","b1tch","biatch","bloody","blowjob","blow job",
			"bl0w","bollock","b0llock","boll0ck","b0ll0ck","bollok","b0llok","boll0k","b0ll0k","boner","b0ner","boob","b0ob",
			"bo0b","b00b","bugger","bum","butt","clitoris","cl1toris","clitor1s","cl1tor1s","clit0ris","cl1t0ris","clit0r1s",
			"cl1t0r1s","cock","c0ck","coon","crap","cunt","damn","dick","d1ck","dildo","d1ldo","dyke","fag","feck","fellate",
			"fellatio","fellat1o","felching","fuck","f u c k","f_u_c_k","fudgepacker","fudge packer","fudge_packer","flange","f1ange",
			"Goddamn","God damn","hell","homo","h0mo","hom0","h0m0","jerk","jizz","j1zz","knob","kn0b","labia","lab1a","lmao","lma0",
			"lmfao","lmfa0","muff","nigger","n1gger","nigga","n1gga","nob","penis","pen1s","piss","p1ss","poop","p0op","po0p","p00p",
			"prick","pr1ck","pube","pussy","queer","scrotum","scr0tum","sex","shit","s hit","s h1t","s_hit","s_h1t","sh1t","slut",
			"s1ut","smegma","spunk","tit","t1t","tosser","t0sser","turd","twat","vagina","vag1na","wank","whore","wh0re","wtf"
		};


		/// <summary>
		/// Matching is a plain lowercase substring test, so any name that merely contains a listed
		/// word is hidden as well.
		/// </summary>
		static string CensorPlayerName(string playerName) {
			if( playerName != null ){
				string lowerPlayerName = playerName.ToLower();
				foreach (string word in _bannedWords) {
					if( lowerPlayerName.Contains( word ) ){
						return null;
					}
				}
			}
			return playerName;
		}



		string Description() {
			return string.Format( "<Ghost: id={0}>", internalUniqueId);
		}

		// -- shared accessors -- 
		static IMultiplayerData multiplayerData { 
			get { return Static.multiplayerData; } }

		static IClock clock { get { return Static.clock; } }

		static readonly Utils.Time kInvalidCachedCoordinatesTime = Utils.Time.minValue;
		static readonly DateTime kInvalidUpdateTime = new DateTime(0);
	}
}
