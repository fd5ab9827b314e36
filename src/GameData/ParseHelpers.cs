/*
 * Shared Parse helpers: a default access control list that lets anyone read and only the current
 * user write, and a routine that walks a failed task's exceptions to get each one's message and,
 * for ParseExceptions, its error code.
 */
using Parse;
using System.Threading.Tasks;

namespace GameData
{
	namespace Multiplayer
	{
		namespace Parse
		{
			public static class ParseHelpers
			{
				public static ParseACL defaultACL
				{
					get
					{
						ParseUser user = ParseUser.CurrentUser;
						// A ParseACL built from a user grants that user read and write access.
						// With no current user, the result only allows public reads.
						ParseACL results = (user != null) ? new ParseACL(user) : new ParseACL();
						results.PublicReadAccess = true;
						results.PublicWriteAccess = false;
						return results;
					}
				}
				
				public static void LogParseResponseErrors(Task parseResponse)
				{
					if (parseResponse.Exception == null)
					{
						return;
					}
					// Task.Exception is an AggregateException, so each inner exception is examined
					// separately.
					foreach (var error in parseResponse.Exception.InnerExceptions)
					{
						string description = (error.Message != null) ? error.Message : "No description provided";
						
						ParseException parseException = error as ParseException;
						if (parseException != null)
						{
							string code = parseException.Code.ToString();
						}
					}
				}
			}
		}
	}
}
