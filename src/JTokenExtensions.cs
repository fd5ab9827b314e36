using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reading values out of JSON data and save tokens.
/// </summary>
public static class JTokenExtensions {
	/// <summary>
	/// The child under key as a T; defaultValue when the key is absent or holds null. A present
	/// value that doesn't convert throws.
	/// </summary>
	public static T ChildAsObject< T >( this JToken token, string key, T defaultValue = default( T ) ) {
		var child = token[ key ];
		return IsAbsent( child ) ? defaultValue : As< T >( child );
	}

	/// <summary>
	/// Like ChildAsObject, but a value that doesn't convert to T also gives defaultValue.
	/// </summary>
	public static T TryChildAsObject< T >( this JToken token, string key, T defaultValue = default( T ) ) {
		var child = token[ key ];
		return IsAbsent( child ) ? defaultValue : child.TryToObject( defaultValue );
	}

	/// <summary>
	/// The token as a T, or defaultValue when it doesn't convert (e.g. an object or list read as a string).
	/// </summary>
	public static T TryToObject< T >( this JToken token, T defaultValue = default( T ) ) {
		try {
			return As< T >( token );
		}
		catch( Exception e ) when( e is JsonException || e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException ) {
			return defaultValue;
		}
	}

	/// <summary>
	/// Loads the value saved under saveKey (see Utils.Save.DoLoadFor).
	/// </summary>
	public static T DoLoadFor< T >( this JToken rootSaveData, string saveKey ) {
		return Utils.Save.DoLoadFor< T >( rootSaveData, saveKey );
	}

	static bool IsAbsent( JToken child ) {
		return child == null || child.Type == JTokenType.Null;
	}

	// A type built from its data token (a public constructor taking a JToken) is built that way;
	// anything else goes through the JSON serializer.
	static T As< T >( JToken token ) {
		var fromToken = typeof( T ).GetConstructor( new[] { typeof( JToken ) } );
		return fromToken != null ? ( T )fromToken.Invoke( new object[] { token } ) : token.ToObject< T >();
	}
}
