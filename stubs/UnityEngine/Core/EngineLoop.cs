// Stand-in for the Unity engine's player loop: runs the scripts' messages, coroutines, animators and destruction frame by frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	/// Not in the engine's API: the host (start/ and tests/) drives the frames through it.
	public static class EngineLoop {
		/// Simulated seconds per frame.
		public static float frameStep = 1f / 30f;

		/// Set by Application.Quit; the host stops running frames when it sees it.
		public static bool quitRequested;

		static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();

		// Every live GameObject and component, in creation order (roots in their sibling order).
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> s_DestroyQueue = new List<KeyValuePair<Object, double>>();

		// While a scene is built or a tree is cloned, Awake/OnEnable wait here until it is done.
		static int s_DeferDepth;
		static readonly List<Component> s_Deferred = new List<Component>();

		internal static bool inEndOfFrame;
		static bool s_FirstFrameRun;

		/// Runs the action on the engine's thread at the start of the next frame. Safe from any thread.
		public static void Post( Action action ) {
			s_Posted.Enqueue( action );
		}

		/// One whole frame.
		public static void RunFrame() {
			Time.BeginFrame( s_FirstFrameRun );
			s_FirstFrameRun = true;

			SceneManager.ApplyPending();

			Action action;
			while( s_Posted.TryDequeue( out action ) ) {
				try {
					action();
				} catch( Exception e ) {
					Debug.LogException( e );
				}
			}

			RunStarts();

			foreach( var c in components.ToArray() ) {
				if( c.m_Started && c.m_EnableSent && !c.m_Destroyed && c.m_Messages.update != null ) {
					if( c.m_Update == null ) {
						c.m_Update = (Action)Delegate.CreateDelegate( typeof( Action ), c, c.m_Messages.update );
					}
					Call( c.m_Update, c );
				}
			}

			foreach( var coroutine in coroutines.ToArray() ) {
				if( coroutine.IsReadyToResume() ) {
					coroutine.Step();
				}
			}

			foreach( var c in components.ToArray() ) {
				var animator = c as Animator;
				if( (object)animator != null && animator.m_EnableSent && !animator.m_Destroyed ) {
					animator.Advance();
				}
			}

			foreach( var c in components.ToArray() ) {
				if( c.m_Started && c.m_EnableSent && !c.m_Destroyed && c.m_Messages.lateUpdate != null ) {
					if( c.m_LateUpdate == null ) {
						c.m_LateUpdate = (Action)Delegate.CreateDelegate( typeof( Action ), c, c.m_Messages.lateUpdate );
					}
					Call( c.m_LateUpdate, c );
				}
			}

			// The canvases update before the frame would be drawn, as in the engine.
			try {
				Canvas.ForceUpdateCanvases();
			} catch( Exception e ) {
				Debug.LogException( e );
			}

			inEndOfFrame = true;
			foreach( var coroutine in coroutines.ToArray() ) {
				if( coroutine.IsWaitingForThisEndOfFrame() ) {
					coroutine.Step();
				}
			}
			inEndOfFrame = false;

			RunDestroyQueue();

			gameObjects.RemoveAll( go => go.m_Destroyed );
			components.RemoveAll( c => c.m_Destroyed );
			coroutines.RemoveAll( co => co.m_Done );
		}

		/// Start, before the first Update, for each enabled component on an active object that has not had it.
		static void RunStarts() {
			bool any = true;
			while( any ) {
				any = false;
				foreach( var c in components.ToArray() ) {
					if( c.m_Started || !c.m_EnableSent || c.m_Destroyed ) {
						continue;
					}
					c.m_Started = true;
					any = true;
					Send( c, c.m_Messages.start );
				}
			}
		}

		static void Call( Action message, Component target ) {
			try {
				message();
			} catch( Exception e ) {
				Debug.LogException( e, target );
			}
		}

		internal static void Send( Object target, MethodInfo message, params object[] args ) {
			if( message == null ) {
				return;
			}
			try {
				message.Invoke( target, args.Length == 0 ? null : args );
			} catch( TargetInvocationException e ) {
				Debug.LogException( e.InnerException, target );
			}
		}

		internal static void ComponentAdded( Component c ) {
			c.m_Messages = Messages.For( c.GetType() );
			components.Add( c );
			if( s_DeferDepth > 0 ) {
				s_Deferred.Add( c );
			} else {
				Sync( c );
			}
		}

		internal static void BeginDefer() {
			++s_DeferDepth;
		}

		/// Ends a scene build or a clone: the waiting components get Awake and OnEnable, in creation order.
		internal static void EndDefer() {
			if( --s_DeferDepth > 0 ) {
				return;
			}
			var waiting = s_Deferred.ToArray();
			s_Deferred.Clear();
			foreach( var c in waiting ) {
				Sync( c );
			}
		}

		static bool IsEnabled( Component c ) {
			var behaviour = c as Behaviour;
			return (object)behaviour == null || behaviour.m_Enabled;
		}

		/// Brings a component's messages in line with its state: Awake once its object is active,
		/// OnEnable / OnDisable as it becomes active and enabled or stops being so.
		internal static void Sync( Component c ) {
			if( s_DeferDepth > 0 || c.m_Destroyed ) {
				return;
			}
			bool active = c.m_GameObject.activeInHierarchy;
			if( active && !c.m_Awoken ) {
				c.m_Awoken = true;
				Send( c, c.m_Messages.awake );
				if( c.m_Destroyed ) {
					return;
				}
				active = c.m_GameObject.activeInHierarchy;
			}
			bool wanted = active && c.m_Awoken && IsEnabled( c );
			if( wanted != c.m_EnableSent ) {
				c.m_EnableSent = wanted;
				Send( c, wanted ? c.m_Messages.onEnable : c.m_Messages.onDisable );
			}
			if( !c.m_GameObject.activeInHierarchy && c is MonoBehaviour ) {
				( (MonoBehaviour)c ).StopAllCoroutinesInternal();
			}
		}

		internal static void SyncTree( GameObject go ) {
			foreach( var c in go.m_Components.ToArray() ) {
				Sync( c );
			}
			foreach( var child in go.m_Transform.m_Children.ToArray() ) {
				SyncTree( child.m_GameObject );
			}
		}

		internal static void SendChildrenChanged( Transform parent ) {
			if( !parent.m_GameObject.activeInHierarchy ) {
				return;
			}
			foreach( var c in parent.m_GameObject.m_Components.ToArray() ) {
				if( c.m_Awoken && !c.m_Destroyed ) {
					Send( c, c.m_Messages.onTransformChildrenChanged );
				}
			}
		}

		internal static void QueueDestroy( Object obj, double atTime ) {
			s_DestroyQueue.Add( new KeyValuePair<Object, double>( obj, atTime ) );
		}

		static void RunDestroyQueue() {
			bool any = true;
			while( any ) {
				any = false;
				foreach( var entry in s_DestroyQueue.ToArray() ) {
					if( entry.Value <= Time.s_Time ) {
						s_DestroyQueue.Remove( entry );
						any = true;
						DestroyNow( entry.Key );
					}
				}
			}
		}

		internal static void DestroyNow( Object obj ) {
			if( (object)obj == null || obj.m_Destroyed ) {
				return;
			}
			if( obj is GameObject ) {
				DestroyGameObject( (GameObject)obj );
			} else if( obj is Transform ) {
				Debug.LogError( "Destroying the transform component is not permitted. Destroy the GameObject instead." );
			} else if( obj is Component ) {
				var c = (Component)obj;
				if( c.m_EnableSent ) {
					c.m_EnableSent = false;
					Send( c, c.m_Messages.onDisable );
				}
				( c as MonoBehaviour )?.StopAllCoroutinesInternal();
				if( c.m_Awoken ) {
					Send( c, c.m_Messages.onDestroy );
				}
				c.m_GameObject.m_Components.Remove( c );
				c.m_Destroyed = true;
			} else {
				obj.m_Destroyed = true;
			}
		}

		/// OnDisable for the whole tree, then OnDestroy (for what had Awake), then it is gone.
		static void DestroyGameObject( GameObject go ) {
			var tree = new List<GameObject>();
			CollectTree( go, tree );
			foreach( var g in tree ) {
				foreach( var c in g.m_Components.ToArray() ) {
					if( c.m_EnableSent && !c.m_Destroyed ) {
						c.m_EnableSent = false;
						Send( c, c.m_Messages.onDisable );
					}
					( c as MonoBehaviour )?.StopAllCoroutinesInternal();
				}
			}
			foreach( var g in tree ) {
				foreach( var c in g.m_Components.ToArray() ) {
					if( c.m_Awoken && !c.m_Destroyed ) {
						c.m_Awoken = false;
						Send( c, c.m_Messages.onDestroy );
					}
				}
			}
			var parent = go.m_Transform.m_Parent;
			if( (object)parent != null ) {
				parent.m_Children.Remove( go.m_Transform );
			}
			foreach( var g in tree ) {
				foreach( var c in g.m_Components ) {
					c.m_Destroyed = true;
				}
				g.m_Destroyed = true;
			}
			if( (object)parent != null && !parent.m_Destroyed ) {
				SendChildrenChanged( parent );
			}
		}

		static void CollectTree( GameObject go, List<GameObject> tree ) {
			tree.Add( go );
			foreach( var child in go.m_Transform.m_Children ) {
				CollectTree( child.m_GameObject, tree );
			}
		}
	}

	/// The messages a script type answers, found by name as the engine does: the most derived
	/// declaration of any visibility, walking up the base classes.
	internal sealed class Messages {
		static readonly Dictionary<Type, Messages> s_ByType = new Dictionary<Type, Messages>();

		public MethodInfo awake, start, update, lateUpdate, onEnable, onDisable, onDestroy, onTransformChildrenChanged;

		public static Messages For( Type type ) {
			Messages found;
			lock( s_ByType ) {
				if( !s_ByType.TryGetValue( type, out found ) ) {
					found = new Messages {
						awake = Find( type, "Awake" ),
						start = Find( type, "Start" ),
						update = Find( type, "Update" ),
						lateUpdate = Find( type, "LateUpdate" ),
						onEnable = Find( type, "OnEnable" ),
						onDisable = Find( type, "OnDisable" ),
						onDestroy = Find( type, "OnDestroy" ),
						onTransformChildrenChanged = Find( type, "OnTransformChildrenChanged" )
					};
					s_ByType[ type ] = found;
				}
			}
			return found;
		}

		static MethodInfo Find( Type type, string name ) {
			for( var t = type; t != null && t != typeof( Object ); t = t.BaseType ) {
				var method = t.GetMethod( name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null );
				if( method != null ) {
					return method;
				}
			}
			return null;
		}
	}
}
