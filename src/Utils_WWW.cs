using System;

public static partial class Utils {
	public static partial class WWW {
		public static string EscapeURL( string url ) {
			// Reserved characters such as "/", "?" and "&" are left unescaped.
			string escaped_url = Uri.EscapeUriString( url );
			// '+' is read as a space by some servers, so force-replace it with %20
			escaped_url = escaped_url.Replace( "+", "%20" );
			return escaped_url;
		}
	}
}
