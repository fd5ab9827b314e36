// Stands in for Parse.ParseAnalytics of the Parse client SDK: events are not recorded.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
	public static class ParseAnalytics
	{
		public static Task TrackEventAsync(string name, IDictionary<string, string> dimensions)
		{
			return Task.CompletedTask;
		}
	}
}
