// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour (what a script is attached as).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Component : Object {
		[NonSerialized] internal GameObject m_GameObject;
		// Life cycle as the engine keeps it: Awake sent, OnEnable sent (and not yet undone), Start sent.
		[NonSerialized] internal bool m_Awoken;
		[NonSerialized] internal bool m_EnableSent;
		[NonSerialized] internal bool m_Started;
		[NonSerialized] internal Messages m_Messages;
		[NonSerialized] internal Action m_Update;
		[NonSerialized] internal Action m_LateUpdate;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.m_Transform; } }

		internal override string GetName() { return m_GameObject.m_Name; }
		internal override void SetName( string value ) { m_GameObject.m_Name = value; }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>( false ); }
		public T GetComponentInChildren<T>( bool includeInactive ) { return m_GameObject.GetComponentInChildren<T>( includeInactive ); }
	}

	public class Behaviour : Component {
		internal bool m_Enabled = true;

		public bool enabled {
			get { return m_Enabled; }
			set {
				if( m_Enabled == value ) {
					return;
				}
				m_Enabled = value;
				EngineLoop.Sync( this );
			}
		}

		/// True once OnEnable has run and until OnDisable, as in the engine.
		public bool isActiveAndEnabled { get { return m_EnableSent; } }
	}

	public class MonoBehaviour : Behaviour {
		[NonSerialized] internal List<Coroutine> m_Coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine( IEnumerator routine ) {
			if( !m_GameObject.activeInHierarchy ) {
				Debug.LogError( "Coroutine couldn't be started because the game object '" + name + "' is inactive!" );
				return null;
			}
			var coroutine = new Coroutine( this, routine );
			m_Coroutines.Add( coroutine );
			EngineLoop.coroutines.Add( coroutine );
			coroutine.Step();
			return coroutine;
		}

		/// As in the engine, a name stops only coroutines that were started by name. Nothing here starts
		/// one by name (StartCoroutine(string) is never called), so there is nothing for it to stop.
		public void StopCoroutine( string methodName ) {
		}

		internal void StopAllCoroutinesInternal() {
			foreach( var coroutine in m_Coroutines.ToArray() ) {
				coroutine.Stop();
			}
		}
	}
}
