using UnityEngine;

public static class RectTransformExtensions {
	public static float GetWidth( this RectTransform rectTransform ) {
		return rectTransform.rect.width;
	}

	public static float GetHeight( this RectTransform rectTransform ) {
		return rectTransform.rect.height;
	}

	public static void SetWidth( this RectTransform rectTransform, float width ) {
		rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, width );
	}

	public static void SetHeight( this RectTransform rectTransform, float height ) {
		rectTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, height );
	}

	/// <summary>
	/// The size along axis the parent must have for this rect, with its current anchors and
	/// size delta, to come out at size.
	/// </summary>
	public static float SizeOfParentToFitSize( this RectTransform rectTransform, float size, RectTransform.Axis axis ) {
		var horizontal = axis == RectTransform.Axis.Horizontal;
		var sizeDelta = horizontal ? rectTransform.sizeDelta.x : rectTransform.sizeDelta.y;
		var anchorSpan = horizontal ? rectTransform.anchorMax.x - rectTransform.anchorMin.x : rectTransform.anchorMax.y - rectTransform.anchorMin.y;
		return ( size - sizeDelta ) / anchorSpan;
	}
}
