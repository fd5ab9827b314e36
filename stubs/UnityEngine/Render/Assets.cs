// Stand-in for the Unity engine's render assets (Shader, Material, Texture, Texture2D, RenderTexture, Sprite, Font, Mesh): plain holders of their data; nothing reaches a GPU.
using System.Collections.Generic;

namespace UnityEngine {
	public class Shader : Object {
		static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();

		// Every name finds a shader; the same name finds the same one.
		public static Shader Find( string name ) {
			lock( _found ) {
				Shader shader;
				// Unlike Unity, whose Shader.Find gives null for a name no shader has, this stub
				// makes a new shader for an unknown name and keeps it.
				if( !_found.TryGetValue( name, out shader ) ) {
					shader = new Shader { name = name };
					_found[ name ] = shader;
				}
				return shader;
			}
		}

		// A fixed hash of the name (FNV-1a), so the same name always gives the same id.
		public static int PropertyToID( string name ) {
			uint hash = 2166136261;
			foreach( char c in name ) {
				hash = ( hash ^ c ) * 16777619;
			}
			return (int)hash;
		}
	}

	public class Material : Object {
		readonly Dictionary<int, object> _properties;

		public Material( Shader shader ) {
			this.shader = shader;
			_properties = new Dictionary<int, object>();
		}

		public Material( Material source ) {
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			_properties = new Dictionary<int, object>( source._properties );
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public void SetColor( string name, Color value ) { SetColor( Shader.PropertyToID( name ), value ); }
		public void SetColor( int nameID, Color value ) { _properties[ nameID ] = value; }
		public Color GetColor( string name ) { return GetColor( Shader.PropertyToID( name ) ); }
		public Color GetColor( int nameID ) { return Get<Color>( nameID ); }

		public void SetFloat( string name, float value ) { SetFloat( Shader.PropertyToID( name ), value ); }
		public void SetFloat( int nameID, float value ) { _properties[ nameID ] = value; }
		public float GetFloat( string name ) { return GetFloat( Shader.PropertyToID( name ) ); }
		public float GetFloat( int nameID ) { return Get<float>( nameID ); }

		public void SetVector( string name, Vector4 value ) { SetVector( Shader.PropertyToID( name ), value ); }
		public void SetVector( int nameID, Vector4 value ) { _properties[ nameID ] = value; }
		public Vector4 GetVector( string name ) { return GetVector( Shader.PropertyToID( name ) ); }
		public Vector4 GetVector( int nameID ) { return Get<Vector4>( nameID ); }

		public void SetTexture( string name, Texture value ) { SetTexture( Shader.PropertyToID( name ), value ); }
		public void SetTexture( int nameID, Texture value ) { _properties[ nameID ] = value; }
		public Texture GetTexture( string name ) { return GetTexture( Shader.PropertyToID( name ) ); }
		public Texture GetTexture( int nameID ) { return Get<Texture>( nameID ); }

		T Get<T>( int nameID ) {
			object value;
			return _properties.TryGetValue( nameID, out value ) && value is T ? (T)value : default( T );
		}
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		public Texture2D( int width, int height ) {
			this.width = width;
			this.height = height;
		}

		// Nothing is ever drawn, so reading pixels back leaves the texture blank as it was.
		public void ReadPixels( Rect source, int destX, int destY ) {}
		public void Apply() {}
	}

	public class RenderTexture : Texture {
		static RenderTexture _active;
		bool _created;

		public RenderTexture( int width, int height, int depth ) {
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public int depth { get; set; }

		// Like the engine, a render texture is created when it is first made active or drawn to.
		public static RenderTexture active {
			get { return _active; }
			set {
				_active = value;
				if( value != null ) {
					value.Create();
				}
			}
		}

		public static RenderTexture GetTemporary( int width, int height, int depthBuffer = 0 ) {
			// This stub always makes a new texture, whereas Unity's GetTemporary may hand back a
			// pooled texture of the same size and format released earlier.
			return new RenderTexture( width, height, depthBuffer );
		}

		public static void ReleaseTemporary( RenderTexture temp ) {
			temp.Release();
		}

		public bool IsCreated() { return _created; }
		public bool Create() { return _created = true; }
		public void Release() { _created = false; }
	}

	public class Sprite : Object {
		Texture2D _texture;
		Rect _rect;
		Vector2 _pivot;
		float _pixelsPerUnit = 100f;

		Sprite() {}

		// The pivot is given normalised to the rect and kept in pixels.
		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f ) {
			return new Sprite {
				_texture = texture,
				_rect = rect,
				_pivot = new Vector2( pivot.x * rect.width, pivot.y * rect.height ),
				_pixelsPerUnit = pixelsPerUnit
			};
		}

		public Texture2D texture { get { return _texture; } }
		public Rect rect { get { return _rect; } }
		public Vector2 pivot { get { return _pivot; } }
		public float pixelsPerUnit { get { return _pixelsPerUnit; } }

		// In world units about the pivot.
		public Bounds bounds {
			get {
				var size = new Vector3( _rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit, 0f );
				var center = new Vector3( ( _rect.width * 0.5f - _pivot.x ) / _pixelsPerUnit, ( _rect.height * 0.5f - _pivot.y ) / _pixelsPerUnit, 0f );
				return new Bounds( center, size );
			}
		}
	}

	public class Font : Object {
		public Font() {}
		public Font( string name ) { this.name = name; }
	}

	public class Mesh : Object {
		/// <summary>
		/// These arrays are handed out as they are, so editing one changes the mesh at once;
		/// Unity's getters return copies, which change the mesh only when assigned back.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
	}
}
