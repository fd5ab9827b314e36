/*
 * Exposes the running game's main objects through static shortcuts. Every property but game
 * returns null when Game.instance is null, so callers check that one result instead of guarding
 * the instance first. Each read goes through Game.instance again, so it follows whatever instance
 * is current.
 */
namespace Game {
    public static class Static {
        public static IGame game { get { return Game.instance; } }
        public static global::Game.Player.IPlayer player { get { return game != null ? game.player : null; } }
        public static global::Game.Audio.GameAudio gameAudio { get { return game != null ? game.gameAudio : null; } }
        public static Teltedor.Story story { get { return game != null ? game.story : null; } }
        public static GlobeController globeController { get { return game != null ? game.globeController : null; } }
        public static GameController gameController { get { return game != null ? game.gameController : null; } }
        public static GlobeControls globeControls { get { return game != null ? game.globeControls : null; } }
        public static GlobeCameraControls globeCameraControls { get { return game != null ? game.globeCameraControls : null; } }
    }
}
