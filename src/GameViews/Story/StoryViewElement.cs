/*
 * Base class for story elements that fade in over simpleFadeDuration seconds, starting at a time
 * given in seconds from now. Alpha goes to the element's CanvasGroup when it has one. Otherwise it
 * goes into the alpha of its color, which lives on textComponent or, when there is none, in
 * _color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Story {
	public class StoryViewElement: MonoBehaviour {
		public float simpleFadeDuration;

		public Text textComponent { get; set; }

		public virtual Color color {
			get {
				if (textComponent) {
					return textComponent.color;
				} else {
					return _color;
				}
			}

			set {
				if (textComponent) {
					textComponent.color = value;
				} else {
					_color = value;
				}
			}
		}

		public virtual float alpha {
			get {
				if (_optionalCanvasGroup) {
					return _optionalCanvasGroup.alpha;
				} else {
					return color.a;
				}
			}
			set {
				if (_optionalCanvasGroup) {
					_optionalCanvasGroup.alpha = value;
				} else {
					color = color.SetAlpha(value);
				}
			}
		}

		// time in seconds
		public virtual float fadeStartTime {
			get {
				return _fadeStartTimeAbsolute - Time.time;
			}
			// The start is stored as an absolute time, so the value read counts down: setting 2 at
			// time 10 reads back as 1.5 at time 10.5.
			set {
				_fadeStartTimeAbsolute = Time.time + value;
			}
		}
		public virtual float fadeCompleteTime {
			get {
				return _fadeStartTimeAbsolute + simpleFadeDuration - Time.time;
			}
		}

		protected virtual void Awake () {
			_optionalCanvasGroup = GetComponent<CanvasGroup>();
		}

		protected virtual void Update () {
			float targetAlpha = Utils.Maths.Norm(Time.time, _fadeStartTimeAbsolute, _fadeStartTimeAbsolute + simpleFadeDuration);
			targetAlpha = Mathf.Clamp01(targetAlpha);
			// Writes only on change, so a finished fade stops touching the color every frame.
			if (targetAlpha != alpha) {
				alpha = targetAlpha;
			}
		}

		public Color _color = Color.white;
		private float _fadeStartTimeAbsolute;
		private CanvasGroup _optionalCanvasGroup;
	}
}
