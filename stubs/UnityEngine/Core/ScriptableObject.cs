// Stand-in for the Unity engine's ScriptableObject (a data asset made by the game's code or loaded from Resources).
using System;

namespace UnityEngine {
	public class ScriptableObject : Object {
		public static ScriptableObject CreateInstance( Type type ) {
			var instance = CreateWithoutMessages( type );
			SendCreated( instance );
			return instance;
		}

		public static T CreateInstance<T>() where T : ScriptableObject {
			return (T)CreateInstance( typeof( T ) );
		}

		internal static ScriptableObject CreateWithoutMessages( Type type ) {
			try {
				return (ScriptableObject)Activator.CreateInstance( type, true );
			} catch( System.Reflection.TargetInvocationException e ) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture( e.InnerException ).Throw();
				throw;
			}
		}

		/// Awake and OnEnable, as the engine sends them once an instance exists (and its data is in).
		internal static void SendCreated( ScriptableObject instance ) {
			var messages = Messages.For( instance.GetType() );
			EngineLoop.Send( instance, messages.awake );
			EngineLoop.Send( instance, messages.onEnable );
		}
	}
}
