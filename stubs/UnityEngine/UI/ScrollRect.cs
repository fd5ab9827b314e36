// Stand-in for the Unity engine's ScrollRect (UnityEngine.UI): moves its content by scroll and drag events and reads/sets the normalised position from the content and view rects. No inertia runs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, ILayoutElement, ILayoutGroup {
		public enum MovementType { Unrestricted, Elastic, Clamped }

		[System.NonSerialized] bool _dragging;

		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public MovementType movementType { get; set; } = MovementType.Elastic;
		public float scrollSensitivity { get; set; } = 1f;

		RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform)transform; } }

		public Vector2 normalizedPosition {
			get { return new Vector2( horizontalNormalizedPosition, verticalNormalizedPosition ); }
			set {
				SetNormalizedPosition( value.x, 0 );
				SetNormalizedPosition( value.y, 1 );
			}
		}

		public float horizontalNormalizedPosition { get { return GetNormalizedPosition( 0 ); } set { SetNormalizedPosition( value, 0 ); } }
		public float verticalNormalizedPosition { get { return GetNormalizedPosition( 1 ); } set { SetNormalizedPosition( value, 1 ); } }

		// 0 with the content's low edge at the view's low edge, 1 with its high edge at the view's high edge.
		float GetNormalizedPosition( int axis ) {
			float viewMin, viewSize, contentMin, contentSize;
			GetBounds( axis, out viewMin, out viewSize, out contentMin, out contentSize );
			if( contentSize <= viewSize ) {
				return viewMin > contentMin ? 1f : 0f;
			}
			return ( viewMin - contentMin ) / ( contentSize - viewSize );
		}

		void SetNormalizedPosition( float value, int axis ) {
			float viewMin, viewSize, contentMin, contentSize;
			GetBounds( axis, out viewMin, out viewSize, out contentMin, out contentSize );
			float shift = viewMin - value * ( contentSize - viewSize ) - contentMin;
			if( Mathf.Abs( shift ) > 0.01f ) {
				Vector3 position = content.localPosition;
				if( axis == 0 ) {
					position.x += shift;
				} else {
					position.y += shift;
				}
				content.localPosition = position;
			}
		}

		// The view's and the content's extent along the axis, in the view's space; content smaller than
		// the view counts as the view's size, grown about the content's pivot.
		void GetBounds( int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize ) {
			Rect view = viewRect.rect;
			viewMin = axis == 0 ? view.x : view.y;
			viewSize = axis == 0 ? view.width : view.height;
			Rect own = content.rect;
			Vector3 a = viewRect.InverseTransformPoint( content.TransformPoint( new Vector3( own.x, own.y, 0f ) ) );
			Vector3 b = viewRect.InverseTransformPoint( content.TransformPoint( new Vector3( own.x + own.width, own.y + own.height, 0f ) ) );
			float lo = axis == 0 ? Mathf.Min( a.x, b.x ) : Mathf.Min( a.y, b.y );
			float hi = axis == 0 ? Mathf.Max( a.x, b.x ) : Mathf.Max( a.y, b.y );
			contentMin = lo;
			contentSize = hi - lo;
			float excess = viewSize - contentSize;
			if( excess > 0f ) {
				contentMin -= excess * ( axis == 0 ? content.pivot.x : content.pivot.y );
				contentSize = viewSize;
			}
		}

		// The wheel moves the content; a vertical-only rect takes a sideways wheel as vertical, and the
		// other way round.
		public virtual void OnScroll( PointerEventData data ) {
			if( !IsActive() || content == null ) {
				return;
			}
			Vector2 delta = data.scrollDelta;
			delta.y = -delta.y;
			if( vertical && !horizontal ) {
				if( Mathf.Abs( delta.x ) > Mathf.Abs( delta.y ) ) {
					delta.y = delta.x;
				}
				delta.x = 0f;
			}
			if( horizontal && !vertical ) {
				if( Mathf.Abs( delta.y ) > Mathf.Abs( delta.x ) ) {
					delta.x = delta.y;
				}
				delta.y = 0f;
			}
			MoveContent( delta * scrollSensitivity );
		}

		public virtual void OnBeginDrag( PointerEventData eventData ) {
			if( eventData.button == PointerEventData.InputButton.Left && IsActive() ) {
				_dragging = true;
			}
		}

		public virtual void OnDrag( PointerEventData eventData ) {
			if( !_dragging || !IsActive() || content == null ) {
				return;
			}
			Vector2 delta = eventData.delta;
			if( !horizontal ) {
				delta.x = 0f;
			}
			if( !vertical ) {
				delta.y = 0f;
			}
			MoveContent( delta );
		}

		public virtual void OnEndDrag( PointerEventData eventData ) {
			if( eventData.button == PointerEventData.InputButton.Left ) {
				_dragging = false;
			}
		}

		// With no frames of elastic spring-back, an elastic rect settles at once where a clamped one stops.
		void MoveContent( Vector2 delta ) {
			content.anchoredPosition = content.anchoredPosition + delta;
			if( movementType == MovementType.Unrestricted ) {
				return;
			}
			if( horizontal ) {
				SetNormalizedPosition( Mathf.Clamp01( GetNormalizedPosition( 0 ) ), 0 );
			}
			if( vertical ) {
				SetNormalizedPosition( Mathf.Clamp01( GetNormalizedPosition( 1 ) ), 1 );
			}
		}

		public virtual void CalculateLayoutInputHorizontal() {}
		public virtual void CalculateLayoutInputVertical() {}
		public virtual float minWidth { get { return -1f; } }
		public virtual float preferredWidth { get { return -1f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return -1f; } }
		public virtual float preferredHeight { get { return -1f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return -1; } }
		public virtual void SetLayoutHorizontal() {}
		public virtual void SetLayoutVertical() {}
	}
}
