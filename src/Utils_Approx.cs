/*
 * Approximate equality tests for floats, vectors, quaternions, transforms and matrices. Each
 * overload without a tolerance forwards to the matching tolerance overload with a default: a tiny
 * value for scalars and 0.001 for the 3D types. Vectors compare squared distance, quaternions
 * compare the angle of their relative rotation in degrees, transforms combine all three of their
 * parts, and matrices test element by element.
 */
using System;
using UnityEngine;

public static partial class Utils {
	public static partial class Approx {
		public static float defaultTolerance1D {
			get { return 0.0000001f; }
		}

		public static float defaultTolerance3D { 
			get { return 0.001f; }
		}

		public static bool Equals( float lhs, float rhs ) {
			return Approx.Equals( lhs, rhs, Approx.defaultTolerance1D );
		}

		public static bool Equals( float lhs, float rhs, float tolerance ) {
			return Mathf.Abs( rhs - lhs ) < tolerance;
		}

		public static bool Equals( UnityEngine.Vector3 lhs, UnityEngine.Vector3 rhs ) {
			return Approx.Equals( lhs, rhs, Approx.defaultTolerance3D );
		}

		public static bool Equals( UnityEngine.Vector3 lhs, UnityEngine.Vector3 rhs, float tolerance ) {
			// Comparing squared lengths avoids a square root; a tolerance of 0.001 becomes a
			// squared bound of 0.000001.
			return ( rhs - lhs ).sqrMagnitude < Maths.Square(tolerance);
		}

		public static bool Equals( Quaternion lhs, Quaternion rhs ) {
			return Approx.Equals( lhs, rhs, Approx.defaultTolerance3D );
		}

		public static bool Equals( Quaternion lhs, Quaternion rhs, float tolerance ) {
			// lhs times the inverse of rhs is the identity when the two rotations match.
			// ToAngleAxis reports its angle in degrees in [0, 360], and an angle close to 360 is
			// also close to the identity, so both ends are accepted.
			var diff = lhs * Quaternion.Inverse( rhs );
			float angle;
			UnityEngine.Vector3 axis;

			diff.ToAngleAxis( out angle, out axis );
			return angle < tolerance || ( 360f - angle ) < tolerance;
		}

		public static bool Equals( Transform3 lhs, Transform3 rhs ) {
			return Approx.Equals( lhs, rhs, Approx.defaultTolerance3D );
		}

		public static bool Equals( Transform3 lhs, Transform3 rhs, float tolerance ) {
			// One tolerance serves all three parts, so the same number is read as a distance for
			// translation and scale but as degrees for rotation.
			return Approx.Equals( lhs.translation, rhs.translation, tolerance ) &&
				   Approx.Equals( lhs.rotation, rhs.rotation, tolerance ) &&
				   Approx.Equals( lhs.scale, rhs.scale, tolerance );
		}

		public static bool Equals( Matrix4x4 lhs, Matrix4x4 rhs ) {
			return Approx.Equals( lhs, rhs, Approx.defaultTolerance3D );
		}

		public static bool Equals( Matrix4x4 lhs, Matrix4x4 rhs, float tolerance ) {
			// Matrix4x4 indexes its 16 elements linearly. Unlike the scalar test, a difference
			// exactly equal to the tolerance still counts as equal here.
			for( var i = 0; i < 16; i++ ) {
				var diff = lhs[i] - rhs[i];
				if( Mathf.Abs( diff ) > tolerance ) {
					return false;
				}
			}
			return true;
		}
	} // class Approx
} // class Utils
