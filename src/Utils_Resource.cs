public static partial class Utils {
	public static partial class Resource {
		/// <summary>
		/// Joins resource paths with '/'. A part2 that starts with '/' is returned on its own.
		/// </summary>
		public const string separator = "/";

		public static string PathCombine( string part1, string part2 ) {
			if( part1.EndsWith( separator ) == false ) {
				part1 += separator;
			}
			if( part2.StartsWith( separator ) ) {
				return part2;
			}
			return part1 + part2;
		}
	}
}
