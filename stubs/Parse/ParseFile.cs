// Stands in for Parse.ParseFile of the Parse client SDK: saving stores the bytes under
// ParseStore/files/ and gives the file's file:// Url.
using System;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseFile
	{
		readonly byte[] _data;

		public ParseFile(string name, byte[] data)
		{
			Name = name;
			_data = data;
		}

		internal ParseFile(string name, Uri url)
		{
			Name = name;
			Url = url;
		}

		internal string Name { get; private set; }
		public Uri Url { get; private set; }

		public Task SaveAsync()
		{
			return Task.Run(() => { Url = new Uri(ParseStore.SaveFile(Name, _data)); });
		}
	}
}
