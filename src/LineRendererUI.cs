using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A UI line through points given in the rect's normalised space ((0,0) its bottom left, (1,1) its
/// top right), lineWidth pixels wide, one quad per segment.
/// </summary>
public class LineRendererUI : MaskableGraphic
{
	public float lineWidth = 2f;
	public Vector2[] points = new Vector2[2];

	/// <summary>
	/// The points are written one by one from outside, so the line is redrawn every frame.
	/// </summary>
	void Update()
	{
		SetVerticesDirty();
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();

		var rect = rectTransform.rect;
		for (int i = 0; i + 1 < points.Length; i++) {
			var start = rect.min + Vector2.Scale(rect.size, points[i]);
			var end = rect.min + Vector2.Scale(rect.size, points[i + 1]);
			var direction = end - start;
			var side = new Vector2(-direction.y, direction.x).normalized * (0.5f * lineWidth);

			int first = vh.currentVertCount;
			vh.AddVert(start - side, color, new Vector2(0f, 0f));
			vh.AddVert(start + side, color, new Vector2(0f, 1f));
			vh.AddVert(end + side, color, new Vector2(1f, 1f));
			vh.AddVert(end - side, color, new Vector2(1f, 0f));
			vh.AddTriangle(first, first + 1, first + 2);
			vh.AddTriangle(first + 2, first + 3, first);
		}
	}
}
