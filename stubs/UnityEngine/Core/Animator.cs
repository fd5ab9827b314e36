// Stand-in for the Unity engine's Animator and its controller: a state machine with no clips, built in code.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine {
	public enum AnimatorUpdateMode {
		Normal = 0,
		AnimatePhysics = 1,
		UnscaledTime = 2
	}

	public struct AnimatorStateInfo {
		internal string m_Name;
		internal float m_NormalizedTime;

		public int shortNameHash { get { return m_Name == null ? 0 : Animator.StringToHash( m_Name ); } }

		/// Time in the state, in lengths of the state (1 = played once).
		public float normalizedTime { get { return m_NormalizedTime; } }

		/// The state's name, alone or after its layer's ("Base Layer.Shown").
		public bool IsName( string name ) {
			return m_Name != null && ( name == m_Name || name == "Base Layer." + m_Name );
		}
	}

	/// Not the engine's form (that one is made in the editor): states by name with a length in seconds,
	/// bool and trigger parameters with defaults, and transitions between states. The first state added
	/// is the default one.
	public class RuntimeAnimatorController : Object {
		internal sealed class State {
			public string name;
			public float length;
		}

		internal sealed class Transition {
			public string from;
			public string to;
			public string condition;
			public bool value;
			public float duration;
		}

		internal readonly List<State> states = new List<State>();
		internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		internal readonly HashSet<string> triggers = new HashSet<string>();
		internal readonly List<Transition> transitions = new List<Transition>();

		public RuntimeAnimatorController AddState( string name, float length = 1f ) {
			states.Add( new State { name = name, length = length } );
			return this;
		}

		public RuntimeAnimatorController AddBool( string name, bool defaultValue ) {
			bools[ name ] = defaultValue;
			return this;
		}

		public RuntimeAnimatorController AddTrigger( string name ) {
			triggers.Add( name );
			return this;
		}

		/// A transition from a state (null: from any other state) to a state, taking duration seconds.
		/// It starts when the bool parameter named by condition equals value, or when the trigger named by
		/// condition is set (it is then used up); with no condition, when the from state has played once.
		/// Transitions are tried in the order they were added.
		public RuntimeAnimatorController AddTransition( string from, string to, string condition, bool value, float duration ) {
			transitions.Add( new Transition { from = from, to = to, condition = condition, value = value, duration = duration } );
			return this;
		}

		internal State FindState( string name ) {
			return states.Find( s => s.name == name );
		}
	}

	public class Animator : Behaviour {
		RuntimeAnimatorController m_Controller;
		float m_Speed = 1f;
		AnimatorUpdateMode m_UpdateMode;

		// The running state machine; it starts over each time the animator is enabled on an active object.
		[NonSerialized] bool m_Playing;
		[NonSerialized] Dictionary<int, string> m_ParameterNames;
		[NonSerialized] Dictionary<string, bool> m_Bools;
		[NonSerialized] HashSet<string> m_SetTriggers;
		[NonSerialized] RuntimeAnimatorController.State m_State;
		[NonSerialized] float m_StateTime;
		[NonSerialized] RuntimeAnimatorController.Transition m_Transition;
		[NonSerialized] RuntimeAnimatorController.State m_NextState;
		[NonSerialized] float m_NextStateTime;
		[NonSerialized] float m_TransitionTime;

		public RuntimeAnimatorController runtimeAnimatorController {
			get { return m_Controller; }
			set {
				m_Controller = value;
				if( m_EnableSent ) {
					Rebind();
				}
			}
		}

		public float speed {
			get { return m_Speed; }
			set { m_Speed = value; }
		}

		public AnimatorUpdateMode updateMode {
			get { return m_UpdateMode; }
			set { m_UpdateMode = value; }
		}

		public int layerCount { get { return m_Controller == null ? 0 : 1; } }

		/// A deterministic hash of the name (CRC-32, as the engine uses).
		public static int StringToHash( string name ) {
			uint crc = 0xFFFFFFFF;
			foreach( var b in Encoding.UTF8.GetBytes( name ) ) {
				crc ^= b;
				for( int i = 0; i < 8; ++i ) {
					crc = ( crc & 1 ) != 0 ? ( crc >> 1 ) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return (int)~crc;
		}

		void OnEnable() {
			if( !m_Playing ) {
				Rebind();
			}
		}

		void OnDisable() {
			// The state is kept while only the component is off; an inactive object loses it.
			if( !m_GameObject.activeInHierarchy ) {
				m_Playing = false;
			}
		}

		void Rebind() {
			m_Playing = m_Controller != null && m_Controller.states.Count > 0;
			if( !m_Playing ) {
				return;
			}
			m_ParameterNames = new Dictionary<int, string>();
			m_Bools = new Dictionary<string, bool>( m_Controller.bools );
			m_SetTriggers = new HashSet<string>();
			foreach( var name in m_Controller.bools.Keys ) {
				m_ParameterNames[ StringToHash( name ) ] = name;
			}
			foreach( var name in m_Controller.triggers ) {
				m_ParameterNames[ StringToHash( name ) ] = name;
			}
			m_State = m_Controller.states[ 0 ];
			m_StateTime = 0f;
			m_Transition = null;
		}

		string ParameterName( int id ) {
			string name;
			return m_Playing && m_ParameterNames.TryGetValue( id, out name ) ? name : null;
		}

		bool CanSet( string name, bool isTrigger ) {
			if( !m_Playing ) {
				Debug.LogWarning( "Animator is not playing an AnimatorController" );
				return false;
			}
			if( name == null || ( isTrigger ? !m_Controller.triggers.Contains( name ) : !m_Bools.ContainsKey( name ) ) ) {
				Debug.LogWarning( "Parameter '" + name + "' does not exist." );
				return false;
			}
			return true;
		}

		public void SetBool( string name, bool value ) {
			if( CanSet( name, false ) ) {
				m_Bools[ name ] = value;
			}
		}

		public void SetBool( int id, bool value ) { SetBool( ParameterName( id ), value ); }

		public bool GetBool( string name ) {
			bool value;
			return m_Playing && m_Bools.TryGetValue( name, out value ) && value;
		}

		public bool GetBool( int id ) { return GetBool( ParameterName( id ) ?? "" ); }

		public void SetTrigger( string name ) {
			if( CanSet( name, true ) ) {
				m_SetTriggers.Add( name );
			}
		}

		public void SetTrigger( int id ) { SetTrigger( ParameterName( id ) ); }

		public void ResetTrigger( string name ) {
			if( CanSet( name, true ) ) {
				m_SetTriggers.Remove( name );
			}
		}

		public void ResetTrigger( int id ) { ResetTrigger( ParameterName( id ) ); }

		public bool IsInTransition( int layerIndex ) { return m_Playing && m_Transition != null; }

		/// During a transition this is still the state it leaves.
		public AnimatorStateInfo GetCurrentAnimatorStateInfo( int layerIndex ) {
			if( !m_Playing ) {
				return new AnimatorStateInfo();
			}
			return new AnimatorStateInfo { m_Name = m_State.name, m_NormalizedTime = Normalized( m_StateTime, m_State ) };
		}

		static float Normalized( float time, RuntimeAnimatorController.State state ) {
			return state.length > 0f ? time / state.length : 1f;
		}

		/// One frame of the state machine, after the scripts' Update.
		internal void Advance() {
			if( !m_Playing ) {
				return;
			}
			float dt = ( m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime ) * m_Speed;
			if( m_Transition == null ) {
				TryStartTransition();
			}
			m_StateTime += dt;
			if( m_Transition != null ) {
				m_NextStateTime += dt;
				m_TransitionTime += dt;
				if( m_TransitionTime >= m_Transition.duration ) {
					m_State = m_NextState;
					m_StateTime = m_NextStateTime;
					m_Transition = null;
				}
			}
		}

		void TryStartTransition() {
			foreach( var t in m_Controller.transitions ) {
				if( t.from == null ? t.to == m_State.name : t.from != m_State.name ) {
					continue;
				}
				bool take;
				if( t.condition == null ) {
					take = Normalized( m_StateTime, m_State ) >= 1f;
				} else if( m_Controller.triggers.Contains( t.condition ) ) {
					take = m_SetTriggers.Remove( t.condition );
				} else {
					bool current;
					take = m_Bools.TryGetValue( t.condition, out current ) && current == t.value;
				}
				if( !take ) {
					continue;
				}
				m_Transition = t;
				m_NextState = m_Controller.FindState( t.to );
				m_NextStateTime = 0f;
				m_TransitionTime = 0f;
				return;
			}
		}
	}
}
