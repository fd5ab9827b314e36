using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

/// <summary>
/// Helpers on lists, arrays and other collections. Random picks use the global Utils.Random.
/// </summary>
public static class ListExtensions {
	public static ReadOnlyCollection< T > AsReadOnly< T >( this IList< T > list ) {
		return new ReadOnlyCollection< T >( list );
	}

	/// <summary>
	/// A read-only view of a collection that is not a list (e.g. a set or a dictionary's keys).
	/// </summary>
	public static Utils.ReadOnlySet< T > AsReadOnly< T >( this ICollection< T > collection ) {
		return new Utils.ReadOnlySet< T >( collection );
	}

	/// <summary>
	/// Adds each of items to the collection, in order.
	/// </summary>
	public static void AddRange< T >( this ICollection< T > collection, IEnumerable< T > items ) {
		foreach( var item in items ) {
			collection.Add( item );
		}
	}

	public static T GetRandomItem< T >( this IEnumerable< T > items ) {
		var list = items as IList< T > ?? items.ToList();
		return list[ Utils.Random.RandomInt( 0, list.Count ) ];
	}

	public static bool IsNullOrEmpty< T >( this IEnumerable< T > items ) {
		return items == null || !items.Any();
	}

	public static bool IsEmpty< T >( this IEnumerable< T > items ) {
		return !items.Any();
	}

	public static List< T > CopyShallow< T >( this IEnumerable< T > items ) {
		return new List< T >( items );
	}

	public static List< T > Clone< T >( this IList< T > list ) {
		return new List< T >( list );
	}

	/// <summary>
	/// The item at index, wrapped round the list (-1 is the last item, Count the first).
	/// </summary>
	public static T GetRepeating< T >( this IList< T > list, int index ) {
		var count = list.Count;
		return list[ ( ( index % count ) + count ) % count ];
	}

	public static bool IsIndexValid< T >( this ICollection< T > collection, int index ) {
		return index >= 0 && index < collection.Count;
	}

	/// <summary>
	/// Index of the first item equal to item, or -1.
	/// </summary>
	public static int FindIndex< T >( this IList< T > list, T item ) {
		return list.IndexOf( item );
	}

	public static void RemoveIf< T >( this IList< T > list, Func< T, bool > predicate ) {
		for( var i = list.Count - 1; i >= 0; --i ) {
			if( predicate( list[ i ] ) ) {
				list.RemoveAt( i );
			}
		}
	}

	public static void Swap< T >( this IList< T > list, int index1, int index2 ) {
		var item = list[ index1 ];
		list[ index1 ] = list[ index2 ];
		list[ index2 ] = item;
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates).
	/// </summary>
	public static void Shuffle< T >( this IList< T > list ) {
		for( var i = list.Count - 1; i > 0; --i ) {
			list.Swap( i, Utils.Random.RandomInt( 0, i + 1 ) );
		}
	}

	/// <summary>
	/// For a list where predicate is false up to some index and true from there on: the index of
	/// the first item for which it is true, or Count when there is none.
	/// </summary>
	public static int BinaryFindFirst< T >( this IList< T > list, Func< T, bool > predicate ) {
		int low = 0, high = list.Count;
		while( low < high ) {
			var mid = low + ( high - low ) / 2;
			if( predicate( list[ mid ] ) ) {
				high = mid;
			} else {
				low = mid + 1;
			}
		}
		return low;
	}
}
