/*
 * Lays out its AnimatableRect children like words in a paragraph, placing each one after the
 * previous word and spaceWidth, and wrapping when the next word would pass the rect's width.
 * Unity's layout pass first calls CalculateLayoutInputVertical, which measures the height without
 * moving words, then SetLayoutVertical, which positions them. AnimateToIndent reruns the layout
 * with an animated move. Results are cached by width, indent and screen size.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SentenceLayoutController : MonoBehaviour, ILayoutGroup, ILayoutElement {
	public float spaceWidth = 10;
	public float lineSpacing = 1.1f;
	public float indent = 0;

	public bool startsNewParagraph = true;
	public bool pixelEdgeAlignment = false;

	public bool confirmed = false;

	#region ILayoutController implementation
	public float trailingLineWidth { get; protected set; }
	public float lineHeight { get; protected set; }
	public void SetLayoutHorizontal() {
	}
	public void SetLayoutVertical() {
		PerformLayout(true, 0);
	}

	protected float PerformLayout(bool positionWords, float animationDuration) {
		// if the layout width was the same last time, also reuse the measured height
		Vector2 cachedScreenSize = new Vector2(Screen.width, Screen.height);

		float layoutWidth = rectTransform.rect.size.x;
		// A cached height is reused only when this pass just measures or the last pass already
		// positioned words. A positioning pass after a measuring pass still runs.
		if (layoutWidth == _lastLayoutWidth && indent == _lastLayoutIndent && cachedScreenSize == _cachedScreenSize) {
			// if no animation is being performed this frame, we can avoid doing the layout again
			if (!positionWords || _lastLayoutPositionedWords) return _lastLayoutHeight;
		}

		UpdateAnimatablesIfNecessary();

		float x = indent;
		float y = 0;
		// find out the height of a line
		// move the next word up until it goes over the limit
		foreach (AnimatableRect element in _animatableChildren) {
			RectTransform wordRect = element.rectTransform;

			float childWidth = LayoutUtility.GetPreferredWidth(wordRect);
			float childHeight = LayoutUtility.GetPreferredHeight(wordRect);

			// lineHeight comes from the first word ever measured and is kept across later layouts.
			if (lineHeight == 0) {
				lineHeight = childHeight * lineSpacing;
			}

			float newX = x + spaceWidth + childWidth;

			// A wrap resets x to 0 rather than indent, so only the first line is indented. For
			// example, with width 100, space 10 and words 40 wide, the first word ends at 50 and
			// the second at 100; the third would reach 150, so it moves to the next line and ends
			// at 50.
			if (newX > layoutWidth) {
				x = 0;
				y -= lineHeight;
				newX = (childWidth + spaceWidth);
			}

			// Words that are already animating are skipped.
			if (positionWords && !element.animating) {
				element.Animate(animationDuration, delegate () {
					wordRect.anchoredPosition = new Vector2(x, y);

					if (pixelEdgeAlignment) {
						Vector3 pos = wordRect.position;
						pos.x = Mathf.Round(pos.x);
						pos.y = Mathf.Round(pos.y);
						wordRect.position = pos;
					}

					wordRect.sizeDelta = new Vector2(childWidth, childHeight);
				}, null);
			}

			x = newX;
		}

		trailingLineWidth = x;
		// y holds the top of the last line, so one more lineHeight is added. For example, two
		// lines of height 22 give -(-22 - 22) = 44.
		_lastLayoutHeight = -(y - lineHeight);
		_lastLayoutWidth = layoutWidth;
		_lastLayoutIndent = indent;
		_lastLayoutPositionedWords = positionWords;
		_cachedScreenSize = cachedScreenSize;
		return _lastLayoutHeight;
	}

	public float AnimateToIndent(float newIndent, float duration) {
		if (indent != newIndent) {
			indent = newIndent;
			PerformLayout(true, duration);
		}

		if (_lastLayoutHeight > 0) {
			return _lastLayoutHeight;
		} else {
			// layout has not been performed, this is not very useful to the UI callee
			return LayoutUtility.GetMinHeight(rectTransform);
		}
	}
	#endregion

	#region ILayoutElement implementation
	public float minHeight {
		get {
			return _measuredHeight;
		}
	}

	public float minWidth {
		get {
			return 50;
		}
	}

	public float preferredHeight {
		get {
			return minHeight;
		}
	}

	public float preferredWidth {
		get {
			return -1;
		}
	}

	public float flexibleHeight {
		get {
			return 0;
		}
	}

	public float flexibleWidth {
		get {
			return 0;
		}
	}

	public int layoutPriority {
		get {
			return 1;
		}
	}

	public void CalculateLayoutInputHorizontal() {
		
	}

	public void CalculateLayoutInputVertical() {
		_measuredHeight = PerformLayout(false, 0);
	}
		
	#endregion

	private bool _animatablesDirty = true;
	private List<AnimatableRect> _animatableChildren;

	private float _measuredHeight;

	// magic values to avoid multiple recalculations
	private float _lastLayoutHeight;
	private float _lastLayoutWidth;
	private float _lastLayoutIndent;
	private bool _lastLayoutPositionedWords;
	private Vector2 _cachedScreenSize;


	public void OnTransformChildrenChanged() {
		this._animatablesDirty = true;

		// Adding or removing children clears the cache; otherwise an unchanged width would return
		// the old height.
		ResetCachedLayout();
	}
		
	private void UpdateAnimatablesIfNecessary () {
		if (_animatablesDirty) {
			if (_animatableChildren == null) _animatableChildren = new List<AnimatableRect>();
			else _animatableChildren.Clear();

			foreach (RectTransform child in transform) {
				var rect = child.GetComponent<AnimatableRect>();
				if (rect != null) {
					_animatableChildren.Add(rect);
				}
			}
			_animatablesDirty = false;
		}
	}

	public void ResetCachedLayout() {
		// With the width zeroed, the next layout misses the cache unless the rect's width really
		// is 0.
		_lastLayoutHeight = 0;
		_lastLayoutWidth = 0;
		_lastLayoutIndent = 0;
		_lastLayoutPositionedWords = false;
	}

	protected RectTransform rectTransform {
		get {
			return transform as RectTransform;
		}
	}
}
