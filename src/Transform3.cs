using UnityEngine;

/// <summary>
/// A position, rotation and scale held as a value, like a Transform's local values without the
/// object. A point is scaled, then rotated, then moved: TransformPoint(p) = translation +
/// rotation * (scale * p). Inverse and products are exact for uniform scales.
/// </summary>
public struct Transform3 {
	public Vector3 translation;
	public Quaternion rotation;
	public Vector3 scale;

	public static Transform3 identity {
		get { return TR( Vector3.zero, Quaternion.identity ); }
	}

	public static Transform3 TR( Vector3 translation, Quaternion rotation ) {
		Transform3 transform;
		transform.translation = translation;
		transform.rotation = rotation;
		transform.scale = Vector3.one;
		return transform;
	}

	public static Transform3 Translation( Vector3 translation ) {
		return TR( translation, Quaternion.identity );
	}

	public Vector3 forward { get { return rotation * Vector3.forward; } }
	public Vector3 up { get { return rotation * Vector3.up; } }
	public Vector3 right { get { return rotation * Vector3.right; } }

	public Vector3 TransformPoint( Vector3 point ) {
		return translation + rotation * Vector3.Scale( scale, point );
	}

	public Transform3 Inverse() {
		Transform3 inverse;
		inverse.rotation = Quaternion.Inverse( rotation );
		inverse.scale = new Vector3( 1f / scale.x, 1f / scale.y, 1f / scale.z );
		inverse.translation = Vector3.Scale( inverse.scale, inverse.rotation * -translation );
		return inverse;
	}

	/// <summary>
	/// The transform that applies rhs first, then lhs.
	/// </summary>
	public static Transform3 operator *( Transform3 lhs, Transform3 rhs ) {
		Transform3 product;
		product.translation = lhs.TransformPoint( rhs.translation );
		product.rotation = lhs.rotation * rhs.rotation;
		product.scale = Vector3.Scale( lhs.scale, rhs.scale );
		return product;
	}
}
