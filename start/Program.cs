// The program: the host's part. It registers the game's scenes (built in code), loads SplashScreen and runs
// frames, paced in real time (--unpaced runs them as fast as they go), until Application.Quit or until its
// standard input has ended. Each line typed is handed to the in-game console once the game is set up, one a frame.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Opencoding.CommandHandlerSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start {
	public static class Program {
		public static int Main( string[] args ) {
			bool paced = Array.IndexOf( args, "--unpaced" ) < 0;
			Scenes.Register();

			var lines = new BlockingCollection<string>();
			var reader = new Thread( () => {
				string line;
				while( ( line = Console.ReadLine() ) != null ) {
					lines.Add( line );
				}
				lines.CompleteAdding();
			} ) { IsBackground = true };
			reader.Start();

			SceneManager.LoadScene( "SplashScreen" );
			var clock = Stopwatch.StartNew();
			double simulated = 0;
			int settleFrames = -1;
			while( !EngineLoop.quitRequested && settleFrames != 0 ) {
				// Once the input has ended and all it held was handed on, a second of frames lets it take effect.
				if( HandOnLine( lines ) && lines.IsCompleted && settleFrames < 0 ) {
					settleFrames = (int)( 1f / EngineLoop.frameStep );
				}
				EngineLoop.RunFrame();
				if( settleFrames > 0 ) {
					settleFrames--;
				}
				simulated += EngineLoop.frameStep;
				if( paced ) {
					var ahead = simulated - clock.Elapsed.TotalSeconds;
					if( ahead > 0 ) {
						Thread.Sleep( TimeSpan.FromSeconds( ahead ) );
					}
				}
			}
			// The engine saves the player's preferences on quit; so does the run's end.
			PlayerPrefs.Save();
			return 0;
		}

		/// Once the game is set up, hands the next line to the console, and tells whether the game was set up. One line a
		/// frame: a line that reloads the game takes effect on the next frame, so the line after it waits for the new game.
		public static bool HandOnLine( BlockingCollection<string> lines ) {
			if( !isGameReady ) {
				return false;
			}
			string line;
			if( lines.TryTake( out line ) ) {
				Console.WriteLine( "> " + line );
				CommandHandlers.HandleCommand( line );
			}
			return true;
		}

		static bool isGameReady {
			get { return Game.Static.game != null && Game.Static.game.isGameSetupComplete; }
		}
	}
}
