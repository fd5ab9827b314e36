// Before any test: a fresh folder for the player's data, and the game's scenes registered as the program
// registers them, with the test-only scenes beside them.
using System;
using System.IO;
using NUnit.Framework;

[SetUpFixture]
public class TestSetup {
	string _dataPath;

	[OneTimeSetUp]
	public void SetUp() {
		// Utils.UserData reads Application.persistentDataPath once, when its class first runs: set it before.
		_dataPath = Path.Combine( Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString( "N" ) );
		Directory.CreateDirectory( _dataPath );
		Environment.SetEnvironmentVariable( "PERSISTENT_DATA_PATH", _dataPath );

		Start.Scenes.Register();
		TestScenes.Register();
	}

	[OneTimeTearDown]
	public void TearDown() {
		try {
			Directory.Delete( _dataPath, true );
		} catch( IOException ) {
		} catch( UnauthorizedAccessException ) {
		}
	}
}
