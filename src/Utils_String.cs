public static partial class Utils {
	public static partial class StringUtils {
		/// <summary>
		/// Hashes each UTF-16 character into a uint by multiplying by a fixed factor and then
		/// xoring the character in.
		/// </summary>
		public static uint Hasher( string str ) {
			uint hash = 2166136261;
			int length = str.Length;
			char[] theString = str.ToCharArray();
			for( int i = 0; i < length; ++i ) {
				hash = ( hash * 16777619 ) ^ theString[ i ];
			}
			return hash;
		}
	}
}
