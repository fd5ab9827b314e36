// Stand-in for the Unity engine's GameObject (name, active state, layer, tag, scene and its list of components).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public sealed class GameObject : Object {
		[NonSerialized] internal List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal SceneData m_Scene;
		[NonSerialized] internal bool m_ActiveSelf = true;
		internal int m_Layer;
		internal string m_Tag = "Untagged";

		public GameObject() : this( "New Game Object" ) {
		}

		public GameObject( string name ) {
			m_Name = name;
			m_Scene = SceneManager.sceneForNewObjects;
			EngineLoop.gameObjects.Add( this );
			AddComponentCore( typeof( Transform ) );
		}

		public GameObject( string name, params Type[] components ) : this( name ) {
			foreach( var type in components ) {
				AddComponent( type );
			}
		}

		public Transform transform { get { return m_Transform; } }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy {
			get {
				for( var t = m_Transform; (object)t != null; t = t.m_Parent ) {
					if( !t.m_GameObject.m_ActiveSelf ) {
						return false;
					}
				}
				return true;
			}
		}

		public int layer {
			get { return m_Layer; }
			// Any int is stored here, while Unity logs an error for a layer outside 0 to 31.
			set { m_Layer = value; }
		}

		public string tag {
			get { return m_Tag; }
			// Any string is stored here, while Unity throws when the tag is not defined in the
			// project's tag list.
			set { m_Tag = value; }
		}

		/// The scene of the object's root (the DontDestroyOnLoad scene once it was moved there).
		internal SceneData sceneData { get { return m_Transform.root.m_GameObject.m_Scene; } }

		public void SetActive( bool value ) {
			if( m_ActiveSelf == value ) {
				return;
			}
			m_ActiveSelf = value;
			EngineLoop.SyncTree( this );
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent( typeof( T ) );
		}

		public Component AddComponent( Type componentType ) {
			if( componentType == null || !typeof( Component ).IsAssignableFrom( componentType ) || componentType.IsAbstract ) {
				Debug.LogError( "AddComponent asking for invalid type " + componentType );
				return null;
			}
			foreach( RequireComponent required in componentType.GetCustomAttributes( typeof( RequireComponent ), true ) ) {
				foreach( var requiredType in required.types ) {
					if( requiredType != null && GetComponent( requiredType ) == null ) {
						AddComponent( requiredType );
					}
				}
			}
			// DisallowMultipleComponent is not checked here, so a second copy gets added where
			// Unity would refuse it.
			return AddComponentCore( componentType );
		}

		/// Adds without looking at RequireComponent; a RectTransform takes the place of the plain Transform.
		internal Component AddComponentCore( Type componentType ) {
			if( typeof( Transform ).IsAssignableFrom( componentType ) && (object)m_Transform != null ) {
				if( componentType == typeof( RectTransform ) && !( m_Transform is RectTransform ) ) {
					return Transform.ReplaceWithRectTransform( m_Transform );
				}
				return m_Transform;
			}
			Component component;
			try {
				component = (Component)Activator.CreateInstance( componentType, true );
			} catch( System.Reflection.TargetInvocationException e ) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture( e.InnerException ).Throw();
				throw;
			}
			component.m_GameObject = this;
			if( component is Transform ) {
				m_Transform = (Transform)component;
			}
			m_Components.Add( component );
			EngineLoop.ComponentAdded( component );
			return component;
		}

		public T GetComponent<T>() {
			foreach( var c in m_Components ) {
				if( c is T ) {
					return (T)(object)c;
				}
			}
			return default( T );
		}

		public Component GetComponent( Type type ) {
			foreach( var c in m_Components ) {
				if( type.IsInstanceOfType( c ) ) {
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>() {
			var found = new List<T>();
			foreach( var c in m_Components ) {
				if( c is T ) {
					found.Add( (T)(object)c );
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>() {
			return GetComponentInChildren<T>( false );
		}

		public T GetComponentInChildren<T>( bool includeInactive ) {
			if( !includeInactive && !activeInHierarchy ) {
				return default( T );
			}
			var own = GetComponent<T>();
			if( own != null ) {
				return own;
			}
			foreach( var child in m_Transform.m_Children ) {
				var found = child.m_GameObject.GetComponentInChildren<T>( includeInactive );
				if( found != null ) {
					return found;
				}
			}
			return default( T );
		}

		/// An active GameObject by name, or by a path of names ("/Root/Child" starts at a root object).
		public static GameObject Find( string name ) {
			var parts = name.Split( '/' );
			bool rooted = name.StartsWith( "/" );
			int first = rooted ? 1 : 0;
			foreach( var go in EngineLoop.gameObjects ) {
				if( go.m_Destroyed || go.m_Name != parts[ first ] || ( rooted && (object)go.m_Transform.m_Parent != null ) || !go.activeInHierarchy ) {
					continue;
				}
				var t = go.m_Transform;
				for( int i = first + 1; i < parts.Length && (object)t != null; ++i ) {
					t = t.FindChildNamed( parts[ i ] );
				}
				if( (object)t != null && t.m_GameObject.activeInHierarchy ) {
					return t.m_GameObject;
				}
			}
			return null;
		}
	}
}
