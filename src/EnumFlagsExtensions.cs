using System;

/// <summary>
/// Tests and clears the bits of a [Flags] enum value.
/// </summary>
public static class EnumFlagsExtensions {
	/// <summary>
	/// True when every flag set in flags is also set in value.
	/// </summary>
	public static bool HasFlags<T>( this T value, T flags ) where T : struct, Enum {
		long bits = Convert.ToInt64( flags );
		return ( Convert.ToInt64( value ) & bits ) == bits;
	}

	/// <summary>
	/// Returns value with every flag set in flags cleared.
	/// </summary>
	public static T ClearFlags<T>( this T value, T flags ) where T : struct, Enum {
		return (T)Enum.ToObject( typeof( T ), Convert.ToInt64( value ) & ~Convert.ToInt64( flags ) );
	}
}
