/*
 * A scroll-area indicator that fades itself in or out each frame toward its visible flag. It
 * passes scroll-wheel input it catches on to the linked ScrollRect, so scrolling still works over
 * it. Visibility is stored in the CanvasGroup's interactable flag, so the same toggle also decides
 * whether it takes clicks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameViews.Story
{
	public class ScrollIndicator : MonoBehaviour, IScrollHandler
	{
		public ScrollRect scrollRect;
		public float fadeInDuration = 0.25f;
		public float fadeOutDuration = 0.5f;

		/// <summary>
		/// The height measured in Awake, before any code resizes the indicator through height.
		/// </summary>
		public float minimumHeight {
			get {
				return _initialHeight;
			}
		}
		public float height {
			get {
				return rectTransform.sizeDelta.y;
			}
			set {
				var size = rectTransform.sizeDelta;
				size.y = value;
				rectTransform.sizeDelta = size;
			}
		}
		public bool visible {
			get {
				return _canvasGroup.interactable;
			}
			set {
				_canvasGroup.interactable = value;
				_canvasGroup.blocksRaycasts = value;
			}
		}

		public void OnScroll (PointerEventData eventData) {
			scrollRect.OnScroll(eventData);
		}

		public RectTransform rectTransform {
			get {
				return transform as RectTransform;
			}
		}

		void Awake () {
			_canvasGroup = GetComponent<CanvasGroup>();
			_canvasGroup.alpha = 0;
			visible = false;
			_canvasGroup.blocksRaycasts = false;

			_initialHeight = rectTransform.rect.height;
		}

		void Update () {
			float targetAlpha = visible ? 1 : 0;
			float delta;
			// Fading out uses fadeOutDuration and fading in uses fadeInDuration. With 0.25 s at 60
			// fps, alpha moves about 0.067 per frame, so a full fade-in takes about 15 frames.
			if (targetAlpha < _canvasGroup.alpha) {
				delta = Time.deltaTime / fadeOutDuration;
			} else {
				delta = Time.deltaTime / fadeInDuration;
			}
			_canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, targetAlpha, delta);
		}


		private CanvasGroup _canvasGroup;
		private float _initialHeight;
	}
}
