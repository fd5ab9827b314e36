// Stand-in for the Unity engine's selectable controls (UnityEngine.UI Selectable, ColorBlock, Button, Slider): they hold their state and call their listeners; no tint is drawn.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI {
	public struct ColorBlock {
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }

		public static ColorBlock defaultColorBlock {
			get {
				return new ColorBlock {
					normalColor = new Color32( 255, 255, 255, 255 ),
					highlightedColor = new Color32( 245, 245, 245, 255 ),
					pressedColor = new Color32( 200, 200, 200, 255 ),
					disabledColor = new Color32( 200, 200, 200, 128 ),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public Transition transition { get; set; } = Transition.ColorTint;
		public Graphic targetGraphic { get; set; }
		public bool interactable { get; set; } = true;

		protected bool isPointerInside { get; private set; }
		protected bool isPointerDown { get; private set; }
		protected bool hasSelection { get; private set; }

		protected override void Awake() {
			if( targetGraphic == null ) {
				targetGraphic = GetComponent<Graphic>();
			}
		}

		// A canvas group above that is not interactable turns the control off, up to one that ignores its parents.
		public virtual bool IsInteractable() {
			if( !interactable ) {
				return false;
			}
			for( var t = transform; t != null; t = t.parent ) {
				foreach( var group in t.GetComponents<CanvasGroup>() ) {
					if( !group.interactable ) {
						return false;
					}
					if( group.ignoreParentGroups ) {
						return true;
					}
				}
			}
			return true;
		}

		public virtual void Select() {
			if( EventSystem.current != null ) {
				EventSystem.current.SetSelectedGameObject( gameObject );
			}
		}

		public virtual void OnPointerDown( PointerEventData eventData ) {
			if( eventData.button != PointerEventData.InputButton.Left ) {
				return;
			}
			if( IsInteractable() ) {
				Select();
			}
			isPointerDown = true;
		}

		public virtual void OnPointerUp( PointerEventData eventData ) {
			if( eventData.button == PointerEventData.InputButton.Left ) {
				isPointerDown = false;
			}
		}

		public virtual void OnPointerEnter( PointerEventData eventData ) { isPointerInside = true; }
		public virtual void OnPointerExit( PointerEventData eventData ) { isPointerInside = false; }
		public virtual void OnSelect( BaseEventData eventData ) { hasSelection = true; }
		public virtual void OnDeselect( BaseEventData eventData ) { hasSelection = false; }
	}

	public class Button : Selectable, IPointerClickHandler {
		public class ButtonClickedEvent : UnityEvent {}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick( PointerEventData eventData ) {
			if( eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable() ) {
				onClick.Invoke();
			}
		}
	}

	/// <summary>
	/// Unlike Unity's slider, which also takes its value from pointer drags and move input and
	/// updates its fill and handle, this one changes value only through its setters.
	/// </summary>
	public class Slider : Selectable {
		public class SliderEvent : UnityEvent<float> {}

		float _minValue, _maxValue = 1f, _value;
		bool _wholeNumbers;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float minValue { get { return _minValue; } set { _minValue = value; Set( _value ); } }
		public float maxValue { get { return _maxValue; } set { _maxValue = value; Set( _value ); } }
		public bool wholeNumbers { get { return _wholeNumbers; } set { _wholeNumbers = value; Set( _value ); } }

		public virtual float value {
			get { return _wholeNumbers ? Mathf.Round( _value ) : _value; }
			set { Set( value ); }
		}

		// The value is kept within min and max (rounded when whole numbers are asked for); listeners hear only a change.
		protected virtual void Set( float input, bool sendCallback = true ) {
			float clamped = Mathf.Clamp( input, _minValue, _maxValue );
			if( _wholeNumbers ) {
				clamped = Mathf.Round( clamped );
			}
			if( clamped == _value ) {
				return;
			}
			_value = clamped;
			if( sendCallback ) {
				onValueChanged.Invoke( clamped );
			}
		}
	}
}
