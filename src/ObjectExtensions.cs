public static class ObjectExtensions {
	/// <summary>
	/// The value converted to T (see Utils.Convert.ChangeType), e.g. a long or string from data to an int.
	/// </summary>
	public static T ChangeType< T >( this object value ) {
		return Utils.Convert.ChangeType< T >( value );
	}

	/// <summary>
	/// Marks a value as deliberately unused (see Utils.Unused).
	/// </summary>
	public static void Unused< T >( this T value ) {}
}
