// Stand-in for the Unity engine's Object (base of everything the engine owns; destroyed objects compare equal to null).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	[Flags]
	public enum HideFlags {
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object {
		[NonSerialized] internal bool m_Destroyed;
		internal string m_Name = "";
		internal HideFlags m_HideFlags;

		public string name {
			get { return GetName(); }
			set { SetName( value ); }
		}

		public HideFlags hideFlags {
			get { return m_HideFlags; }
			set { m_HideFlags = value; }
		}

		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName( string value ) { m_Name = value; }

		static bool IsNull( Object o ) { return (object)o == null || o.m_Destroyed; }

		public static bool operator ==( Object x, Object y ) {
			bool xNull = IsNull( x ), yNull = IsNull( y );
			if( xNull || yNull ) {
				return xNull && yNull;
			}
			return ReferenceEquals( x, y );
		}

		public static bool operator !=( Object x, Object y ) { return !( x == y ); }

		public static implicit operator bool( Object exists ) { return !IsNull( exists ); }

		public override bool Equals( object other ) {
			var otherObject = other as Object;
			if( other != null && (object)otherObject == null ) {
				return false;
			}
			return this == otherObject;
		}

		/// <summary>
		/// Unity returns the instance ID here, while this stub uses the default reference hash.
		/// </summary>
		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static T Instantiate<T>( T original ) where T : Object {
			return (T)Cloning.Clone( original, null, false, Vector3.zero, Quaternion.identity );
		}

		public static T Instantiate<T>( T original, Transform parent ) where T : Object {
			return (T)Cloning.Clone( original, parent, false, Vector3.zero, Quaternion.identity );
		}

		public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation ) where T : Object {
			return (T)Cloning.Clone( original, null, true, position, rotation );
		}

		/// The object goes at the end of the frame (after LateUpdate), as in the engine.
		public static void Destroy( Object obj ) {
			Destroy( obj, 0f );
		}

		public static void Destroy( Object obj, float t ) {
			if( IsNull( obj ) ) {
				return;
			}
			EngineLoop.QueueDestroy( obj, Time.s_Time + Math.Max( 0f, t ) );
		}

		public static void DontDestroyOnLoad( Object target ) {
			var go = target as GameObject;
			if( (object)go == null && target is Component ) {
				go = ( (Component)target ).gameObject;
			}
			if( IsNull( go ) ) {
				return;
			}
			if( (object)go.m_Transform.m_Parent != null ) {
				Debug.LogWarning( "DontDestroyOnLoad only works for root GameObjects or components on root GameObjects." );
				return;
			}
			go.m_Scene = SceneManagement.SceneManager.dontDestroyOnLoadScene;
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return Array.ConvertAll( FindObjectsOfType( typeof( T ) ), o => (T)o );
		}

		/// Objects of that type on active GameObjects (never prefabs under an inactive holder).
		public static Object[] FindObjectsOfType( Type type ) {
			var found = new List<Object>();
			if( typeof( GameObject ).IsAssignableFrom( type ) ) {
				foreach( var go in EngineLoop.gameObjects ) {
					if( !go.m_Destroyed && go.activeInHierarchy ) {
						found.Add( go );
					}
				}
			} else if( typeof( Component ).IsAssignableFrom( type ) ) {
				foreach( var c in EngineLoop.components ) {
					if( !c.m_Destroyed && type.IsInstanceOfType( c ) && c.m_GameObject.activeInHierarchy ) {
						found.Add( c );
					}
				}
			}
			return found.ToArray();
		}
	}
}
