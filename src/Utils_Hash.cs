public static partial class Utils {
	public static partial class Hash {
		/// <summary>
		/// Folds hashes into a running value using xor, shifts and a fixed constant in unchecked
		/// arithmetic. The array overload folds from the first element onward, so order matters and
		/// an empty array throws.
		/// </summary>
		public static int Combine( int lhsHash, int rhsHash ) {
			unchecked {
				int algorithmWeight = -506952121;
				var hashCode = lhsHash ^ ( rhsHash + algorithmWeight + ( lhsHash << 6 ) + ( lhsHash >> 2 ) );
				return hashCode;
			}
		}

		public static int Combine( int[] hashes ) {
			var numHashes = hashes.Length;

			var hashWorkValue = hashes[ 0 ];
			for( int i = 1; i < numHashes; i++ ) {
				hashWorkValue = Combine( hashWorkValue, hashes[ i ] );
			}

			return hashWorkValue;
		}
	}
}
