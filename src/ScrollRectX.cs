using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectX {
	/// <summary>
	/// How far the content can scroll on each axis: the content's size less the viewport's
	/// (the scroll rect's own rect when it has no viewport), never below 0.
	/// </summary>
	public static Vector2 GetScrollableDistance( ScrollRect scrollRect ) {
		var viewport = scrollRect.viewport != null ? scrollRect.viewport : ( RectTransform )scrollRect.transform;
		var content = scrollRect.content.rect.size;
		var view = viewport.rect.size;
		return new Vector2( Mathf.Max( 0f, content.x - view.x ), Mathf.Max( 0f, content.y - view.y ) );
	}
}
