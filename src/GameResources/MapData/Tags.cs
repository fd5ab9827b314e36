/*
 * Copies the transportTypes and continents string lists from a JSON tags token and hands out
 * read-only views of them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

namespace GameResources.MapData
{
    internal class Tags : ITags
    {
        private List<string> _transportTypes;
	    private List<string> _continents;

	    public Tags( JToken tags )
	    {
		    _transportTypes = tags["transportTypes"].ToObject<List<string>>();
		    _continents = tags["continents"].ToObject<List<string>>();
	    }

	    /// <summary>
	    /// Each get wraps the same list in a new read-only view.
	    /// </summary>
	    public ReadOnlyCollection<string> transportTypes { get {return _transportTypes.AsReadOnly();} }

	    public ReadOnlyCollection<string> continents { get {return _continents.AsReadOnly();} }
    }
}
