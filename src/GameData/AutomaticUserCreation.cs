using Parse;
using System;
using System.Linq;
using UserData = Utils.UserData;
using JSON = Utils.JSON;
using Newtonsoft.Json.Linq;

namespace GameData
{
	namespace Multiplayer
	{
		namespace Parse
		{
			public static class AutomaticUserCreation
			{
				/// <summary>
				/// This method sets out to ensure that the local Unity build is logged
				/// into a valid Parse account.
				/// 
				/// We do this automatically to make logging into Parse entirely invisible
				/// to the end user. This is good because it removes the need for
				/// additional user setup before multiplayer will work. It is bad because it is trivial to crack.
				/// 
				/// Steps:
				///		- pull username/password from a json text file stored to disk (multiplayer/parse/user_credentials.json).
				/// 	- if nothing at all is found (eg the first time the game is run), we must create a new Parse account
				/// 		(using a guid as username)
				/// 	- if something is found (perhaps another user credential from a previous install but on this phone)
				/// 		attempt to log in with those credentials, but if no such user exists create a new one.
				/// </summary>
				public static void InitiateLogin()
				{
					// The flag prevents overlapping attempts. It is cleared on every completion
					// path, including a failed user query.
					if (isParseInitialised
					    	&& !loginInProgress)
					{
						loginInProgress = true;
						
						string currentLoggedInUserName = (ParseUser.CurrentUser != null) ? ParseUser.CurrentUser.Username : null;

						UserCredentials userCreds = UserCredentials.GetUserCredentials();
						// A user already signed in under the stored name skips the network
						// entirely.
						if (currentLoggedInUserName == null || currentLoggedInUserName != userCreds.userName)
						{
							Action logInAction = () =>
							{
								var query = ParseUser.Query.WhereEqualTo("username", userCreds.userName);
								query.FindAsync().ContinueWith(t =>
								{
									if (t.IsFaulted || t.IsCanceled)
									{
										ParseHelpers.LogParseResponseErrors(t);
										loginInProgress = false;
										return;
									}
									var queryResults = t.Result;
									// A lookup by username decides whether to log in or sign up,
									// so a stored account that no longer exists on the server is
									// recreated with the same credentials.
									bool userExistsInCloud = queryResults.Count() > 0;
									
									if (userExistsInCloud)
									{
										ParseUser.LogInAsync(userCreds.userName, userCreds.password).ContinueWith(parseResponse =>
										{
											if (parseResponse.IsFaulted || parseResponse.IsCanceled)
											{
												ParseHelpers.LogParseResponseErrors(parseResponse);
											}
											else
											{
												DynamicEvent.Raise("MultiplayerLoggedIn");
											}
											loginInProgress = false;
										});
									}
									else
									{
										ParseUser user = new ParseUser
										{
											Username = userCreds.userName,
											Password = userCreds.password
										};
										// The account gets public read access and no public write
										// access.
										user.ACL = ParseHelpers.defaultACL;
										user.SignUpAsync().ContinueWith(parseResponse =>
										{
											if (parseResponse.IsFaulted || parseResponse.IsCanceled)
											{
												ParseHelpers.LogParseResponseErrors(parseResponse);
											}
											else
											{
												DynamicEvent.Raise("MultiplayerLoggedIn");
											}
											loginInProgress = false;
										});
									}
								});
							};
							
							if (currentLoggedInUserName != null)
							{
								// Log out of the existing account
								ParseUser.LogOutAsync().ContinueWith(task =>
					             {
									if (task.IsFaulted)
					                {
										ParseHelpers.LogParseResponseErrors(task);
										// The flag is cleared here because logInAction, which
										// would clear it otherwise, never runs on this path.
										loginInProgress = false;
					                }
					                else
					                {
										// Log into the created user
										logInAction.Invoke();
					                }
					             });
							}
							else
							{
								// Log into the identified user
								logInAction.Invoke();
							}
						}
						else
						{
							DynamicEvent.Raise("MultiplayerLoggedIn");
							loginInProgress = false;
						}
					}
				}
				
				private struct UserCredentials
				{
					enum SetupType 
					{
						Unique
					}
					
					private UserCredentials(SetupType setupType)
					{
						// Random GUIDs make the name unique and the password unguessable; the
						// prefix marks these accounts as created automatically.
						_userName = "UNITY_" + System.Guid.NewGuid().ToString();
						_password = System.Guid.NewGuid().ToString();
						_existingUser = false;
					}
					
					public string userName
					{
						get {return _userName;}
						private set {_userName = value;}
					}
					
					public string password
					{
						get {return _password;}
						private set {_password = value;}
					}
					
					public bool newUser
					{
						get {return !_existingUser;}
						set {_existingUser = !value;}
					}
					
					public bool existingUser
					{
						get {return _existingUser;}
						private set {_existingUser = value;}
					}
					
					private const string credentialsUserDataLocation = "Multiplayer/Parse/user_credentials.json";
					
					public static UserCredentials GetUserCredentials()
					{
						// The default struct has _existingUser false, so it reads as a new user
						// until valid stored credentials are found.
						UserCredentials results = new UserCredentials();
						
						string result_string = UserData.ReadString(credentialsUserDataLocation);
						if (result_string != null)
						{
							JToken rootResultObject = JSON.Deserialise(result_string);
							string userName = rootResultObject.ChildAsObject<string>("UserName");
							string password = rootResultObject.ChildAsObject<string>("Password");
							// Both fields must be non-empty; anything else is treated as a new
							// user and the file is overwritten.
							if (string.IsNullOrEmpty(userName) == false
							    		&& string.IsNullOrEmpty(password) == false) // this indicates file's syntax isn't recoginsed 
							{
								results.userName = userName;
								results.password = password;
								results.newUser = false;
							}
						}
						
						if (results.newUser)
						{
							results = new UserCredentials(SetupType.Unique);
							{
								JObject tempUser = new JObject
								{
									{"UserName", results.userName},
									{"Password", results.password}
								};
								// The credentials are saved before any network call so later
								// launches reuse the same account even if sign-up fails.
								UserData.WriteString(credentialsUserDataLocation, tempUser.ToString());
							}
						}
						return results;
					}
					
					public bool GetIsValid()
					{
						return !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password);
					}
					
					string _userName;
					string _password;
					bool _existingUser;
				}
				
				/// <summary>
				/// Parse counts as initialised when the current user can be queried without an exception.
				/// </summary>
				public static bool isParseInitialised
				{
					get 
					{
						// Parse counts as initialised when reading CurrentUser does not throw.
						bool result = true;
						try
						{
							ParseUser currentUser = ParseUser.CurrentUser;
							Utils.Unused<ParseUser>(currentUser);
						}
						catch (Exception)
						{
							result = false;
						}
						return result;
					}
				}
				
				public static bool isLoggedIn
				{
					get 
					{
						return isParseInitialised && ParseUser.CurrentUser != null;
					}
				}
				
				public static bool loginInProgress { get; private set; }
				
				public static void LogOut()
				{
					// Blocks the calling thread until the login finishes. Since the flag is
					// cleared on Parse continuations, calling this from the thread they need would
					// wait forever.
					while (loginInProgress)
					{
						System.Threading.Thread.Sleep(100);
					}
					ParseUser.LogOut();
				}
			}
		}
	}
}
