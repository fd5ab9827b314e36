// Stand-in for the Unity engine's Vector3 (3D vector maths).
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace UnityEngine {
	// Saved by the game's JSON serializer as its components only.
	[DataContract]
	public struct Vector3 : IEquatable<Vector3> {
		[DataMember] public float x;
		[DataMember] public float y;
		[DataMember] public float z;

		public Vector3( float x, float y, float z ) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3( float x, float y ) {
			this.x = x;
			this.y = y;
			this.z = 0f;
		}

		public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }
		public static Vector3 one { get { return new Vector3( 1f, 1f, 1f ); } }
		public static Vector3 up { get { return new Vector3( 0f, 1f, 0f ); } }
		public static Vector3 down { get { return new Vector3( 0f, -1f, 0f ); } }
		public static Vector3 left { get { return new Vector3( -1f, 0f, 0f ); } }
		public static Vector3 right { get { return new Vector3( 1f, 0f, 0f ); } }
		public static Vector3 forward { get { return new Vector3( 0f, 0f, 1f ); } }
		public static Vector3 back { get { return new Vector3( 0f, 0f, -1f ); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt( x * x + y * y + z * z ); } }

		public Vector3 normalized {
			get {
				Vector3 v = this;
				v.Normalize();
				return v;
			}
		}

		public void Normalize() {
			float mag = magnitude;
			if( mag > 1e-5f ) {
				this = this / mag;
			} else {
				this = zero;
			}
		}

		public static float Dot( Vector3 a, Vector3 b ) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public static Vector3 Cross( Vector3 a, Vector3 b ) {
			return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x );
		}

		public static float Distance( Vector3 a, Vector3 b ) { return ( a - b ).magnitude; }
		public static Vector3 Scale( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }

		// Unsigned angle in degrees.
		public static float Angle( Vector3 from, Vector3 to ) {
			float denominator = (float)Math.Sqrt( from.sqrMagnitude * to.sqrMagnitude );
			if( denominator < 1e-15f ) return 0f;
			float cos = Mathf.Clamp( Dot( from, to ) / denominator, -1f, 1f );
			return (float)Math.Acos( cos ) * Mathf.Rad2Deg;
		}

		public static Vector3 Lerp( Vector3 a, Vector3 b, float t ) {
			t = Mathf.Clamp01( t );
			return new Vector3( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t, a.z + ( b.z - a.z ) * t );
		}

		// Turns the direction along the great circle and interpolates the length linearly.
		public static Vector3 Slerp( Vector3 a, Vector3 b, float t ) {
			t = Mathf.Clamp01( t );
			float magA = a.magnitude;
			float magB = b.magnitude;
			if( magA < 1e-5f || magB < 1e-5f ) return Lerp( a, b, t );
			Vector3 dirA = a / magA;
			Vector3 dirB = b / magB;
			float mag = magA + ( magB - magA ) * t;
			float cos = Mathf.Clamp( Dot( dirA, dirB ), -1f, 1f );
			if( cos > 0.999999f ) return Lerp( dirA, dirB, t ).normalized * mag;
			Vector3 axis = Cross( dirA, dirB );
			if( axis.sqrMagnitude < 1e-12f ) {
				// Opposite directions: turn about any axis perpendicular to a.
				axis = Cross( dirA, Math.Abs( dirA.x ) < 0.9f ? right : up );
			}
			float angle = (float)Math.Acos( cos ) * t * Mathf.Rad2Deg;
			return Quaternion.AngleAxis( angle, axis ) * dirA * mag;
		}

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator -( Vector3 a ) { return new Vector3( -a.x, -a.y, -a.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator *( float d, Vector3 a ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator /( Vector3 a, float d ) { return new Vector3( a.x / d, a.y / d, a.z / d ); }

		// Unity compares vectors approximately (squared distance under 1e-10).
		public static bool operator ==( Vector3 lhs, Vector3 rhs ) { return ( lhs - rhs ).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=( Vector3 lhs, Vector3 rhs ) { return !( lhs == rhs ); }

		public bool Equals( Vector3 other ) { return x.Equals( other.x ) && y.Equals( other.y ) && z.Equals( other.z ); }
		public override bool Equals( object other ) { return other is Vector3 && Equals( (Vector3)other ); }
		public override int GetHashCode() { return x.GetHashCode() ^ ( y.GetHashCode() << 2 ) ^ ( z.GetHashCode() >> 2 ); }

		public override string ToString() {
			return "(" + x.ToString( "F1", CultureInfo.InvariantCulture ) + ", " + y.ToString( "F1", CultureInfo.InvariantCulture ) + ", " +
				z.ToString( "F1", CultureInfo.InvariantCulture ) + ")";
		}
	}
}
