// Stand-in for the Unity engine's RectTransform (a UI rectangle placed by anchors within its parent's rectangle).
namespace UnityEngine {
	public sealed class RectTransform : Transform {
		public enum Axis {
			Horizontal = 0,
			Vertical = 1
		}

		internal Vector2 m_AnchorMin = new Vector2( 0.5f, 0.5f );
		internal Vector2 m_AnchorMax = new Vector2( 0.5f, 0.5f );
		internal Vector2 m_AnchoredPosition = Vector2.zero;
		internal Vector2 m_SizeDelta = new Vector2( 100f, 100f );
		internal Vector2 m_Pivot = new Vector2( 0.5f, 0.5f );

		public Vector2 anchorMin {
			get { return m_AnchorMin; }
			set { m_AnchorMin = value; }
		}

		public Vector2 anchorMax {
			get { return m_AnchorMax; }
			set { m_AnchorMax = value; }
		}

		public Vector2 anchoredPosition {
			get { return m_AnchoredPosition; }
			set { m_AnchoredPosition = value; }
		}

		public Vector2 sizeDelta {
			get { return m_SizeDelta; }
			set { m_SizeDelta = value; }
		}

		public Vector2 pivot {
			get { return m_Pivot; }
			set { m_Pivot = value; }
		}

		/// The parent's rectangle; a parent that is no RectTransform (or none) counts as an empty one at its origin.
		Rect parentRect {
			get {
				var parentRectTransform = m_Parent as RectTransform;
				return (object)parentRectTransform == null ? new Rect( 0f, 0f, 0f, 0f ) : parentRectTransform.rect;
			}
		}

		public Rect rect {
			get {
				var parentSize = parentRect.size;
				var size = new Vector2(
					parentSize.x * ( m_AnchorMax.x - m_AnchorMin.x ) + m_SizeDelta.x,
					parentSize.y * ( m_AnchorMax.y - m_AnchorMin.y ) + m_SizeDelta.y );
				return new Rect( -m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y );
			}
		}

		public Vector2 offsetMin {
			get { return m_AnchoredPosition - Vector2.Scale( m_SizeDelta, m_Pivot ); }
			set {
				var change = value - offsetMin;
				m_SizeDelta -= change;
				m_AnchoredPosition += Vector2.Scale( change, Vector2.one - m_Pivot );
			}
		}

		public Vector2 offsetMax {
			get { return m_AnchoredPosition + Vector2.Scale( m_SizeDelta, Vector2.one - m_Pivot ); }
			set {
				var change = value - offsetMax;
				m_SizeDelta += change;
				m_AnchoredPosition += Vector2.Scale( change, m_Pivot );
			}
		}

		public void SetSizeWithCurrentAnchors( Axis axis, float size ) {
			int i = (int)axis;
			var parentSize = parentRect.size;
			float anchorSpan = i == 0 ? m_AnchorMax.x - m_AnchorMin.x : m_AnchorMax.y - m_AnchorMin.y;
			float parentLength = i == 0 ? parentSize.x : parentSize.y;
			if( i == 0 ) {
				m_SizeDelta.x = size - parentLength * anchorSpan;
			} else {
				m_SizeDelta.y = size - parentLength * anchorSpan;
			}
		}

		/// Where the anchors put the pivot within the parent's rectangle (in the parent's local space).
		Vector2 anchorReference {
			get {
				var p = parentRect;
				return new Vector2(
					p.x + p.width * ( m_AnchorMin.x + ( m_AnchorMax.x - m_AnchorMin.x ) * m_Pivot.x ),
					p.y + p.height * ( m_AnchorMin.y + ( m_AnchorMax.y - m_AnchorMin.y ) * m_Pivot.y ) );
			}
		}

		internal override Vector3 GetLocalPosition() {
			var reference = anchorReference;
			return new Vector3( reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_LocalPosition.z );
		}

		internal override void SetLocalPosition( Vector3 value ) {
			var reference = anchorReference;
			m_AnchoredPosition = new Vector2( value.x - reference.x, value.y - reference.y );
			m_LocalPosition = new Vector3( 0f, 0f, value.z );
		}
	}
}
