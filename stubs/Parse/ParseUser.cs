// Stands in for Parse.ParseUser of the Parse client SDK: users kept in the store's "_User" class
// with their password; sign-up, log-in and the signed-in CurrentUser, which can only be read once
// a ParseInitializeBehaviour has set the client up.
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseUser : ParseObject
	{
		static volatile ParseUser current;
		string _password;

		public ParseUser() : base("_User")
		{
		}

		public string Username
		{
			get { return ContainsKey("username") ? (string)this["username"] : null; }
			set { this["username"] = value; }
		}

		public string Password
		{
			set { _password = value; }
		}

		public static ParseUser CurrentUser
		{
			get
			{
				if (!ParseStore.initialised)
					throw new System.InvalidOperationException("The Parse client is not initialised.");
				return current;
			}
		}

		public static ParseQuery<ParseUser> Query
		{
			get { return new ParseQuery<ParseUser>("_User"); }
		}

		public Task SignUpAsync()
		{
			var changes = TakeChanges();
			changes["password"] = _password;
			string username = Username;
			return Task.Run(() =>
			{
				Save(changes, records =>
				{
					if (records.Values.Any(record => ParseStore.Text(record, "username") == username))
						throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
				});
				current = this;
			});
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return Task.Run(() =>
			{
				var match = ParseStore.Load("_User").FirstOrDefault(kv => ParseStore.Text(kv.Value, "username") == username
					&& ParseStore.Text(kv.Value, "password") == password);
				if (match.Key == null)
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
				var user = (ParseUser)FromRecord("_User", match.Key, match.Value);
				current = user;
				return user;
			});
		}

		public static Task LogOutAsync()
		{
			return Task.Run(() => LogOut());
		}

		public static void LogOut()
		{
			current = null;
		}
	}
}
