// Stand-in for the Unity engine's Camera: holds its settings and projects points with a real perspective or orthographic projection from its transform; it renders nothing.
namespace UnityEngine {
	public class Camera : Behaviour {
		float? _aspect;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect( 0f, 0f, 1f, 1f );
		public RenderTexture targetTexture { get; set; }

		// The first enabled camera tagged MainCamera, as in the engine.
		public static Camera main {
			get {
				foreach( Camera camera in FindObjectsOfType( typeof( Camera ) ) ) {
					if( camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera" ) {
						return camera;
					}
				}
				return null;
			}
		}

		// Set only while a camera renders, which never happens here.
		public static Camera current { get { return null; } }

		// Width over height of the pixel rect unless set.
		public float aspect {
			get { return _aspect ?? ( pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f ); }
			set { _aspect = value; }
		}

		// The viewport rect in pixels of the target texture, or of the screen.
		public Rect pixelRect {
			get {
				float width = targetTexture != null ? targetTexture.width : Screen.width;
				float height = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				float x0 = Mathf.Clamp01( r.x ), y0 = Mathf.Clamp01( r.y );
				float x1 = Mathf.Clamp01( r.x + r.width ), y1 = Mathf.Clamp01( r.y + r.height );
				return new Rect( x0 * width, y0 * height, ( x1 - x0 ) * width, ( y1 - y0 ) * height );
			}
		}

		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		// Half the view's width and height at the given depth.
		Vector2 HalfExtent( float depth ) {
			float half = orthographic ? orthographicSize : depth * Mathf.Tan( fieldOfView * 0.5f * Mathf.Deg2Rad );
			return new Vector2( half * aspect, half );
		}

		// Viewport x and y run 0..1 across the view; z is the distance in front of the camera.
		public Vector3 WorldToViewportPoint( Vector3 position ) {
			Vector3 local = Quaternion.Inverse( transform.rotation ) * ( position - transform.position );
			Vector2 half = HalfExtent( local.z );
			return new Vector3( 0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z );
		}

		public Vector3 ViewportToWorldPoint( Vector3 position ) {
			Vector2 half = HalfExtent( position.z );
			var local = new Vector3( ( position.x - 0.5f ) * 2f * half.x, ( position.y - 0.5f ) * 2f * half.y, position.z );
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint( Vector3 position ) {
			Rect px = pixelRect;
			return new Vector3( px.x + position.x * px.width, px.y + position.y * px.height, position.z );
		}

		public Vector3 ScreenToViewportPoint( Vector3 position ) {
			Rect px = pixelRect;
			return new Vector3( ( position.x - px.x ) / px.width, ( position.y - px.y ) / px.height, position.z );
		}

		public Vector3 WorldToScreenPoint( Vector3 position ) { return ViewportToScreenPoint( WorldToViewportPoint( position ) ); }
		public Vector3 ScreenToWorldPoint( Vector3 position ) { return ViewportToWorldPoint( ScreenToViewportPoint( position ) ); }

		// The ray starts on the near plane.
		public Ray ViewportPointToRay( Vector3 position ) {
			position.z = nearClipPlane;
			Vector3 origin = ViewportToWorldPoint( position );
			Vector3 direction = orthographic ? transform.forward : ( origin - transform.position ).normalized;
			return new Ray( origin, direction );
		}

		public Ray ScreenPointToRay( Vector3 position ) { return ViewportPointToRay( ScreenToViewportPoint( position ) ); }
	}
}
