using UnityEngine;

/// <summary>
/// Animates a RectTransform from its present layout to one set by a callback. Animate notes the
/// rect, runs the callback at once to set the target, puts the rect back, and then moves it to the
/// target over the duration (in real time, eased at both ends). A new Animate starts from wherever
/// the rect is and replaces the running animation and its completion callback.
/// </summary>
public class AnimatableRect : MonoBehaviour
{
	public delegate void AnimationCallback();

	struct Layout
	{
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
	}

	Layout _from;
	Layout _to;
	float _duration;
	float _time;
	AnimationCallback _onComplete;
	bool _animating;

	public bool animating { get { return _animating; } }

	public RectTransform rectTransform { get { return transform as RectTransform; } }

	/// <summary>
	/// A duration of zero or less sets the target and completes at once.
	/// </summary>
	public void Animate(float duration, AnimationCallback setTargetLayout, AnimationCallback onComplete = null)
	{
		var from = GetLayout();
		setTargetLayout();

		_animating = false;
		_onComplete = null;

		if (duration <= 0f) {
			if (onComplete != null) {
				onComplete();
			}
			return;
		}

		_from = from;
		_to = GetLayout();
		_duration = duration;
		_time = 0f;
		_onComplete = onComplete;
		_animating = true;
		SetLayout(_from);
	}

	void Update()
	{
		if (!_animating) {
			return;
		}

		_time += Time.unscaledDeltaTime;
		if (_time < _duration) {
			var t = Utils.Maths.Ease(_time / _duration);
			SetLayout(new Layout {
				anchorMin = Vector2.Lerp(_from.anchorMin, _to.anchorMin, t),
				anchorMax = Vector2.Lerp(_from.anchorMax, _to.anchorMax, t),
				anchoredPosition = Vector2.Lerp(_from.anchoredPosition, _to.anchoredPosition, t),
				sizeDelta = Vector2.Lerp(_from.sizeDelta, _to.sizeDelta, t)
			});
			return;
		}

		// The animation is over before its callback runs, so the callback can start the next one.
		SetLayout(_to);
		_animating = false;
		var onComplete = _onComplete;
		_onComplete = null;
		if (onComplete != null) {
			onComplete();
		}
	}

	Layout GetLayout()
	{
		var rect = rectTransform;
		return new Layout {
			anchorMin = rect.anchorMin,
			anchorMax = rect.anchorMax,
			anchoredPosition = rect.anchoredPosition,
			sizeDelta = rect.sizeDelta
		};
	}

	void SetLayout(Layout layout)
	{
		var rect = rectTransform;
		rect.anchorMin = layout.anchorMin;
		rect.anchorMax = layout.anchorMax;
		rect.anchoredPosition = layout.anchoredPosition;
		rect.sizeDelta = layout.sizeDelta;
	}
}
