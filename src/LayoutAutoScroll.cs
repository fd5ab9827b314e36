using UnityEngine;

/// <summary>
/// Scrolls the layout it sits on (the content of a scroll view) upward through its parent, at
/// scrollSpeedY pixels per real second, while scrollingY is on. It stops moving once the bottom of
/// the layout has come into view.
/// </summary>
public class LayoutAutoScroll : MonoBehaviour
{
	public float scrollSpeedY = 30f;
	public bool scrollingY { get; set; }

	RectTransform _rectTransform;

	void Awake()
	{
		_rectTransform = (RectTransform)transform;
	}

	void Update()
	{
		if (!scrollingY) {
			return;
		}

		var parentHeight = ((RectTransform)_rectTransform.parent).rect.height;
		var maxY = Mathf.Max(0f, _rectTransform.rect.height - parentHeight);
		var position = _rectTransform.anchoredPosition;
		position.y = Mathf.Min(position.y + scrollSpeedY * Time.unscaledDeltaTime, maxY);
		_rectTransform.anchoredPosition = position;
	}
}
