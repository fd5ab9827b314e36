public static partial class Utils {
	/// <summary>
	/// A mutable reference pair; equality is by reference, because Equals is not overridden.
	/// </summary>
	public class Pair< T, U > {
		public Pair() {}

		public Pair( T first, U second ) {
			this.first = first;
			this.second = second;
		}

		public T first { get; set; }
		public U second { get; set; }
	}
}
