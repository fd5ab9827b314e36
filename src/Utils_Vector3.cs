/*
 * Vector helpers built on dot products with a normalised direction. RemoveComponentAlongLine drops
 * the part of a vector parallel to a line. RemoveComponentInDirection drops it only when the
 * vector points along the direction, leaving opposing vectors unchanged. SphericalLerp rotates
 * from toward to by a fraction of the rotation between them, so the length of from is kept.
 */
using UnityEngine;

public static partial class Utils {
	public static partial class Vector3 {
		public static UnityEngine.Vector3 RemoveComponentAlongLine( UnityEngine.Vector3 vector, UnityEngine.Vector3 direction ) {
			var unitDirection = direction.normalized;
			var dotProd = UnityEngine.Vector3.Dot( vector, unitDirection );
			return vector - dotProd * unitDirection;
		}

		public static UnityEngine.Vector3 RemoveComponentInDirection( UnityEngine.Vector3 vector, UnityEngine.Vector3 direction ) {
			var unitDirection = direction.normalized;
			var dotProd = UnityEngine.Vector3.Dot( vector, unitDirection );

			// (3, 1, 0) against the +x direction loses its 3 and becomes (0, 1, 0); (-3, 1, 0) is
			// returned unchanged.
			if( dotProd > 0.0f ) {
				return vector - dotProd * unitDirection;
			}
			return vector;
		}

		public static UnityEngine.Vector3 SphericalLerp( UnityEngine.Vector3 from, UnityEngine.Vector3 to, float alpha ) {
  			// FromToRotation takes the shortest rotation between the vectors. Lerping it from
  			// identity gives exactly 45 degrees at alpha 0.5 for perpendicular inputs, by
  			// symmetry.
  			var rotation = UnityEngine.Quaternion.FromToRotation( from, to );
			rotation = UnityEngine.Quaternion.Lerp( UnityEngine.Quaternion.identity, rotation, alpha );
			return rotation * from;
		}

        public static UnityEngine.Vector3 SphericalLerpClamp( UnityEngine.Vector3 from, UnityEngine.Vector3 to, float alpha ) {
            return SphericalLerp( from, to, Mathf.Clamp01( alpha ) );
        } 
	}
}
