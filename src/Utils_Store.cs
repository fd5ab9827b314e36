/*
 * Puts a game store behind IStore: sign-in state, ownership validation, achievements, and integer
 * or float stats. currentStore creates one implementation lazily, chosen by storeName from two
 * build flags or, when both are false, from a Store command-line value. Activator builds it, and
 * callers must still call Initialise. The Galaxy and Steam backends wrap their SDKs and pump them
 * through a periodic updater. Store_None keeps achievements and stats as JSON in a Utils.UserData
 * entry. The SDK backends return false and zero values while they are not initialised.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Galaxy.Api;
using Steamworks;

public static partial class Utils {
	public static partial class Store {
		/// <summary>
		/// Uncertain is returned whenever a backend cannot check ownership; the Galaxy and None
		/// backends always return it.
		/// </summary>
		public enum ValidationResult {
			Passed,
			Uncertain,
			Failed
		};

		/// <summary>
		/// The contract shared by the backends. The bool results of the achievement and stat
		/// methods report whether the store call succeeded, while out parameters carry the values
		/// themselves.
		/// </summary>
		public interface IStore {
			bool isInitialised { get; }

			void Initialise();
			void ShutDown();

			void ValidateAsync( Action< ValidationResult > asyncResultHandler );

			string storeName { get; }
			string displayName { get; }

			bool GetIfHasAchievement( string achievementName, out bool achieved );
			bool GiveAchievement( string achievementName );
			bool ClearAchievement( string achievementName );

			bool GetStat( string statName, out int value );
			bool SetStat( string statName, int value );
			bool GetStat( string statName, out float value );
			bool SetStat( string statName, float value );

			bool ResetStatsAndAchievements();
		}

		public const string kStoreName_Steam = "Steam";
		public const string kStoreName_GoGGalaxy = "GoGGalaxy";
		public const string kStoreName_None = "None";

		/// <summary>
		/// With these values, storeName returns the Galaxy name without consulting the command
		/// line.
		/// </summary>
		public static readonly bool kSteamBuild = false;
		public static readonly bool kGoGGalaxyBuild = true;

		private static IStore _currentStore;

		public static IStore currentStore {
			get {
				// The store is created on first access. A failed Initialise does not clear it, so
				// later accesses return the same instance.
				if( _currentStore == null ) {
					CreateStore();
				}
				return _currentStore;
			}
		}

		public static void DestroyStore() {
			// Only an initialised store is shut down and forgotten; an uninitialised one stays as
			// currentStore.
			if( ( currentStore != null ) && ( currentStore.isInitialised ) ) {
				currentStore.ShutDown();
				_currentStore = null;
			}
		}

		public static string storeName {
			get {
				if( kSteamBuild ) {
					return kStoreName_Steam;
				}
				else if( kGoGGalaxyBuild ) {
					return kStoreName_GoGGalaxy;
				}
				else {
					const string storeArg = "Store";

					// Reads the value after the Store option, for example "-Store steam", and
					// compares it case-insensitively. Anything else falls through to None.
					var storeArgs = Utils.CommandLine.GetArgumentsFor( storeArg );
					if( storeArgs != null && storeArgs.Length >= 1 ) {
						var selectedStore = storeArgs[ 0 ].ToLower();
						if( selectedStore.ToLower() == kStoreName_Steam.ToLower() ) {
							return kStoreName_Steam;
						}
						else if( selectedStore.ToLower() == kStoreName_GoGGalaxy.ToLower() ) {
							return kStoreName_GoGGalaxy;
						}
					}
				}
				return kStoreName_None;
			}
		}

		private static void CreateStore() {
			var storeTypeToCreate = ChooseStoreToCreate();
			// Activator needs a public parameterless constructor, and each backend declares one.
			_currentStore = ( IStore )Activator.CreateInstance( storeTypeToCreate );
		}

		private static Type ChooseStoreToCreate() {
			// Unknown names fall through to the default case and get Store_None.
			switch( storeName ) {
				case kStoreName_Steam:			return typeof( Impl.Store_Steam );
				case kStoreName_GoGGalaxy:		return typeof( Impl.Store_GoGGalaxy );
				case kStoreName_None:
				default:						return typeof( Impl.Store_None );
			}
		}

		public static partial class Impl {
			public class Store_GoGGalaxy : IStore {
				public const string kClientId = "<GOG_CLIENT_ID>";
				public const string kClientSecret = "<GOG_CLIENT_SECRET>";

				public Store_GoGGalaxy() {}

				public bool sdkInitialised {
					get { return _sdkInitialised; }
					private set { _sdkInitialised = value; }
				}					

				public bool isInitialised {
					// Ready only when the SDK is up and the user is signed in. The sign-in check
					// catches SDK exceptions and reports false.
					get { return ( sdkInitialised && isSignedIn ); }
				}

				/// <summary>
				/// The finalizer shuts the SDK down if the instance is collected while the SDK is
				/// still up. Finalizers run on the finalizer thread, not the main thread.
				/// </summary>
				~Store_GoGGalaxy() {
					if( sdkInitialised ) {
						ShutDown();
					}
				}

				public void Initialise() {
					if( sdkInitialised == false ) {
						try {
							// The flag is set before Init, so an "already initialized" failure
							// still leaves the store marked as up. Any other exception clears the
							// flag, and the game continues without the SDK; its log calls only
							// exist in DEBUG builds.
							sdkInitialised = true;
							GalaxyInstance.Init( kClientId, kClientSecret );
						}
						catch( Exception exception ) {
							var exceptionMessage = exception.ToString();
							if( exceptionMessage.Contains( "InvalidStateError: Galaxy already initialized" ) == true ) {
								Utils.Log( "GOG Galaxy initialized previously. Error probably" +
										   " crept in in a previous initialisation at some point.");
							}
							else {
								sdkInitialised = false;
								Utils.Log("\nGalaxy Exception! " + exception);
								Utils.Log("\nProceeding without GOG Galaxy support!");
							}
						}
						// Sign-in and the updater only start after Init succeeded or had already
						// run. The updater then drives OnPeriodicUpdate under this store's name.
						if( sdkInitialised ) {
							InitialiseSignIn();
							_updater = Updater.CreateUpdater( kStoreName_GoGGalaxy, OnPeriodicUpdate );
						}
					}
					else {
						Utils.Log( "SDK already initialised" );
					}
				}

				public void ShutDown() {
					// The updater is destroyed first, so no periodic update runs against a
					// shut-down SDK.
					_updater.DestroyUpdater();
					_updater = null;

					GalaxyInstance.Shutdown();

					sdkInitialised = false;
				}

				public void OnPeriodicUpdate() {
					if( sdkInitialised ) {
						var userInstance = user;
						// Reading the logged-on status before ProcessData lets a sign-in that
						// completes during this pump show up as a false-to-true change, which
						// triggers the first request for stats and achievements.
						var lastLoggedOnStatus = userInstance.IsLoggedOn();
						GalaxyInstance.ProcessData();

						// We have a sign-in event, i.e. we have logged in since the last update
						if( ( lastLoggedOnStatus == false ) && userInstance.IsLoggedOn() ) {
							stats.RequestUserStatsAndAchievements();
						}
					}
				}

				public void ValidateAsync( Action< ValidationResult > asyncResultHandler ) {
					// No ownership check is made for this store; the handler is called before this
					// method returns.
					asyncResultHandler( ValidationResult.Uncertain );
				}

				public string storeName {
					get { return kStoreName_GoGGalaxy; }
				}

				public string displayName {
					get {
						if( isInitialised ) {
							try {
								return friends.GetPersonaName();
							}
							catch( Exception ) {
								// GetPersonaName apparently throws an exception if you're not signed in
								return null;
							}
						}
						return null;
					}
				}

				public bool GetIfHasAchievement( string achievementName, out bool achieved ) {
					if( isInitialised ) {
						if( achievementName != null ) {
							// The SDK fills both values by reference; only the achieved flag is
							// passed out.
							bool achieved_temp = false;
							uint unlockTime = 0;

							try {
								stats.GetAchievement( achievementName, ref achieved_temp, ref unlockTime );
							}
							catch( Exception ) {
								achieved = false;
								return false;
							}

							achieved = achieved_temp;

							return true;
						}
						achieved = false;
						return false;
					}
					achieved = false;
					return false;
				}

				public bool GiveAchievement( string achievementName ) {
					if( isInitialised ) {
						if( achievementName != null ) {
							try {
								// Each change is followed by StoreStatsAndAchievements so that it
								// is sent. A throw from either call turns into false.
								stats.SetAchievement( achievementName );
								stats.StoreStatsAndAchievements();
							}
							catch( Exception ) {
								return false;
							}

							return true;
						}
						return false;
					}
					return false;
				}

				public bool ClearAchievement( string achievementName ) {
					if( isInitialised ) {
						if( isInitialised ) {
							try {
								stats.ClearAchievement( achievementName );
								stats.StoreStatsAndAchievements();
							}
							catch( Exception ) {
								return false;
							}

							return true;
						}
						return false;
					}
					return false;
				}

				public bool GetStat( string statName, out int value ) {
					if( isInitialised ) {
						if( statName != null ) {
							try {
								// Any exception from the SDK becomes false, with value set to 0.
								value = stats.GetStatInt( statName );
							}
							catch( Exception ) {
								value = 0;
								return false;
							}

							return true;
						}

						value = 0;
						return false;
					}
					value = 0;
					return false;
				}

				public bool SetStat( string statName, int value ) {
					if( isInitialised ) {
						if( statName != null ) {
							try {
								// Every successful set is stored straight away, which means one
								// store call per stat change.
								stats.SetStatInt( statName, value );
								stats.StoreStatsAndAchievements();
							}
							catch( Exception ) {
								return false;
							}

							return true;
						}
						return false;
					}
					return false;
				}

				public bool GetStat( string statName, out float value ) {
					if( isInitialised ) {
						if( statName != null ) {
							try {
								value = stats.GetStatFloat( statName );
							}
							catch( Exception ) {
								value = 0f;
								return false;
							}

							return true;
						}

						value = 0f;
						return false;
					}
					value = 0f;
					return false;
				}

				public bool SetStat( string statName, float value ) {
					if( isInitialised ) {
						if( statName != null ) {
							try {
								stats.SetStatFloat( statName, value );
								stats.StoreStatsAndAchievements();
							}
							catch( Exception ) {
								return false;
							}

							return true;
						}
						return false;
					}

					value = 0;
					return false;
				} 

				public bool ResetStatsAndAchievements() {
					if( isInitialised ) {
						try {
							// Resets everything and stores the result. Unlike the Steam and None
							// backends, this is not limited to debug builds.
							stats.ResetStatsAndAchievements();
							stats.StoreStatsAndAchievements();
						}
						catch( Exception ) {
							return false;
						}

						return true;
					}
					return false;
				}

				private void InitialiseSignIn() {
					// Only starts sign-in; completion is noticed later through IsLoggedOn in
					// OnPeriodicUpdate.
					user.SignIn();
				}

				private bool isSignedIn {
					get {
						try {
							return user.IsLoggedOn();
						}
						catch( Exception ) {
							return false;
						}
					}
				}

				private static IUser user {
					get {
						// Each access asks GalaxyInstance for the interface rather than caching
						// it.
						return GalaxyInstance.User();
					}
				}

				private static IFriends friends {
					get {
						return GalaxyInstance.Friends();
					}
				}

				private static IStats stats {
					get {
						return GalaxyInstance.Stats();
					}
				}
				
				private bool _sdkInitialised = false;

				private Updater _updater; 
			} 

			/// <summary>
			/// An offline backend that keeps achievements and stats in one serialised UserData
			/// record under a single Utils.UserData key. Initialise must run first, since every
			/// method below reads _userData.
			/// </summary>
			public class Store_None : IStore {
				public Store_None() {}

				public bool isInitialised {
					// Ready once Initialise has loaded or created the record; ShutDown clears it.
					get { return _userData != null; }
				}

				public void Initialise() {
					ReadUserData();
				}

				public void ShutDown() {
					_userData = null;
				}

				public void ValidateAsync( Action< ValidationResult > asyncResultHandler ) {
					asyncResultHandler( ValidationResult.Uncertain );
				}

				public string storeName {
					get { return kStoreName_None; }
				}

				public string displayName {
					get { return null; }
				}

				public bool GetIfHasAchievement( string achievementName, out bool achieved ) {
					var achievements = _userData.achievements;
					
					// Always reports success; only the achieved flag says whether the name is
					// present.
					achieved = achievements.Contains( achievementName );
					return true;
				}

				public bool GiveAchievement( string achievementName ) {
					var achievements = _userData.achievements;

					achievements.Add( achievementName );
					// Each change rewrites the whole record through WriteUserData.
					WriteUserData();
					return true;
				}

				public bool ClearAchievement( string achievementName ) {
					var achievements = _userData.achievements;
					
					achievements.Remove( achievementName );
					WriteUserData();
					return true;
				}

				public bool GetStat( string statName, out int value ) {
					var stats_int = _userData.stats_int;
					int value_temp = 0;
					// A missing stat reads as 0 and still reports success, so callers cannot tell
					// a missing stat from a zero.
					if( stats_int.TryGetValue( statName, out value_temp ) ) {
						value = value_temp;
						return true;
					}

					value = 0;
					return true;
				}

				public bool SetStat( string statName, int value ) {
					var stats_int = _userData.stats_int;
					stats_int[ statName ] = value;
					WriteUserData();
					return true;
				}

				public bool GetStat( string statName, out float value ) {
					var stats_float = _userData.stats_float;
					float value_temp = 0f;
					if( stats_float.TryGetValue( statName, out value_temp ) ) {
						value = value_temp;
						return true;
					}

					value = 0;
					return true;
				}

				public bool SetStat( string statName, float value ) {
					var stats_float = _userData.stats_float;
					stats_float[ statName ] = value;
					WriteUserData();
					return true;
				}

				public bool ResetStatsAndAchievements() {
					// This is only for convenience (obviously we could just delete the file and restart the game)
					// so return false to indicate that it wasn't completed
					if( UnityEngine.Debug.isDebugBuild ) {
						// A fresh record replaces the old one and is written immediately, clearing
						// everything in one step.
						_userData = new UserData();
						WriteUserData();
						return true;
					}
					return false;
				}

				private void ReadUserData() {
					// A missing entry starts a new empty record. An existing entry holds JSON
					// produced by WriteUserData.
					if( Utils.UserData.Exists( kUserDataLocation ) ) {
						var dataRaw = Utils.UserData.ReadString( kUserDataLocation );
						_userData = JsonConvert.DeserializeObject< UserData >( dataRaw );
					}
					else {
						_userData = new UserData();
					}
				}

				private void WriteUserData() {
					// A null record removes the entry instead of writing "null".
					if( _userData != null ) {
						var dataRaw = JsonConvert.SerializeObject( _userData );
						Utils.UserData.WriteString( kUserDataLocation, dataRaw ); 
					}
					else {
						Utils.UserData.RemoveEntry( kUserDataLocation );
					}
				} 

				private const string kUserDataLocation = "Store/None/AchievementData";

				[Serializable] 
				private class UserData {
					public UserData() {}

					public ICollection< string >			achievements = new HashSet< string >();
					public IDictionary< string, int >		stats_int = new Dictionary< string, int >();
					public IDictionary< string, float >		stats_float = new Dictionary< string, float >();
				}

				private Utils.Store.Impl.Store_None.UserData _userData; 
			}

			/// <summary>
			/// Wraps Steamworks.NET. _isInitialised is static, so every instance shares one SDK
			/// state.
			/// </summary>
			public class Store_Steam : IStore {
				public Store_Steam() {}

				public bool isInitialised {
					get { return _isInitialised; }
				}

				~Store_Steam() {
					if( isInitialised ) {
						ShutDown();
					}
				}

				public void Initialise() {
					// The Steamworks.NET packsize and DLL checks must pass before any other SDK
					// call.
					if( Packsize.Test() == false ) {
						return; // Steam packsize test failed
					}

					if ( DllCheck.Test() == false ) {
						return; // Steam version test failed
					}

					try {
						// RestartAppIfNecessary returns true when the game must be relaunched
						// through the Steam client, and this process then quits.
						if ( SteamAPI.RestartAppIfNecessary( (AppId_t)appId ) ) {
							UnityEngine.Application.Quit();
							return; // Steam appId Check failed. Shutting down
						}
					}
					catch ( System.DllNotFoundException ) {
						return; // Steam could not be initialized - the dll was not found
					}

					// Init's result is stored directly, and the updater is only created when Init
					// succeeds.
					_isInitialised = SteamAPI.Init();
					if( _isInitialised == false ) {
						Utils.Log("[Steamworks.NET] SDK failed." );
						return;
					}

					_updater = Updater.CreateUpdater( kStoreName_Steam, OnPeriodicUpdate );
					_isInitialised = true;
				}

				public void ShutDown() {
					// Cleared first, so isInitialised checks report false during the rest of
					// shutdown.
					_isInitialised = false;

					_updater.DestroyUpdater();
					_updater = null;

					_displayName = null;

					// See the tail end of https://partner.steamgames.com/doc/api/ISteamUser#BeginAuthSession
					SteamUser.EndAuthSession( GetSteamUserId() );

					SteamAPI.Shutdown();
				}

				public void ValidateAsync( Action< ValidationResult > asyncResultHandler ) {
					// See https://partner.steamgames.com/doc/api/ISteamUser#BeginAuthSession
					// See https://partner.steamgames.com/doc/features/auth

					var result = ValidationResult.Uncertain;
					// Only an initialised client requests a ticket; otherwise the result stays
					// Uncertain.
					if( isInitialised ) {
						// Client-side check only: get a ticket for ourselves and begin an auth session with it
						int MAX_AUTH_TICKET_SIZE = 2048;
						var token = new byte[ MAX_AUTH_TICKET_SIZE ];
						UInt32 pcbTicket;

						// The ticket bytes are written into the buffer and their real length into
						// pcbTicket, which is the length BeginAuthSession is given.
						SteamUser.GetAuthSessionTicket( token, MAX_AUTH_TICKET_SIZE, out pcbTicket );

						EBeginAuthSessionResult eBeginAuthSessionResult = SteamUser.BeginAuthSession( token, ( int ) pcbTicket, GetSteamUserId() );
						if( eBeginAuthSessionResult == EBeginAuthSessionResult.k_EBeginAuthSessionResultOK ) {
							result = ValidationResult.Passed;
						}
						else {
							// We failed to start an auth session. Likely a ticket problem at user level
							result = ValidationResult.Failed;
						}
					}
					// The handler is called before this method returns.
					asyncResultHandler( result );
				}

				public string storeName {
					get {
						return kStoreName_Steam;
					}
				}				

				public string displayName {
					get {
						if( isInitialised ) {
							// The persona name is fetched once and cached until ShutDown clears
							// it.
							if( _displayName == null ) {
								_displayName = SteamFriends.GetPersonaName();
							}
							return _displayName;
						}
						return null;
					}
				}

				public bool GetIfHasAchievement( string achievementName, out bool achieved ) {
					if( isInitialised ) {
						// GetAchievement's return value says whether the query worked, and
						// achieved carries the actual state.
						if( SteamUserStats.GetAchievement( achievementName, out achieved ) ) {
							return true;
						}
					}
					achieved = false;
					return false;
				}

				public bool GiveAchievement( string achievementName ) {
					if( isInitialised ) {
						var res = SteamUserStats.SetAchievement( achievementName );
						// StoreStats only runs when the set succeeded; the return value reports
						// only that the SDK was initialised.
						if( res ) {
							SteamUserStats.StoreStats();
						}

						return true;
					}
					return false;
				}

				public bool ClearAchievement( string achievementName ) {
					if( isInitialised ) {
						var res = SteamUserStats.ClearAchievement( achievementName );
						if ( res ) {
							SteamUserStats.StoreStats();
						}

						return true;
					}
					return false;
				}

				public bool GetStat( string statName, out int value ) {
					if( isInitialised ) {
						return SteamUserStats.GetStat( statName, out value );
					}

					value = 0;
					return false;
				}

				public bool SetStat( string statName, int value ) {
					if( isInitialised ) {
						// Unlike the achievement methods, the stat setters return the SDK's own
						// result.
						var res = SteamUserStats.SetStat( statName, value );
						if ( res ) {
							SteamUserStats.StoreStats();
						}
						return res;
					}
					return false;
				}


				public bool GetStat( string statName, out float value ) {
					if( isInitialised ) {
						return SteamUserStats.GetStat( statName, out value );
					}

					value = 0.0f;
					return false;
				}

				public bool SetStat( string statName, float value ) {
					if( isInitialised ) {
						var res = SteamUserStats.SetStat( statName, value );
						if ( res ) {
							SteamUserStats.StoreStats();
						}
						return res;
					}

					return false;
				}

				public bool ResetStatsAndAchievements() {
					// This is only for convenience (obviously we could just delete the file and restart the game)
					// so return false to indicate that it wasn't completed
					if( UnityEngine.Debug.isDebugBuild ) {
						// Passing true also resets achievements, and StoreStats only runs when the
						// reset succeeded.
						bool result = SteamUserStats.ResetAllStats( true );
						if( result ) {
							SteamUserStats.StoreStats();
						}
						return result;
					}
					return false;
				}

				private void OnPeriodicUpdate() {
					// Reading displayName fills its cache while the SDK is up, then RunCallbacks
					// dispatches any pending Steam callbacks.
					Utils.Unused( displayName );
					SteamAPI.RunCallbacks();
				}

				private CSteamID GetSteamUserId() {
					if( isInitialised ) {
						return SteamUser.GetSteamID();
					}

					// Nil stands for no user while the SDK is down.
					return CSteamID.Nil;
				}

				public const uint appId = 0; // Steam app id

				private static bool _isInitialised = false;

				private string _displayName;

				private Updater _updater;
			}
		}
	}
}
