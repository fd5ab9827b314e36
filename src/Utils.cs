using System.Collections;
using System.Collections.Generic;
using System;

using d = UnityEngine;

// NB: I decided to have several sub-partial-Utils classes - i've named them so that they'll appear in a logical order
//     in the IDE

//
// Notes
// Several Utils classes use WeakReferences to cache values for performance. If the value no longer exists,
// these methods will call the more expensive methods

public static partial class Utils {
	/// <summary>
	/// Exchanges the values of the two variables through a temporary.
	/// </summary>
	public static void Swap< T >( ref T lhs, ref T rhs ) {
		T temp = lhs;
		lhs = rhs;
		rhs = temp;
	}

	public static bool IsNull< T >( T value ) where T : class {
		return IsNullOrDefault( value );
	}

	/// <summary>
	/// Compares against default(T) with object.Equals, so for value types a zero value also counts.
	/// IsNullOrDefault(0) is true.
	/// </summary>
	public static bool IsNullOrDefault< T >( T value ) {
		return object.Equals( value, default( T ) );
	}

	/// <summary>
	/// Reinterprets the bits, so a mask with only bit 31 set gives 31.
	/// </summary>
	public static uint BitScan( uint mask ) {
		return ( uint ) BitScan( ( int ) mask );
	}

	// Index of the lowest set bit
	public static int BitScan( int mask ) {
		// A zero mask has no set bit, so it is rejected before the table lookup.
		if( mask == 0 ) {
			throw new ArgumentException( "BitScan called with zero mask." );
		}
		// mask & -mask keeps only the lowest set bit. The multiply and the shift by 27 turn that
		// bit into an index into the 32-entry table. For example, mask 12 gives lowestBit 4 and a
		// result of 2.
		var lowestBit = unchecked( ( uint ) ( mask & -mask ) );
		var bitPosition = MultiplyDeBruijnBitPosition[ unchecked( lowestBit * 125613361u ) >> 27 ];
		return bitPosition;
	}

	/// <summary>
	/// Adapts a Comparison delegate to IComparer, for APIs such as OrderBy that take a comparer.
	/// </summary>
	public class ComparisonComparer< T > : IComparer< T > {
		public ComparisonComparer( Comparison< T > comparison ) {
			_comparison = comparison;
		}

		public int Compare( T x, T y ) {
			return _comparison( x, y );
		}
		Comparison< T > _comparison;
	}
}
