/*
 * Deletes a directory and everything under it, and does nothing when the path does not exist.
 */
using System.IO;

public static partial class Utils {
	public static partial class File {
		public static void DelTree( string path ) {
			if( Directory.Exists( path ) ) {
				Directory.Delete( path, true );
			}
		}
	}
}
