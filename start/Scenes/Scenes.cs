// The game's scenes, registered by name and built in code from the real components, as the scene files hold them.
namespace Start {
	public static partial class Scenes {
		public static void Register() {
			Build.Scene( "SplashScreen", SplashScreen );
			Build.Scene( "GameData", GameData );
			Build.Scene( "Game", Game );
		}
	}
}
