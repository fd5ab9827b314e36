using UnityEngine;

/// <summary>
/// Conversions between globe coordinates, positions on the globe and distances over its surface.
///
/// Coordinates are fractions of a turn, as on the flat map: x is the longitude, 0.5 at London and
/// growing eastward, wrapping from 1 back to 0 at the date line; y is the latitude, growing
/// northward (as Conversation's AngleFromTo reads it), 0 at the south pole and 1 at the north pole. The globe is a sphere of radius 1 about the origin with north
/// along +y; seen from outside with north up, east is to the right. A surface distance is the
/// angle in radians between two points, i.e. the length of the shortest path over the globe.
/// </summary>
public static class GlobeMaths {
	/// <summary>
	/// How a set of points spreads over the globe: their middle, and the surface distance from
	/// it to the farthest of them.
	/// </summary>
	public struct PointsSeparation {
		public Vector2 midPoint;
		public float maxRadius;
	}

	const float kEarthRadiusInMiles = 3959f;

	/// <summary>
	/// The point on the globe's surface at the given coordinates.
	/// </summary>
	public static Vector3 CoordinatesToWorld( Vector2 coordinates ) {
		float longitude = ( coordinates.x - 0.5f ) * 2f * Mathf.PI;
		float latitude = ( coordinates.y - 0.5f ) * Mathf.PI;
		float cosLatitude = Mathf.Cos( latitude );
		return new Vector3( -cosLatitude * Mathf.Sin( longitude ), Mathf.Sin( latitude ), cosLatitude * Mathf.Cos( longitude ) );
	}

	/// <summary>
	/// The coordinates of the surface point straight below (or above) the given position; x is
	/// in [0, 1).
	/// </summary>
	public static Vector2 WorldToCoordinates( Vector3 worldPosition ) {
		Vector3 direction = worldPosition.normalized;
		float latitude = Mathf.Asin( Mathf.Clamp( direction.y, -1f, 1f ) );
		float longitude = Mathf.Atan2( -direction.x, direction.z );
		float x = Utils.Maths.Wrap( longitude / ( 2f * Mathf.PI ) + 0.5f, 0f, 1f );
		float y = 0.5f + latitude / Mathf.PI;
		return new Vector2( x, y );
	}

	public static float SurfaceDistanceBetweenCoordinates( Vector2 from, Vector2 to ) {
		return AngleBetween( CoordinatesToWorld( from ), CoordinatesToWorld( to ) );
	}

	public static float SurfaceDistanceInMiles( float surfaceDistance ) {
		return surfaceDistance * kEarthRadiusInMiles;
	}

	/// <summary>
	/// The point a fraction t of the way along the shortest path over the globe from one point to
	/// the other, so the surface distance covered is t times the whole.
	/// </summary>
	public static Vector2 LerpCoordinates( Vector2 from, Vector2 to, float t ) {
		Vector3 fromPoint = CoordinatesToWorld( from );
		Vector3 toPoint = CoordinatesToWorld( to );
		float angle = AngleBetween( fromPoint, toPoint );
		float sinAngle = Mathf.Sin( angle );
		Vector3 point;
		if( sinAngle > 1e-6f ) {
			point = ( Mathf.Sin( ( 1f - t ) * angle ) / sinAngle ) * fromPoint + ( Mathf.Sin( t * angle ) / sinAngle ) * toPoint;
		} else {
			point = ( 1f - t ) * fromPoint + t * toPoint;
		}
		return WorldToCoordinates( point );
	}

	/// <summary>
	/// Position and rotation for an object standing on the globe at the given point: its up is
	/// the surface normal, its forward points north and its right east.
	/// </summary>
	public static Transform3 WorldPosToTransform( Vector3 worldPosition ) {
		Vector3 normal = worldPosition.normalized;
		Vector3 north = Vector3.up - normal * normal.y;
		return Transform3.TR( worldPosition, Quaternion.LookRotation( north, normal ) );
	}

	/// <summary>
	/// Coordinates measured from a start point: x is how far east of the start the location lies,
	/// in [0, 1); y is the location's own latitude.
	/// </summary>
	public static Vector2 LocationToLocationEastOf( Vector2 start, Vector2 location ) {
		return new Vector2( Utils.Maths.Wrap( location.x - start.x, 0f, 1f ), location.y );
	}

	/// <summary>
	/// The inverse of LocationToLocationEastOf: back from coordinates relative to the start to
	/// plain coordinates.
	/// </summary>
	public static Vector2 LocationFromLocationEastOf( Vector2 start, Vector2 relativeLocation ) {
		return new Vector2( Utils.Maths.Wrap( start.x + relativeLocation.x, 0f, 1f ), relativeLocation.y );
	}

	/// <summary>
	/// The middle of the points is the surface point under the average of their positions on the
	/// globe, which keeps points on both sides of the date line together.
	/// </summary>
	public static PointsSeparation SeparationOfCoordintes( Vector2[] coordinates ) {
		Vector3 sum = Vector3.zero;
		foreach( Vector2 coordinate in coordinates ) {
			sum += CoordinatesToWorld( coordinate );
		}

		PointsSeparation separation = new PointsSeparation();
		separation.midPoint = WorldToCoordinates( sum );
		separation.maxRadius = 0f;
		foreach( Vector2 coordinate in coordinates ) {
			separation.maxRadius = Mathf.Max( separation.maxRadius, SurfaceDistanceBetweenCoordinates( separation.midPoint, coordinate ) );
		}
		return separation;
	}

	static float AngleBetween( Vector3 from, Vector3 to ) {
		return Mathf.Atan2( Vector3.Cross( from, to ).magnitude, Vector3.Dot( from, to ) );
	}
}
