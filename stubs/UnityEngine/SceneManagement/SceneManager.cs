// Stand-in for the Unity engine's SceneManager, Scene and LoadSceneMode: scenes are built in code from a registry.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode {
		Single = 0,
		Additive = 1
	}

	internal sealed class SceneData {
		public string name;
		public bool loaded;
	}

	public struct Scene {
		internal SceneData m_Data;

		public string name { get { return m_Data == null ? null : m_Data.name; } }
		public bool isLoaded { get { return m_Data != null && m_Data.loaded; } }
	}

	public static class SceneManager {
		sealed class PendingOperation {
			public string name;
			public bool unload;
			public LoadSceneMode mode;
			public int frame;
			public AsyncOperation operation;
		}

		static readonly Dictionary<string, Action> s_Registry = new Dictionary<string, Action>();
		static readonly List<PendingOperation> s_Pending = new List<PendingOperation>();
		// The loaded scenes, the first of them being the (unnamed) one the player starts in.
		static readonly List<SceneData> s_Loaded = new List<SceneData> { new SceneData { name = "", loaded = true } };
		static SceneData s_Active = s_Loaded[ 0 ];
		static SceneData s_Building;
		internal static readonly SceneData dontDestroyOnLoadScene = new SceneData { name = "DontDestroyOnLoad", loaded = true };

		/// Not in the engine's API: the host names a scene and gives the code that builds its root objects.
		/// While it runs, new objects belong to that scene and their Awake/OnEnable wait until it returns.
		public static void RegisterScene( string name, Action build ) {
			s_Registry[ name ] = build;
		}

		/// New objects go to the scene being built, else to the active scene.
		internal static SceneData sceneForNewObjects { get { return s_Building ?? s_Active; } }

		internal static bool hasPendingOperations { get { return s_Pending.Count > 0; } }

		public static Scene GetSceneByName( string name ) {
			return new Scene { m_Data = s_Loaded.Find( s => s.name == name ) };
		}

		/// Takes effect at the start of the next frame; asked for while a scene loads (from its Awake or OnEnable),
		/// it takes effect with that load, before the frame's Start calls.
		public static void LoadScene( string sceneName, LoadSceneMode mode = LoadSceneMode.Single ) {
			Queue( sceneName, false, mode, 1 );
		}

		/// Done on a later frame.
		public static AsyncOperation LoadSceneAsync( string sceneName, LoadSceneMode mode = LoadSceneMode.Single ) {
			return Queue( sceneName, false, mode, 2 );
		}

		public static AsyncOperation UnloadSceneAsync( string sceneName ) {
			bool loaded = s_Loaded.Exists( s => s.name == sceneName );
			if( !loaded && !s_Pending.Exists( p => !p.unload && p.name == sceneName ) ) {
				throw new ArgumentException( "Scene to unload is invalid" );
			}
			return Queue( sceneName, true, LoadSceneMode.Additive, 2 );
		}

		static AsyncOperation Queue( string sceneName, bool unload, LoadSceneMode mode, int framesAhead ) {
			if( !unload && !s_Registry.ContainsKey( sceneName ) ) {
				Debug.LogError( "Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded." );
				return null;
			}
			var pending = new PendingOperation {
				name = sceneName,
				unload = unload,
				mode = mode,
				frame = Time.frameCount + ( s_Applying && framesAhead == 1 ? 0 : framesAhead ),
				operation = new AsyncOperation()
			};
			s_Pending.Add( pending );
			return pending.operation;
		}

		/// Called by EngineLoop as a frame starts: the loads and unloads that are due, in the order asked.
		internal static void ApplyPending() {
			s_Applying = true;
			try {
				// A LoadScene asked for while a scene loads (from its Awake/OnEnable) is due this frame too.
				while( s_Pending.Exists( p => p.frame <= Time.frameCount ) ) {
					ApplyDue();
				}
			} finally {
				s_Applying = false;
			}
		}

		static bool s_Applying;

		static void ApplyDue() {
			foreach( var pending in s_Pending.ToArray() ) {
				if( pending.frame > Time.frameCount ) {
					continue;
				}
				s_Pending.Remove( pending );
				if( pending.unload ) {
					var scene = s_Loaded.Find( s => s.name == pending.name );
					if( scene != null ) {
						Unload( scene );
					}
				} else {
					Load( pending.name, pending.mode );
				}
				pending.operation.m_Done = true;
			}
		}

		static void Load( string name, LoadSceneMode mode ) {
			if( mode == LoadSceneMode.Single ) {
				foreach( var scene in s_Loaded.ToArray() ) {
					Unload( scene );
				}
			}
			var data = new SceneData { name = name, loaded = true };
			s_Loaded.Add( data );
			if( mode == LoadSceneMode.Single || s_Active == null ) {
				s_Active = data;
			}
			s_Building = data;
			EngineLoop.BeginDefer();
			try {
				s_Registry[ name ]();
			} catch( Exception e ) {
				Debug.LogException( e );
			} finally {
				s_Building = null;
				EngineLoop.EndDefer();
			}
		}

		/// The scene's objects are destroyed at once (OnDisable, OnDestroy).
		static void Unload( SceneData scene ) {
			scene.loaded = false;
			s_Loaded.Remove( scene );
			if( s_Loaded.Count == 0 ) {
				// With its last scene gone the player keeps an empty one, as at its start.
				s_Loaded.Add( new SceneData { name = "", loaded = true } );
			}
			if( s_Active == scene ) {
				s_Active = s_Loaded[ 0 ];
			}
			foreach( var go in EngineLoop.gameObjects.ToArray() ) {
				if( !go.m_Destroyed && (object)go.m_Transform.m_Parent == null && go.m_Scene == scene ) {
					EngineLoop.DestroyNow( go );
				}
			}
		}
	}
}
