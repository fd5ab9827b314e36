// Stands in for Parse.ParseACL of the Parse client SDK: who may read and write an object; kept
// with the stored object (the stand-in server does not enforce it).
using System.Collections.Generic;

namespace Parse
{
	public class ParseACL
	{
		readonly string _ownerId;

		public ParseACL()
		{
		}

		public ParseACL(ParseUser owner)
		{
			_ownerId = owner.ObjectId;
		}

		public bool PublicReadAccess { get; set; }
		public bool PublicWriteAccess { get; set; }

		internal Dictionary<string, object> Encode()
		{
			var result = new Dictionary<string, object>
			{
				{ "*", new Dictionary<string, object> { { "read", PublicReadAccess }, { "write", PublicWriteAccess } } }
			};
			if (_ownerId != null)
				result[_ownerId] = new Dictionary<string, object> { { "read", true }, { "write", true } };
			return result;
		}
	}
}
