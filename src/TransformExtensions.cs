using UnityEngine;

public static class TransformExtensions {
	/// <summary>
	/// Re-parents the transform; its local position, rotation and scale are kept as they were
	/// (so its world placement follows the new parent).
	/// </summary>
	public static void SetParentKeepingLocalTransform( this Transform transform, Transform parent ) {
		var localPosition = transform.localPosition;
		var localRotation = transform.localRotation;
		var localScale = transform.localScale;
		transform.SetParent( parent, false );
		transform.localPosition = localPosition;
		transform.localRotation = localRotation;
		transform.localScale = localScale;
	}

	/// <summary>
	/// The transform's world placement: position, rotation and lossy scale.
	/// </summary>
	public static Transform3 ToTransform3( this Transform transform ) {
		return new Transform3 { translation = transform.position, rotation = transform.rotation, scale = transform.lossyScale };
	}
}
