// Helpers the scene builders share: objects, UI objects, pointer triggers, prefabs and the plain animator controllers.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Start {
	public static class Build {
		/// Registers a scene; each build starts with its own prefab holder, which belongs to that scene.
		public static void Scene( string name, System.Action build ) {
			UnityEngine.SceneManagement.SceneManager.RegisterScene( name, () => {
				prefabHolder = null;
				build();
			} );
		}

		/// A plain object under parent (a root object when parent is null).
		public static GameObject Obj( string name, Transform parent = null ) {
			var obj = new GameObject( name );
			if( parent != null ) {
				obj.transform.SetParent( parent, false );
			}
			return obj;
		}

		public static GameObject Obj( string name, GameObject parent ) {
			return Obj( name, parent == null ? null : parent.transform );
		}

		/// An object with a RectTransform, as UI objects have.
		public static GameObject Ui( string name, GameObject parent ) {
			var obj = Obj( name, parent );
			obj.AddComponent<RectTransform>();
			return obj;
		}

		/// Sets a private serialized field, as the engine's serializer does from the scene.
		public static void Serialized( object target, string field, object value ) {
			target.GetType().GetField( field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic ).SetValue( target, value );
		}

		public static T Add<T>( GameObject obj ) where T : Component {
			return obj.AddComponent<T>();
		}

		/// A UI object with component T.
		public static T Ui<T>( string name, GameObject parent ) where T : Component {
			return Ui( name, parent ).AddComponent<T>();
		}

		/// An entry of obj's EventTrigger (added with the first entry): call runs when the pointer event id reaches obj.
		public static void Trigger( GameObject obj, EventTriggerType id, UnityAction call ) {
			var trigger = obj.GetComponent<EventTrigger>();
			if( trigger == null ) {
				trigger = obj.AddComponent<EventTrigger>();
			}
			var entry = new EventTrigger.Entry { eventID = id };
			entry.callback.AddListener( call.Call );
			trigger.triggers.Add( entry );
		}

		// The entry's listener drops the event data, as the scene's entries call methods without arguments. Its target
		// is call, so in a prefab's clone it calls the clone's method.
		static void Call( this UnityAction call, BaseEventData eventData ) {
			call();
		}

		/// A prefab: an object under the scene's inactive holder, so it never runs; its clones do.
		public static GameObject Prefab( string name, bool ui = false ) {
			if( (object)prefabHolder == null ) {
				prefabHolder = new GameObject( "Prefabs" );
				prefabHolder.SetActive( false );
			}
			return ui ? Ui( name, prefabHolder ) : Obj( name, prefabHolder );
		}

		static GameObject prefabHolder;

		/// An animator that moves between Hidden and Shown as the bool parameter Show changes.
		public static Animator ShowHideAnimator( GameObject obj, float duration = 0.5f, bool shown = false ) {
			var animator = obj.AddComponent<Animator>();
			animator.runtimeAnimatorController = ShowHide( duration, shown );
			return animator;
		}

		public static RuntimeAnimatorController ShowHide( float duration = 0.5f, bool shown = false ) {
			return new RuntimeAnimatorController()
				.AddState( shown ? "Shown" : "Hidden" )
				.AddState( shown ? "Hidden" : "Shown" )
				.AddBool( "Show", shown )
				.AddTransition( "Hidden", "Shown", "Show", true, duration )
				.AddTransition( "Shown", "Hidden", "Show", false, duration );
		}
	}
}
