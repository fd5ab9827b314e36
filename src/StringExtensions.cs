using System.Globalization;
using UnityEngine;

public static class StringExtensions {
	public static string ToUpperFirstCharacter( this string text ) {
		return string.IsNullOrEmpty( text ) ? text : char.ToUpper( text[ 0 ] ) + text.Substring( 1 );
	}

	public static string ToLowerFirstCharacter( this string text ) {
		return string.IsNullOrEmpty( text ) ? text : char.ToLower( text[ 0 ] ) + text.Substring( 1 );
	}

	/// <summary>
	/// "rrggbb" or "rrggbbaa" (an optional leading '#') as a colour; alpha is opaque when not given.
	/// </summary>
	public static Color HexToColor( this string hex ) {
		hex = hex.TrimStart( '#' );
		var r = byte.Parse( hex.Substring( 0, 2 ), NumberStyles.HexNumber );
		var g = byte.Parse( hex.Substring( 2, 2 ), NumberStyles.HexNumber );
		var b = byte.Parse( hex.Substring( 4, 2 ), NumberStyles.HexNumber );
		var a = hex.Length >= 8 ? byte.Parse( hex.Substring( 6, 2 ), NumberStyles.HexNumber ) : ( byte )255;
		return new Color32( r, g, b, a );
	}

	/// <summary>
	/// "{x, y}" or "(x, y)" as a Vector2 (see Utils.Maths.Vector2FromiOSString).
	/// </summary>
	public static Vector2 Vector2FromiOSString( this string text ) {
		return Utils.Maths.Vector2FromiOSString( text );
	}
}
