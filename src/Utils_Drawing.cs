/*
 * Draws straight lines in immediate-mode GUI by stretching and rotating a single-pixel texture.
 * Every overload forwards to the four-argument Vector2 version, with GUI.contentColor and a width
 * of 1 as defaults. The Rect overloads draw the rect's diagonal from its top-left corner. The GUI
 * matrix and colour are saved first and restored at the end, so callers see no lasting change.
 */
using UnityEngine;

public static partial class Utils {
	public static partial class Drawing {
		public static void DrawLine( Rect rect ) {
			DrawLine( rect, GUI.contentColor, 1.0f );
		}

		public static void DrawLine( Rect rect, Color color ) {
			DrawLine( rect, color, 1.0f );
		}

		public static void DrawLine( Rect rect, float width ) {
			DrawLine( rect, GUI.contentColor, width );
		}

		public static void DrawLine( Rect rect, Color color, float width ) {
			DrawLine( new Vector2( rect.x, rect.y ), new Vector2( rect.x + rect.width, rect.y + rect.height ), color, width );
		}

		public static void DrawLine( Vector2 pointA, Vector2 pointB ) {
			DrawLine( pointA, pointB, GUI.contentColor, 1.0f );
		}

		public static void DrawLine( Vector2 pointA, Vector2 pointB, Color color ) {
			DrawLine( pointA, pointB, color, 1.0f );
		}

		public static void DrawLine( Vector2 pointA, Vector2 pointB, float width ) {
			DrawLine( pointA, pointB, GUI.contentColor, width );
		}

		public static void DrawLine( Vector2 pointA, Vector2 pointB, Color color, float width ) {
			var savedMatrix = GUI.matrix;
			// The 1x1 texture is created once and reused. Unity's implicit bool check also treats
			// a destroyed texture as missing, so it gets recreated.
			if( !lineTex ) {
				lineTex = new Texture2D( 1, 1 );
			}

			var savedColor = GUI.color;
			GUI.color = color;

			// Vector3.Angle is unsigned (0 to 180), so the sign comes from the y order. GUI y
			// grows downward, which means a line rising on screen gets a negative angle.
			var angle = UnityEngine.Vector3.Angle( pointB - pointA, Vector2.right );
			if( pointA.y > pointB.y ) {
				angle = -angle;
			}

			// Stretch and rotate a single pixel into the line
			GUIUtility.ScaleAroundPivot( new Vector2( ( pointB - pointA ).magnitude, width ), new Vector2( pointA.x, pointA.y + 0.5f ) );
			// Together with the scale just before it, this turns the 1x1 rect at pointA into a bar
			// as long as the line and as thick as width, turned to the line's angle.
			GUIUtility.RotateAroundPivot( angle, pointA );
			GUI.DrawTexture( new Rect( pointA.x, pointA.y, 1, 1 ), lineTex );

			GUI.matrix = savedMatrix;
			GUI.color = savedColor;
		}

		static Texture2D lineTex;
	}
}
