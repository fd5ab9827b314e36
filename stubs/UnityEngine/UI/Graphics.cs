// Stand-in for the Unity engine's UI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, Text, Mask, VertexHelper): they hold their values and take part in layout; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		Color _color = Color.white;

		public virtual Color color { get { return _color; } set { _color = value; } }
		public virtual Material material { get; set; }
		public virtual bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		// The nearest enabled canvas among this object and its parents.
		public Canvas canvas {
			get {
				for( var t = transform; t != null; t = t.parent ) {
					var found = t.GetComponent<Canvas>();
					if( found != null && found.isActiveAndEnabled ) {
						return found;
					}
				}
				return null;
			}
		}

		public virtual void SetAllDirty() {
			SetLayoutDirty();
			SetVerticesDirty();
		}

		public virtual void SetLayoutDirty() {
			if( IsActive() ) {
				LayoutRebuilder.MarkLayoutForRebuild( rectTransform );
			}
		}

		// Nothing is drawn, so there is no mesh to rebuild.
		public virtual void SetVerticesDirty() {}

		protected virtual void OnPopulateMesh( VertexHelper vh ) {
			// This stub leaves the mesh empty, while Unity's Graphic fills it with one quad over
			// the rect in the graphic's color.
			vh.Clear();
		}

		protected override void OnEnable() {
			base.OnEnable();
			SetAllDirty();
		}

		protected override void OnDisable() {
			LayoutRebuilder.MarkLayoutForRebuild( rectTransform );
			base.OnDisable();
		}
	}

	public abstract class MaskableGraphic : Graphic {
		public bool maskable { get; set; } = true;
	}

	// Holds the vertices and triangles a graphic would draw.
	public class VertexHelper {
		readonly List<Vector3> _positions = new List<Vector3>();
		readonly List<Color32> _colors = new List<Color32>();
		readonly List<Vector2> _uvs = new List<Vector2>();
		readonly List<int> _indices = new List<int>();

		public int currentVertCount { get { return _positions.Count; } }
		public int currentIndexCount { get { return _indices.Count; } }

		public void Clear() {
			_positions.Clear();
			_colors.Clear();
			_uvs.Clear();
			_indices.Clear();
		}

		public void AddVert( Vector3 position, Color32 color, Vector2 uv0 ) {
			_positions.Add( position );
			_colors.Add( color );
			_uvs.Add( uv0 );
		}

		public void AddTriangle( int idx0, int idx1, int idx2 ) {
			_indices.Add( idx0 );
			_indices.Add( idx1 );
			_indices.Add( idx2 );
		}
	}

	// Its preferred size is the sprite's size in pixels.
	public class Image : MaskableGraphic, ILayoutElement {
		public enum Type { Simple, Sliced, Tiled, Filled }

		Sprite _sprite, _overrideSprite;
		float _fillAmount = 1f;

		public Sprite sprite {
			get { return _sprite; }
			set {
				if( _sprite != value ) {
					_sprite = value;
					SetAllDirty();
				}
			}
		}

		public Sprite overrideSprite {
			get { return _overrideSprite != null ? _overrideSprite : _sprite; }
			set {
				_overrideSprite = value;
				SetAllDirty();
			}
		}

		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01( value ); } }

		public virtual void CalculateLayoutInputHorizontal() {}
		public virtual void CalculateLayoutInputVertical() {}
		public virtual float minWidth { get { return 0f; } }
		/// <summary>
		/// This stub takes the sprite rect's pixels as they stand. Unity divides them by the
		/// sprite's pixels per unit over the canvas's reference pixels per unit, a ratio of 1 when
		/// both are 100. For sliced or tiled images, Unity uses the sprite's border size instead.
		/// </summary>
		public virtual float preferredWidth { get { return overrideSprite != null ? overrideSprite.rect.width : 0f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float preferredHeight { get { return overrideSprite != null ? overrideSprite.rect.height : 0f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	// No font is rasterised: a glyph is taken as half the font size wide and a line as the font size
	// times lineSpacing high. Lines wrap at the rect's width.
	public class Text : MaskableGraphic, ILayoutElement {
		string _text = "";
		Font _font;
		int _fontSize = 14;

		public virtual string text {
			get { return _text; }
			set {
				value = value ?? "";
				if( _text != value ) {
					_text = value;
					SetLayoutDirty();
				}
			}
		}

		public Font font { get { return _font; } set { _font = value; SetLayoutDirty(); } }
		public int fontSize { get { return _fontSize; } set { _fontSize = value; SetLayoutDirty(); } }
		public TextAnchor alignment { get; set; }
		public float lineSpacing { get; set; } = 1f;

		float glyphWidth { get { return _fontSize * 0.5f; } }

		public virtual void CalculateLayoutInputHorizontal() {}
		public virtual void CalculateLayoutInputVertical() {}
		public virtual float minWidth { get { return 0f; } }
		public virtual float flexibleWidth { get { return -1f; } }
		public virtual float minHeight { get { return 0f; } }
		public virtual float flexibleHeight { get { return -1f; } }
		public virtual int layoutPriority { get { return 0; } }

		public virtual float preferredWidth {
			get {
				int longest = 0;
				foreach( var line in _text.Split( '\n' ) ) {
					longest = Math.Max( longest, line.Length );
				}
				return longest * glyphWidth;
			}
		}

		public virtual float preferredHeight {
			get {
				if( _text.Length == 0 ) {
					return 0f;
				}
				float width = rectTransform != null ? rectTransform.rect.width : 0f;
				int rows = 0;
				foreach( var line in _text.Split( '\n' ) ) {
					float lineWidth = line.Length * glyphWidth;
					rows += width > 0f ? Math.Max( 1, (int)Math.Ceiling( lineWidth / width ) ) : 1;
				}
				return rows * _fontSize * lineSpacing;
			}
		}
	}

	public class Mask : UIBehaviour {
		public bool showMaskGraphic { get; set; } = true;
	}
}
