/*
 * Debug line drawing whose calls are removed unless ENABLE_DEBUG_DRAW is defined. The
 * CoordinateFrame overload without a scale uses 10 units.
 */
using System.Diagnostics;
using UnityEngine;

public static partial class Utils {
	public static partial class DebugDraw {
		[Conditional( "ENABLE_DEBUG_DRAW" )]
		public static void Line( UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, Color color ) {
			// No duration is passed, so the line shows in the scene view for a single frame.
			UnityEngine.Debug.DrawLine( startPos, endPos, color );
		}

		[Conditional( "ENABLE_DEBUG_DRAW" )]
		public static void CoordinateFrame( Transform3 transform ) {
			CoordinateFrame( transform, 10.0f );
		}

		[Conditional( "ENABLE_DEBUG_DRAW" )]
		public static void CoordinateFrame( Transform3 transform, float scale ) {
			var origin = transform.translation;
			var forward = origin + transform.forward * scale;
			var up = origin + transform.up * scale;
			var right = origin + transform.right * scale;
		}
	}
}
