/*
 * Builds a List<T> from parameters, or a read-only wrapper around a new list that throws on
 * mutation and that nothing else holds.
 */
using System.Collections.Generic;

public static partial class Utils {
	public static partial class List {
		public static System.Collections.Generic.List< T > Create< T >( params T[] values ) {
			return new System.Collections.Generic.List< T >( values );
		}

		public static IList< T > CreateReadOnly< T >( params T[] values ) {
			var list = new System.Collections.Generic.List< T >( values );
			return list.AsReadOnly();
		}
	}
}
