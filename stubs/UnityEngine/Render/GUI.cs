// Stand-in for the Unity engine's immediate-mode GUI and Graphics (GUI, GUIUtility, Graphics): the GUI state is kept, drawing calls draw nothing.
namespace UnityEngine {
	public static class GUI {
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawTexture( Rect position, Texture image ) {}
		public static void Label( Rect position, string text ) {}
	}

	public static class GUIUtility {
		public static void RotateAroundPivot( float angle, Vector2 pivotPoint ) {
			AroundPivot( Quaternion.Euler( 0f, 0f, angle ), Vector3.one, pivotPoint );
		}

		public static void ScaleAroundPivot( Vector2 scale, Vector2 pivotPoint ) {
			AroundPivot( Quaternion.identity, new Vector3( scale.x, scale.y, 1f ), pivotPoint );
		}

		// Puts a rotation or scale about the pivot (a screen point) in front of GUI.matrix.
		static void AroundPivot( Quaternion rotation, Vector3 scale, Vector2 pivotPoint ) {
			Vector3 pivot = pivotPoint;
			GUI.matrix = Matrix4x4.TRS( pivot, Quaternion.identity, Vector3.one ) * Matrix4x4.TRS( Vector3.zero, rotation, scale )
				* Matrix4x4.TRS( -pivot, Quaternion.identity, Vector3.one ) * GUI.matrix;
		}
	}

	public static class Graphics {
		// Nothing is drawn; the destination is created as a real blit would.
		public static void Blit( Texture source, RenderTexture dest ) {
			if( dest != null ) {
				dest.Create();
			}
		}

		public static void Blit( Texture source, RenderTexture dest, Material mat ) {
			Blit( source, dest );
		}
	}
}
