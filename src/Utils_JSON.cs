/*
 * Thin wrappers over Json.NET: parsing to a JToken, indented serialisation, and ToObject, which
 * turns a token tree into plain .NET values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

using System.Collections.Generic;
using System.Security.Cryptography;

public static partial class Utils {
	public static partial class JSON {
		public static JToken Deserialise( string jsonString ) {
			return JToken.Parse( jsonString );
		}

		public static string Serialise( JObject jObject ) {
			return jObject.ToString( Newtonsoft.Json.Formatting.Indented );
		}

		public static object ToObject( JToken token ) {
			// Recursion maps objects to Dictionary<string, object> and arrays to List<object>, and
			// treats every other token as a JValue. For example, {"a":[1,"x"]} becomes a
			// dictionary whose key "a" holds a list of 1L and "x".
			if( token.Type == JTokenType.Object ) {
				var obj = new Dictionary< string, object >();
				foreach( JProperty p in token ) {
					obj.Add( p.Name, ToObject( p.Value ) );
				}
				return obj;
			} else if( token.Type == JTokenType.Array ) {
				var arr = new List< object >();
				foreach( JToken t in token ) {
					arr.Add( ToObject( t ) );
				}
				return arr;
			} else {
				return ( ( JValue ) token ).Value;
			}
		}
	}
}
