// Stand-in for the Unity engine's UI auto-layout (UnityEngine.UI layout interfaces, groups, LayoutElement, LayoutUtility, LayoutRebuilder; RectOffset and TextAnchor).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class RectOffset {
		public RectOffset() {}
		public RectOffset( int left, int right, int top, int bottom ) {
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }
	}
}

namespace UnityEngine.UI {
	public interface ILayoutElement {
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
	}

	public interface ILayoutController {
		void SetLayoutHorizontal();
		void SetLayoutVertical();
	}

	public interface ILayoutGroup : ILayoutController {}
	public interface ILayoutSelfController : ILayoutController {}
	public interface ILayoutIgnorer { bool ignoreLayout { get; } }

	public static class LayoutUtility {
		public static float GetMinSize( RectTransform rect, int axis ) { return axis == 0 ? GetMinWidth( rect ) : GetMinHeight( rect ); }
		public static float GetPreferredSize( RectTransform rect, int axis ) { return axis == 0 ? GetPreferredWidth( rect ) : GetPreferredHeight( rect ); }
		public static float GetFlexibleSize( RectTransform rect, int axis ) { return axis == 0 ? GetFlexibleWidth( rect ) : GetFlexibleHeight( rect ); }

		public static float GetMinWidth( RectTransform rect ) { return GetLayoutProperty( rect, e => e.minWidth, 0f ); }
		public static float GetPreferredWidth( RectTransform rect ) {
			return Mathf.Max( GetLayoutProperty( rect, e => e.minWidth, 0f ), GetLayoutProperty( rect, e => e.preferredWidth, 0f ) );
		}
		public static float GetFlexibleWidth( RectTransform rect ) { return GetLayoutProperty( rect, e => e.flexibleWidth, 0f ); }

		public static float GetMinHeight( RectTransform rect ) { return GetLayoutProperty( rect, e => e.minHeight, 0f ); }
		public static float GetPreferredHeight( RectTransform rect ) {
			return Mathf.Max( GetLayoutProperty( rect, e => e.minHeight, 0f ), GetLayoutProperty( rect, e => e.preferredHeight, 0f ) );
		}
		public static float GetFlexibleHeight( RectTransform rect ) { return GetLayoutProperty( rect, e => e.flexibleHeight, 0f ); }

		// Among the active layout elements on the rect, the highest priority wins and, within it, the
		// largest value; a negative value means "not set" and is skipped.
		public static float GetLayoutProperty( RectTransform rect, Func<ILayoutElement, float> property, float defaultValue ) {
			if( rect == null ) {
				return 0f;
			}
			float result = defaultValue;
			int bestPriority = int.MinValue;
			foreach( var element in LayoutRebuilder.Active<ILayoutElement>( rect ) ) {
				int priority = element.layoutPriority;
				float value = property( element );
				if( priority < bestPriority || value < 0f ) {
					continue;
				}
				if( priority > bestPriority ) {
					result = value;
					bestPriority = priority;
				} else if( value > result ) {
					result = value;
				}
			}
			return result;
		}
	}

	// Marked layout roots are rebuilt when the canvases update (Canvas.ForceUpdateCanvases, also run once a frame).
	public static class LayoutRebuilder {
		static readonly List<RectTransform> _pending = new List<RectTransform>();
		static bool _rebuilding;

		// The root is the topmost rect reached through parents that hold an active layout group.
		public static void MarkLayoutForRebuild( RectTransform rect ) {
			if( rect == null ) {
				return;
			}
			var root = rect;
			for( var parent = rect.parent as RectTransform; parent != null && Active<ILayoutGroup>( parent ).Count > 0; parent = parent.parent as RectTransform ) {
				root = parent;
			}
			if( root == rect && Active<ILayoutController>( rect ).Count == 0 ) {
				return;
			}
			if( !_pending.Contains( root ) ) {
				_pending.Add( root );
			}
		}

		public static void ForceRebuildLayoutImmediate( RectTransform layoutRoot ) {
			Rebuild( layoutRoot );
		}

		// Shallowest roots first; roots marked while this runs are rebuilt in the same pass.
		internal static void RebuildPending() {
			if( _rebuilding ) {
				return;
			}
			_rebuilding = true;
			try {
				_pending.RemoveAll( rect => rect == null );
				_pending.Sort( ( a, b ) => Depth( a ).CompareTo( Depth( b ) ) );
				for( int i = 0; i < _pending.Count; i++ ) {
					try {
						if( _pending[ i ] != null ) {
							Rebuild( _pending[ i ] );
						}
					} catch( Exception e ) {
						Debug.LogException( e );
					}
				}
				_pending.Clear();
			} finally {
				_rebuilding = false;
			}
		}

		static int Depth( Transform t ) {
			int depth = 0;
			for( var p = t.parent; p != null; p = p.parent ) {
				depth++;
			}
			return depth;
		}

		static void Rebuild( RectTransform root ) {
			Calculate( root, e => e.CalculateLayoutInputHorizontal() );
			Control( root, c => c.SetLayoutHorizontal() );
			Calculate( root, e => e.CalculateLayoutInputVertical() );
			Control( root, c => c.SetLayoutVertical() );
		}

		// Children before parents, since a parent's sizes come from its children's.
		static void Calculate( RectTransform rect, Action<ILayoutElement> action ) {
			if( rect == null ) {
				return;
			}
			var elements = Active<ILayoutElement>( rect );
			if( elements.Count == 0 && rect.GetComponent<ILayoutGroup>() == null ) {
				return;
			}
			for( int i = 0; i < rect.childCount; i++ ) {
				Calculate( rect.GetChild( i ) as RectTransform, action );
			}
			foreach( var element in elements ) {
				action( element );
			}
		}

		// Parents before children: self controllers size their own rect, then groups place the children.
		static void Control( RectTransform rect, Action<ILayoutController> action ) {
			if( rect == null ) {
				return;
			}
			var controllers = Active<ILayoutController>( rect );
			if( controllers.Count == 0 ) {
				return;
			}
			foreach( var controller in controllers ) {
				if( controller is ILayoutSelfController ) {
					action( controller );
				}
			}
			foreach( var controller in controllers ) {
				if( !( controller is ILayoutSelfController ) ) {
					action( controller );
				}
			}
			for( int i = 0; i < rect.childCount; i++ ) {
				Control( rect.GetChild( i ) as RectTransform, action );
			}
		}

		// The rect's components of type T, leaving out behaviours that are disabled or inactive.
		internal static List<T> Active<T>( RectTransform rect ) where T : class {
			var result = new List<T>();
			foreach( var item in rect.GetComponents<T>() ) {
				var behaviour = item as Behaviour;
				if( behaviour == null || behaviour.isActiveAndEnabled ) {
					result.Add( item );
				}
			}
			return result;
		}
	}

	public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup {
		RectOffset _padding = new RectOffset();
		TextAnchor _childAlignment = TextAnchor.UpperLeft;
		readonly List<RectTransform> _rectChildren = new List<RectTransform>();
		Vector2 _totalMin, _totalPreferred, _totalFlexible;

		/// <summary>
		/// Every assignment to these setters marks a rebuild here, even when the value is
		/// unchanged, whereas Unity's layout group setters mark a rebuild only when the value
		/// actually changes.
		/// </summary>
		public RectOffset padding { get { return _padding; } set { _padding = value; SetDirty(); } }
		public TextAnchor childAlignment { get { return _childAlignment; } set { _childAlignment = value; SetDirty(); } }

		protected RectTransform rectTransform { get { return transform as RectTransform; } }
		protected List<RectTransform> rectChildren { get { return _rectChildren; } }

		// Collects the active children that no layout ignorer takes out of the layout.
		public virtual void CalculateLayoutInputHorizontal() {
			_rectChildren.Clear();
			var rect = rectTransform;
			for( int i = 0; i < rect.childCount; i++ ) {
				var child = rect.GetChild( i ) as RectTransform;
				if( child == null || !child.gameObject.activeInHierarchy ) {
					continue;
				}
				var ignorers = child.GetComponents<ILayoutIgnorer>();
				if( ignorers.Length == 0 || Array.Exists( ignorers, ignorer => !ignorer.ignoreLayout ) ) {
					_rectChildren.Add( child );
				}
			}
		}

		public abstract void CalculateLayoutInputVertical();
		public abstract void SetLayoutHorizontal();
		public abstract void SetLayoutVertical();

		public virtual float minWidth { get { return _totalMin.x; } }
		public virtual float preferredWidth { get { return _totalPreferred.x; } }
		public virtual float flexibleWidth { get { return _totalFlexible.x; } }
		public virtual float minHeight { get { return _totalMin.y; } }
		public virtual float preferredHeight { get { return _totalPreferred.y; } }
		public virtual float flexibleHeight { get { return _totalFlexible.y; } }
		public virtual int layoutPriority { get { return 0; } }

		protected float GetTotalMinSize( int axis ) { return axis == 0 ? _totalMin.x : _totalMin.y; }
		protected float GetTotalPreferredSize( int axis ) { return axis == 0 ? _totalPreferred.x : _totalPreferred.y; }
		protected float GetTotalFlexibleSize( int axis ) { return axis == 0 ? _totalFlexible.x : _totalFlexible.y; }

		protected void SetLayoutInputForAxis( float totalMin, float totalPreferred, float totalFlexible, int axis ) {
			if( axis == 0 ) {
				_totalMin.x = totalMin;
				_totalPreferred.x = totalPreferred;
				_totalFlexible.x = totalFlexible;
			} else {
				_totalMin.y = totalMin;
				_totalPreferred.y = totalPreferred;
				_totalFlexible.y = totalFlexible;
			}
		}

		// 0 for left/top, 0.5 for centre, 1 for right/bottom.
		protected float GetAlignmentOnAxis( int axis ) {
			int a = (int)_childAlignment;
			return ( axis == 0 ? a % 3 : a / 3 ) * 0.5f;
		}

		protected float GetStartOffset( int axis, float requiredSpaceWithoutPadding ) {
			float padded = requiredSpaceWithoutPadding + ( axis == 0 ? _padding.horizontal : _padding.vertical );
			float available = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
			return ( axis == 0 ? _padding.left : _padding.top ) + ( available - padded ) * GetAlignmentOnAxis( axis );
		}

		protected void SetChildAlongAxis( RectTransform rect, int axis, float pos ) {
			if( rect != null ) {
				SetChildAlongAxis( rect, axis, pos, axis == 0 ? rect.sizeDelta.x : rect.sizeDelta.y );
			}
		}

		// Anchors the child to the top left corner and places it pos from that edge, size long.
		protected void SetChildAlongAxis( RectTransform rect, int axis, float pos, float size ) {
			if( rect == null ) {
				return;
			}
			rect.anchorMin = Vector2.up;
			rect.anchorMax = Vector2.up;
			Vector2 sizeDelta = rect.sizeDelta;
			Vector2 position = rect.anchoredPosition;
			if( axis == 0 ) {
				sizeDelta.x = size;
				position.x = pos + size * rect.pivot.x;
			} else {
				sizeDelta.y = size;
				position.y = -pos - size * ( 1f - rect.pivot.y );
			}
			rect.sizeDelta = sizeDelta;
			rect.anchoredPosition = position;
		}

		/// <summary>
		/// While a layout rebuild is running, Unity's layout group defers this mark to the next
		/// frame with a coroutine. This stub marks at once, so the root joins the rebuild pass
		/// already under way.
		/// </summary>
		protected void SetDirty() {
			if( IsActive() ) {
				LayoutRebuilder.MarkLayoutForRebuild( rectTransform );
			}
		}

		protected override void OnEnable() {
			base.OnEnable();
			SetDirty();
		}

		protected override void OnDisable() {
			LayoutRebuilder.MarkLayoutForRebuild( rectTransform );
			base.OnDisable();
		}

		protected virtual void OnTransformChildrenChanged() {
			SetDirty();
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup {
		float _spacing;
		bool _forceExpandWidth = true, _forceExpandHeight = true, _controlWidth = true, _controlHeight = true;

		public float spacing { get { return _spacing; } set { _spacing = value; SetDirty(); } }
		public bool childForceExpandWidth { get { return _forceExpandWidth; } set { _forceExpandWidth = value; SetDirty(); } }
		public bool childForceExpandHeight { get { return _forceExpandHeight; } set { _forceExpandHeight = value; SetDirty(); } }
		public bool childControlWidth { get { return _controlWidth; } set { _controlWidth = value; SetDirty(); } }
		public bool childControlHeight { get { return _controlHeight; } set { _controlHeight = value; SetDirty(); } }

		// Along the stacking axis the children's sizes add up (with spacing); across it the largest counts.
		protected void CalcAlongAxis( int axis, bool isVertical ) {
			float pad = axis == 0 ? padding.horizontal : padding.vertical;
			bool stacked = ( axis == 1 ) == isVertical;
			float min = pad, preferred = pad, flexible = 0f;
			foreach( var child in rectChildren ) {
				float childMin, childPreferred, childFlexible;
				GetChildSizes( child, axis, out childMin, out childPreferred, out childFlexible );
				if( stacked ) {
					min += childMin + spacing;
					preferred += childPreferred + spacing;
					flexible += childFlexible;
				} else {
					min = Mathf.Max( min, childMin + pad );
					preferred = Mathf.Max( preferred, childPreferred + pad );
					flexible = Mathf.Max( flexible, childFlexible );
				}
			}
			if( stacked && rectChildren.Count > 0 ) {
				min -= spacing;
				preferred -= spacing;
			}
			SetLayoutInputForAxis( min, Mathf.Max( min, preferred ), flexible, axis );
		}

		// Sizes go from min toward preferred as room allows, and room past preferred goes to flexible children.
		protected void SetChildrenAlongAxis( int axis, bool isVertical ) {
			float size = axis == 0 ? rectTransform.rect.width : rectTransform.rect.height;
			float pad = axis == 0 ? padding.horizontal : padding.vertical;
			bool control = axis == 0 ? childControlWidth : childControlHeight;
			float alignment = GetAlignmentOnAxis( axis );
			float childMin, childPreferred, childFlexible;

			if( ( axis == 1 ) != isVertical ) {
				foreach( var child in rectChildren ) {
					GetChildSizes( child, axis, out childMin, out childPreferred, out childFlexible );
					float space = Mathf.Clamp( size - pad, childMin, childFlexible > 0f ? size : childPreferred );
					Place( child, axis, GetStartOffset( axis, space ), space, control, alignment );
				}
				return;
			}

			float totalMin = GetTotalMinSize( axis ), totalPreferred = GetTotalPreferredSize( axis ), totalFlexible = GetTotalFlexibleSize( axis );
			float pos = axis == 0 ? padding.left : padding.top;
			if( totalFlexible == 0f && totalPreferred < size ) {
				pos = GetStartOffset( axis, totalPreferred - pad );
			}
			float towardPreferred = totalMin != totalPreferred ? Mathf.Clamp01( ( size - totalMin ) / ( totalPreferred - totalMin ) ) : 0f;
			float perFlexible = size > totalPreferred && totalFlexible > 0f ? ( size - totalPreferred ) / totalFlexible : 0f;
			foreach( var child in rectChildren ) {
				GetChildSizes( child, axis, out childMin, out childPreferred, out childFlexible );
				float childSize = Mathf.Lerp( childMin, childPreferred, towardPreferred ) + childFlexible * perFlexible;
				Place( child, axis, pos, childSize, control, alignment );
				pos += childSize + spacing;
			}
		}

		// A child whose size the group doesn't control keeps it and is aligned within its cell.
		void Place( RectTransform child, int axis, float pos, float cell, bool control, float alignment ) {
			if( control ) {
				SetChildAlongAxis( child, axis, pos, cell );
			} else {
				float own = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
				SetChildAlongAxis( child, axis, pos + ( cell - own ) * alignment );
			}
		}

		void GetChildSizes( RectTransform child, int axis, out float min, out float preferred, out float flexible ) {
			if( axis == 0 ? childControlWidth : childControlHeight ) {
				min = LayoutUtility.GetMinSize( child, axis );
				preferred = LayoutUtility.GetPreferredSize( child, axis );
				flexible = LayoutUtility.GetFlexibleSize( child, axis );
			} else {
				min = preferred = axis == 0 ? child.sizeDelta.x : child.sizeDelta.y;
				flexible = 0f;
			}
			if( axis == 0 ? childForceExpandWidth : childForceExpandHeight ) {
				flexible = Mathf.Max( flexible, 1f );
			}
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup {
		public override void CalculateLayoutInputHorizontal() {
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis( 0, false );
		}
		public override void CalculateLayoutInputVertical() { CalcAlongAxis( 1, false ); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis( 0, false ); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis( 1, false ); }
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {
		public override void CalculateLayoutInputHorizontal() {
			base.CalculateLayoutInputHorizontal();
			CalcAlongAxis( 0, true );
		}
		public override void CalculateLayoutInputVertical() { CalcAlongAxis( 1, true ); }
		public override void SetLayoutHorizontal() { SetChildrenAlongAxis( 0, true ); }
		public override void SetLayoutVertical() { SetChildrenAlongAxis( 1, true ); }
	}

	// Sizes a -1 leaves to the other layout elements on the object.
	public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer {
		bool _ignoreLayout;
		float _minWidth = -1f, _minHeight = -1f, _preferredWidth = -1f, _preferredHeight = -1f, _flexibleWidth = -1f, _flexibleHeight = -1f;
		int _layoutPriority = 1;

		/// <summary>
		/// As with the group setters, each assignment here marks a rebuild even when the value is
		/// the same, while Unity's layout element does so only on a change.
		/// </summary>
		public virtual bool ignoreLayout { get { return _ignoreLayout; } set { _ignoreLayout = value; SetDirty(); } }
		public virtual float minWidth { get { return _minWidth; } set { _minWidth = value; SetDirty(); } }
		public virtual float minHeight { get { return _minHeight; } set { _minHeight = value; SetDirty(); } }
		public virtual float preferredWidth { get { return _preferredWidth; } set { _preferredWidth = value; SetDirty(); } }
		public virtual float preferredHeight { get { return _preferredHeight; } set { _preferredHeight = value; SetDirty(); } }
		public virtual float flexibleWidth { get { return _flexibleWidth; } set { _flexibleWidth = value; SetDirty(); } }
		public virtual float flexibleHeight { get { return _flexibleHeight; } set { _flexibleHeight = value; SetDirty(); } }
		public virtual int layoutPriority { get { return _layoutPriority; } set { _layoutPriority = value; SetDirty(); } }

		public virtual void CalculateLayoutInputHorizontal() {}
		public virtual void CalculateLayoutInputVertical() {}

		protected override void OnEnable() {
			base.OnEnable();
			SetDirty();
		}

		protected void SetDirty() {
			if( IsActive() ) {
				LayoutRebuilder.MarkLayoutForRebuild( transform as RectTransform );
			}
		}
	}
}
