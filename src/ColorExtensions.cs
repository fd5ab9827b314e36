using UnityEngine;

public static class ColorExtensions {
	/// <summary>
	/// The colour with its alpha replaced.
	/// </summary>
	public static Color WithA( this Color color, float alpha ) {
		color.a = alpha;
		return color;
	}

	/// <summary>
	/// Same as WithA: returns the colour with its alpha replaced (the receiver is a copy).
	/// </summary>
	public static Color SetAlpha( this Color color, float alpha ) {
		return color.WithA( alpha );
	}

	/// <summary>
	/// "RRGGBBAA", as used in rich-text colour tags.
	/// </summary>
	public static string ToHexString( this Color color ) {
		return ToByte( color.r ).ToString( "X2" ) + ToByte( color.g ).ToString( "X2" ) + ToByte( color.b ).ToString( "X2" ) + ToByte( color.a ).ToString( "X2" );
	}

	static byte ToByte( float value ) {
		return ( byte )Mathf.RoundToInt( Mathf.Clamp01( value ) * 255f );
	}
}
