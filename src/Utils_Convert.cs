public static partial class Utils {
	public static partial class Convert {
		/// <summary>
		/// Converts a value to T through System.Convert.ChangeType, then unboxes the result as T.
		/// </summary>
		public static T ChangeType< T >( object obj ) {
			return ( T ) System.Convert.ChangeType( obj, typeof( T ) );
		}
	}
}
