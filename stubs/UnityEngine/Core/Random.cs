// Stand-in for the Unity engine's Random.
namespace UnityEngine {
	public static class Random {
		static readonly System.Random s_Random = new System.Random();

		/// A number from 0 to 1, both included.
		public static float value {
			get {
				lock( s_Random ) {
					return (float)( s_Random.Next( 0, 16777217 ) / 16777216.0 );
				}
			}
		}

		/// A whole number from min (included) to max (excluded); min when max is not above it.
		public static int Range( int min, int max ) {
			if( max <= min ) {
				return min;
			}
			lock( s_Random ) {
				return s_Random.Next( min, max );
			}
		}
	}
}
