// Stands in for Parse.ParseQuery<T> of the Parse client SDK: finds stored objects of one class
// whose keys equal the values asked.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseQuery<T> where T : ParseObject
	{
		readonly string _className;
		readonly List<KeyValuePair<string, object>> _equalTo;

		internal ParseQuery(string className) : this(className, new List<KeyValuePair<string, object>>())
		{
		}

		ParseQuery(string className, List<KeyValuePair<string, object>> equalTo)
		{
			_className = className;
			_equalTo = equalTo;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			return new ParseQuery<T>(_className, _equalTo.Append(new KeyValuePair<string, object>(key, value)).ToList());
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			// Returns every matching record in this stub, unlike the Parse server, which returns
			// at most 100 results unless the query sets a limit.
			return Task.Run(() => (IEnumerable<T>)ParseStore.All(_className).Where(Matches).Cast<T>().ToList());
		}

		public Task<T> GetAsync(string objectId)
		{
			return Task.Run(() =>
			{
				var result = ParseStore.All(_className).FirstOrDefault(o => o.ObjectId == objectId && Matches(o));
				if (result == null)
					throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results found for query.");
				return (T)result;
			});
		}

		bool Matches(ParseObject o)
		{
			return _equalTo.All(c => o.ContainsKey(c.Key) && ParseStore.SameValue(o[c.Key], c.Value));
		}
	}
}
