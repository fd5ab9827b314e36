// Stands in for Parse.ParseCloud of the Parse client SDK and the backend's cloud functions the game
// calls, answered from the stored "Playthrough" and "Incident" objects:
//  refreshFeed(incidentLimit, playthroughLimit, clockTime, minVersion, maxVersion, gameSeed) ->
//    { "playthroughs": other users' playthroughs of that seed and version range, latest update first;
//      "incidents": incidents of those playthroughs at or before clockTime, latest first }
//  incidentsForPlaythrough(playthroughId) -> the incidents pointing at that playthrough.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public static class ParseCloud
	{
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			return Task.Run(() => (T)ParseObject.ConvertTo(Call(name, parameters), typeof(T)));
		}

		static object Call(string name, IDictionary<string, object> parameters)
		{
			switch (name)
			{
				case "refreshFeed":
					return RefreshFeed(parameters);
				case "incidentsForPlaythrough":
					return ParseStore.All("Incident").Where(o => PointerId(o, "playthrough") == (string)parameters["playthroughId"]).Cast<object>().ToList();
				default:
					throw new ParseException(ParseException.ErrorCode.ScriptFailed, "Invalid function: \"" + name + "\"");
			}
		}

		static object RefreshFeed(IDictionary<string, object> parameters)
		{
			double minVersion = Convert.ToDouble(parameters["minVersion"]);
			double maxVersion = Convert.ToDouble(parameters["maxVersion"]);
			double gameSeed = Convert.ToDouble(parameters["gameSeed"]);
			double clockTime = Convert.ToDouble(parameters["clockTime"]);
			ParseUser user = ParseUser.CurrentUser;
			string userId = user != null ? user.ObjectId : null;

			var playthroughs = ParseStore.All("Playthrough")
				.Where(o => Number(o, "version") >= minVersion && Number(o, "version") <= maxVersion && Number(o, "gameSeed") == gameSeed
					&& (userId == null || PointerId(o, "user") != userId))
				.OrderByDescending(o => o.UpdatedAt).ToList();
			var playthroughIds = new HashSet<string>(playthroughs.Select(o => o.ObjectId));
			var incidents = ParseStore.All("Incident")
				.Where(o => Number(o, "version") >= minVersion && Number(o, "version") <= maxVersion
					&& playthroughIds.Contains(PointerId(o, "playthrough")) && Number(o, "clockTime") <= clockTime)
				.OrderByDescending(o => Number(o, "clockTime"));
			return new Dictionary<string, object>
			{
				{ "playthroughs", playthroughs.Take(Convert.ToInt32(parameters["playthroughLimit"])).Cast<object>().ToList() },
				{ "incidents", incidents.Take(Convert.ToInt32(parameters["incidentLimit"])).Cast<object>().ToList() }
			};
		}

		static double Number(ParseObject o, string key)
		{
			return o.ContainsKey(key) && ParseStore.IsNumber(o[key]) ? Convert.ToDouble(o[key]) : double.NaN;
		}

		static string PointerId(ParseObject o, string key)
		{
			return o.ContainsKey(key) && o[key] is ParseObject pointer ? pointer.ObjectId : null;
		}
	}
}
