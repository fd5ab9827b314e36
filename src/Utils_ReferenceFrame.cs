/*
 * Returns toFrame's rotation relative to fromFrame, as inverse(from) * to; a null frame counts as
 * the identity rotation.
 */
using UnityEngine;

public static partial class Utils {
	public static partial class ReferenceFrame {
		public static UnityEngine.Quaternion RotationBetween( UnityEngine.Transform fromFrame, UnityEngine.Transform toFrame ) {
			var t1 = ( fromFrame != null ) ? fromFrame.rotation : UnityEngine.Quaternion.identity;
			var t2 = ( toFrame != null ) ? toFrame.rotation : UnityEngine.Quaternion.identity;
			return UnityEngine.Quaternion.Inverse( t1 ) * t2; 
		}
	}
}
