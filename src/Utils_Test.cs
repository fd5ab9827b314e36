public static partial class Utils {
	public static partial class Test {
		/// <summary>
		/// True while UserData's debug test mode is on, which also selects the test save file.
		/// </summary>
		public static bool isRunningTests {
			get {
				return Utils.UserData.debugTestModeEnabled;
			}
		}
	}
}
