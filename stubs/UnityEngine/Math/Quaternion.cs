// Stand-in for the Unity engine's Quaternion (rotations). Angles are in degrees, Euler order Z, X, Y like Unity.
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace UnityEngine {
	// Saved by the game's JSON serializer as its components only.
	[DataContract]
	public struct Quaternion : IEquatable<Quaternion> {
		[DataMember] public float x;
		[DataMember] public float y;
		[DataMember] public float z;
		[DataMember] public float w;

		public Quaternion( float x, float y, float z, float w ) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion( 0f, 0f, 0f, 1f ); } }

		public static float Dot( Quaternion a, Quaternion b ) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public Quaternion normalized {
			get {
				float mag = (float)Math.Sqrt( Dot( this, this ) );
				if( mag < Mathf.Epsilon ) return identity;
				return new Quaternion( x / mag, y / mag, z / mag, w / mag );
			}
		}

		public void Normalize() { this = normalized; }

		public static Quaternion AngleAxis( float angle, Vector3 axis ) {
			float mag = axis.magnitude;
			if( mag < 1e-6f ) return identity;
			float half = angle * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin( half ) / mag;
			return new Quaternion( axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos( half ) );
		}

		public static Quaternion Euler( float x, float y, float z ) {
			return AngleAxis( y, Vector3.up ) * AngleAxis( x, Vector3.right ) * AngleAxis( z, Vector3.forward );
		}

		public static Quaternion Euler( Vector3 euler ) { return Euler( euler.x, euler.y, euler.z ); }

		public Vector3 eulerAngles {
			get {
				float m02 = 2f * ( x * z + w * y ), m22 = 1f - 2f * ( x * x + y * y );
				float m10 = 2f * ( x * y + w * z ), m11 = 1f - 2f * ( x * x + z * z );
				float m12 = 2f * ( y * z - w * x );
				float m00 = 1f - 2f * ( y * y + z * z ), m20 = 2f * ( x * z - w * y );
				float sx = Mathf.Clamp( -m12, -1f, 1f );
				float ex = (float)Math.Asin( sx );
				float ey, ez;
				if( Math.Abs( sx ) < 0.99999f ) {
					ey = (float)Math.Atan2( m02, m22 );
					ez = (float)Math.Atan2( m10, m11 );
				} else {
					ey = (float)Math.Atan2( -m20, m00 );
					ez = 0f;
				}
				return new Vector3( WrapDegrees( ex * Mathf.Rad2Deg ), WrapDegrees( ey * Mathf.Rad2Deg ), WrapDegrees( ez * Mathf.Rad2Deg ) );
			}
			set { this = Euler( value ); }
		}

		static float WrapDegrees( float angle ) {
			angle %= 360f;
			if( angle < 0f ) angle += 360f;
			return angle >= 360f || angle == 0f ? 0f : angle;
		}

		public void ToAngleAxis( out float angle, out Vector3 axis ) {
			Quaternion q = normalized;
			float cw = Mathf.Clamp( q.w, -1f, 1f );
			angle = 2f * (float)Math.Acos( cw ) * Mathf.Rad2Deg;
			float s = (float)Math.Sqrt( 1f - cw * cw );
			if( s < 1e-6f ) {
				axis = Vector3.right;
			} else {
				axis = new Vector3( q.x / s, q.y / s, q.z / s );
			}
		}

		public static Quaternion Inverse( Quaternion rotation ) {
			return new Quaternion( -rotation.x, -rotation.y, -rotation.z, rotation.w );
		}

		public static Quaternion FromToRotation( Vector3 fromDirection, Vector3 toDirection ) {
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			float cos = Vector3.Dot( from, to );
			if( cos < -0.999999f ) {
				Vector3 axis = Vector3.Cross( from, Math.Abs( from.x ) < 0.9f ? Vector3.right : Vector3.up );
				return AngleAxis( 180f, axis );
			}
			Vector3 cross = Vector3.Cross( from, to );
			// Half-way quaternion: (cross, 1 + cos), normalised.
			return new Quaternion( cross.x, cross.y, cross.z, 1f + cos ).normalized;
		}

		public static Quaternion LookRotation( Vector3 forward ) { return LookRotation( forward, Vector3.up ); }

		public static Quaternion LookRotation( Vector3 forward, Vector3 upwards ) {
			Vector3 f = forward.normalized;
			// A zero forward gives identity without a word here, whereas Unity also returns
			// identity but logs a message about the zero viewing vector.
			if( f.sqrMagnitude < 1e-12f ) return identity;
			Vector3 r = Vector3.Cross( upwards, f );
			if( r.sqrMagnitude < 1e-12f ) return FromToRotation( Vector3.forward, f );
			r.Normalize();
			Vector3 u = Vector3.Cross( f, r );
			return FromBasis( r, u, f );
		}

		// Rotation whose matrix has the columns r, u, f.
		static Quaternion FromBasis( Vector3 r, Vector3 u, Vector3 f ) {
			float m00 = r.x, m01 = u.x, m02 = f.x;
			float m10 = r.y, m11 = u.y, m12 = f.y;
			float m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if( trace > 0f ) {
				float s = (float)Math.Sqrt( trace + 1f ) * 2f;
				q = new Quaternion( ( m21 - m12 ) / s, ( m02 - m20 ) / s, ( m10 - m01 ) / s, 0.25f * s );
			} else if( m00 > m11 && m00 > m22 ) {
				float s = (float)Math.Sqrt( 1f + m00 - m11 - m22 ) * 2f;
				q = new Quaternion( 0.25f * s, ( m01 + m10 ) / s, ( m02 + m20 ) / s, ( m21 - m12 ) / s );
			} else if( m11 > m22 ) {
				float s = (float)Math.Sqrt( 1f + m11 - m00 - m22 ) * 2f;
				q = new Quaternion( ( m01 + m10 ) / s, 0.25f * s, ( m12 + m21 ) / s, ( m02 - m20 ) / s );
			} else {
				float s = (float)Math.Sqrt( 1f + m22 - m00 - m11 ) * 2f;
				q = new Quaternion( ( m02 + m20 ) / s, ( m12 + m21 ) / s, 0.25f * s, ( m10 - m01 ) / s );
			}
			return q.normalized;
		}

		public static Quaternion Lerp( Quaternion a, Quaternion b, float t ) { return LerpUnclamped( a, b, Mathf.Clamp01( t ) ); }

		public static Quaternion LerpUnclamped( Quaternion a, Quaternion b, float t ) {
			if( Dot( a, b ) < 0f ) b = new Quaternion( -b.x, -b.y, -b.z, -b.w );
			return new Quaternion( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t, a.z + ( b.z - a.z ) * t, a.w + ( b.w - a.w ) * t ).normalized;
		}

		public static Quaternion Slerp( Quaternion a, Quaternion b, float t ) { return SlerpUnclamped( a, b, Mathf.Clamp01( t ) ); }

		public static Quaternion SlerpUnclamped( Quaternion a, Quaternion b, float t ) {
			float cos = Dot( a, b );
			if( cos < 0f ) {
				b = new Quaternion( -b.x, -b.y, -b.z, -b.w );
				cos = -cos;
			}
			if( cos > 0.9995f ) return LerpUnclamped( a, b, t );
			float theta = (float)Math.Acos( Math.Min( cos, 1f ) );
			float sin = (float)Math.Sin( theta );
			float wa = (float)Math.Sin( ( 1f - t ) * theta ) / sin;
			float wb = (float)Math.Sin( t * theta ) / sin;
			return new Quaternion( a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb ).normalized;
		}

		public static Quaternion operator *( Quaternion a, Quaternion b ) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion rotation, Vector3 point ) {
			Vector3 q = new Vector3( rotation.x, rotation.y, rotation.z );
			Vector3 t = 2f * Vector3.Cross( q, point );
			return point + rotation.w * t + Vector3.Cross( q, t );
		}

		// Unity treats two rotations as equal when their dot product is within 1e-6 of one.
		public static bool operator ==( Quaternion lhs, Quaternion rhs ) { return Dot( lhs, rhs ) > 0.999999f; }
		public static bool operator !=( Quaternion lhs, Quaternion rhs ) { return !( lhs == rhs ); }

		public bool Equals( Quaternion other ) { return x.Equals( other.x ) && y.Equals( other.y ) && z.Equals( other.z ) && w.Equals( other.w ); }
		public override bool Equals( object other ) { return other is Quaternion && Equals( (Quaternion)other ); }
		public override int GetHashCode() { return x.GetHashCode() ^ ( y.GetHashCode() << 2 ) ^ ( z.GetHashCode() >> 2 ) ^ ( w.GetHashCode() >> 1 ); }

		public override string ToString() {
			return "(" + x.ToString( "F1", CultureInfo.InvariantCulture ) + ", " + y.ToString( "F1", CultureInfo.InvariantCulture ) + ", " +
				z.ToString( "F1", CultureInfo.InvariantCulture ) + ", " + w.ToString( "F1", CultureInfo.InvariantCulture ) + ")";
		}
	}
}
