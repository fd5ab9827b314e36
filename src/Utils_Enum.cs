/*
 * Parses an enum value by name only. T must be an enum, or ArgumentException is thrown. Any string
 * that parses as an int is rejected, so "2" fails even when 2 is a defined value. Unknown names
 * give false and the default value.
 */
using System;

public static partial class Utils {
	public static partial class Enum {
		public static bool TryParseEnum< T >( string value, out T enumValue ) where T : struct, IConvertible {
			if ( !typeof( T ).IsEnum )
				throw new ArgumentException( "T must be an enumerated type." );

			int intValue;
			if( int.TryParse(value, out intValue) ) {
				enumValue = default( T );
				return false;
			}
			try {
				enumValue = (T) System.Enum.Parse( typeof( T ), value );
				return true;
			}
			catch( ArgumentException ) {
				enumValue = default( T );
				return false;
			}
		}
	}
}
