// Stand-in for the Unity engine's EventSystem, its event data and EventTrigger (UnityEngine.EventSystems). No pointer is attached, so raycasts find nothing; an EventTrigger runs its entries on the pointer events (enter, exit, down, up, click) sent to its object.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
	public class EventSystem : UIBehaviour {
		static readonly List<EventSystem> _systems = new List<EventSystem>();

		// The first enabled event system, as in the engine.
		public static EventSystem current { get { return _systems.Count > 0 ? _systems[ 0 ] : null; } }

		[System.NonSerialized] GameObject _selected;

		public GameObject currentSelectedGameObject { get { return _selected; } }

		// The old selection hears OnDeselect and the new one OnSelect.
		public void SetSelectedGameObject( GameObject selected ) {
			if( selected == _selected ) {
				return;
			}
			var data = new BaseEventData( this );
			if( _selected != null ) {
				foreach( var handler in _selected.GetComponents<IDeselectHandler>() ) {
					handler.OnDeselect( data );
				}
			}
			_selected = selected;
			if( selected != null ) {
				foreach( var handler in selected.GetComponents<ISelectHandler>() ) {
					handler.OnSelect( data );
				}
			}
		}

		// Nothing is drawn, so no graphic lies under any point.
		public void RaycastAll( PointerEventData eventData, List<RaycastResult> raycastResults ) {
			raycastResults.Clear();
		}

		protected override void OnEnable() {
			base.OnEnable();
			_systems.Add( this );
		}

		protected override void OnDisable() {
			_systems.Remove( this );
			base.OnDisable();
		}
	}

	public class BaseEventData {
		readonly EventSystem _eventSystem;

		public BaseEventData( EventSystem eventSystem ) { _eventSystem = eventSystem; }

		public EventSystem eventSystem { get { return _eventSystem; } }
	}

	public class PointerEventData : BaseEventData {
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData( EventSystem eventSystem ) : base( eventSystem ) {}

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 scrollDelta { get; set; }
		public InputButton button { get; set; }
	}

	public struct RaycastResult {
		public GameObject gameObject { get; set; }
	}

	public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

	// Each entry's callback is called with the event data of the pointer events of its kind.
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
		public class TriggerEvent : UnityEvent<BaseEventData> {}

		public class Entry {
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		void Execute( EventTriggerType id, BaseEventData eventData ) {
			foreach( var entry in triggers ) {
				if( entry.eventID == id ) {
					entry.callback.Invoke( eventData );
				}
			}
		}

		public virtual void OnPointerEnter( PointerEventData eventData ) { Execute( EventTriggerType.PointerEnter, eventData ); }
		public virtual void OnPointerExit( PointerEventData eventData ) { Execute( EventTriggerType.PointerExit, eventData ); }
		public virtual void OnPointerDown( PointerEventData eventData ) { Execute( EventTriggerType.PointerDown, eventData ); }
		public virtual void OnPointerUp( PointerEventData eventData ) { Execute( EventTriggerType.PointerUp, eventData ); }
		public virtual void OnPointerClick( PointerEventData eventData ) { Execute( EventTriggerType.PointerClick, eventData ); }
	}
}
