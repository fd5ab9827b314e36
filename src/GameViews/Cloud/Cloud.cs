/*
 * Moves one cloud sprite across its parent rectangle over a fixed lifetime. It fades the cloud in
 * and out at the ends of that life, and eases its path, tilt and size between a near-still look
 * and a moving look. Progress is derived from the remaining life, so reading and setting it both
 * go through the same 20-unit lifetime. Awake caches the cloud's own components and Start caches
 * the parent rectangle, which UpdateWithTime needs before it can place the cloud. Time slows to a
 * halt while the settings view is shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Cloud
{
    public class Cloud : ShowHideViewBase
    {
        const float kTotalLifeLength = 20f;
        const float kStartXNorm = 1.1f;
        const float kFadeSpeed = 4f;

        public Sprite sprite { get { return _image.sprite; } set { _image.sprite = value; } }
        public float driftSpeed = 1f;
        /// <summary>
        /// Progress runs from 0 at birth to 1 when life is used up, so 5 of 20 units left reads as
        /// 0.75. Life drains by driftSpeed per second, so at speed 2 a full pass takes 10 seconds.
        /// </summary>
        public float progress {
            get { return 1f - _lifeRemaining / kTotalLifeLength; }
            set { _lifeRemaining = (1f - value) * kTotalLifeLength; }
        }

        float kCloudScale = 3.5f;
        float _lifeRemaining = kTotalLifeLength;
        float _yNorm = Utils.Random.RandomFloat();
        float _xNorm = kStartXNorm;
		float _baseScale = 0.7f * Utils.Random.RandomFloat(1.2f, 1.5f);
        RectTransform _parentRectTransform;
        RectTransform _rectTransform;
        Image _image;
        float _shownFade;
        float _driftingEase = 1f;
        float _pauseTimeMulitplier = 1f;

        /// <summary>
        /// Recycles the cloud at the given progress. The zero-time update places, fades and scales
        /// it at once without draining any life.
        /// </summary>
        public void Reset (float resetProgress)
        {
            _image.enabled = true;
            progress = resetProgress;
            UpdateWithTime(0f);
        }

        public override float GetShownAlpha ()
        {
            return _shownFade;
        }

        void Awake ()
        {
            _rectTransform = GetComponent<RectTransform>();
            _image = GetComponent<Image>();
        }

        void Start ()
        {
            var parent = gameObject.GetParent();
            _parentRectTransform = parent.GetComponent<RectTransform>();
            UpdateWithTime(0f);
        }

        protected override void OnViewUpdate ()
        {
            UpdateWithTime(Time.deltaTime);
        }

        void UpdateWithTime (float t)
        {
            // While settings are shown, the time multiplier eases toward 0 at a rate of 2 per
            // second, so clouds take about half a second to stop and to restart.
            bool paused = settingsView.isShown;
            _pauseTimeMulitplier = Utils.Maths.MoveTowards(_pauseTimeMulitplier, paused ? 0f : 1f, 2f * t);
            t *= _pauseTimeMulitplier;

            const float drifting = 0.1f;
            const float movingOnPlatform = 0.5f;
            // driftingEase blends from the near-still look (speed near 0) to the moving look
            // (speed at or above the 0.1 threshold). It changes at 0.5 per second, so a change in
            // speed doesn't snap the path.
            var driftingProximity = Mathf.Clamp01(Utils.Maths.ConvertBetweenRanges(driftSpeed, 0f, drifting, 0f, 1f));
            _driftingEase = Utils.Maths.MoveTowards(_driftingEase, driftingProximity, movingOnPlatform * t);
            var driftingEase = Utils.Maths.Ease(_driftingEase);
            _lifeRemaining = Mathf.Max(0f, _lifeRemaining - driftSpeed * t);
            float progress = this.progress;
            const float easeFraction = 0.25f;
            progress = Mathf.Clamp01(progress);
            float fade = 1f;
            // Fades in over the first quarter of progress and out over the last. Progress 0.1 and
            // 0.9 both give 0.4, and anything from 0.25 to 0.75 gives 1.
            if (progress > 1f - easeFraction)
                fade = (1f - progress) / easeFraction;
            else if (progress < easeFraction)
                fade = progress / easeFraction;
            // _shownFade tracks show/hide separately and multiplies the edge fade, so hiding the
            // view fades every cloud whatever its progress.
            _shownFade = Utils.Maths.MoveTowards(_shownFade, isShown ? 1f : 0f, kFadeSpeed * t);

            var color = _image.color;
            color.a = Utils.Maths.Ease(fade * _shownFade);
            _image.enabled = isVisible;
            
            _image.color = color;

            var p0 = progress;
            var p1 = Utils.Maths.EaseOut(progress);
            var p = Mathf.Lerp(p0, p1, 0.5f);
            _xNorm = kStartXNorm - 1.2f * p; // fly left with a deceleration

            // Height is lowest where x passes wave2Position and rises with distance from it. The
            // moving look shifts that dip to x 0.7 and lowers it to -0.2 of the parent height.
            var t1 = _xNorm;
            var wave2Position = Mathf.Lerp(0.5f, 0.7f, driftingEase);
            var t2 = Mathf.Abs(t1 - wave2Position);
            t2 = Mathf.Clamp01(t2);
            const float amplitude1 = 0.1f;
            var amplitude2 = Mathf.Lerp(0.7f, 0.8f, driftingEase);
            const float offset1 = 0.1f;
            const float offset2 = -0.5f;
            var w1 = Mathf.Lerp(offset1, offset2, driftingEase);
            var w2 = Utils.Maths.EaseIn(t2);
            var amount = 0.4f;
            var yNorm = Mathf.Lerp(w1 * amount, amplitude2 * amount, w2);
            
            // The random _yNorm gives each cloud a fixed offset. Mathf.Lerp clamps its input, so
            // the offset stays within ±0.05 of the parent height.
            var cloudOffset = Mathf.Lerp(-0.5f * amplitude1, 0.5f * amplitude1, _yNorm);
            var totalYNoise = yNorm + cloudOffset;

            var parentRect = _parentRectTransform.rect;
            float x = Utils.Maths.Lerp (parentRect.min.x, parentRect.max.x, _xNorm);
            float y = Utils.Maths.Lerp (parentRect.min.y, parentRect.max.y, totalYNoise);
            _rectTransform.anchoredPosition = new Vector2 (x, y);

            // Tilt runs from -0.75 radians (about -43 degrees) at progress 0 to 0.25 radians
            // (about 14 degrees) at progress 1.
            var rotation = -(0.75f - progress * 1f);
            _rectTransform.localRotation = Quaternion.AngleAxis (Mathf.Rad2Deg * rotation, Vector3.forward);

            // Clouds shrink from scaleMax to scaleMin over their life. The moving look widens that
            // range from 1 to 0.8 into 1.8 to 0.5.
            var scaleMax = Mathf.Lerp(1f, 1.8f, driftingEase);
            var scaleMin = Mathf.Lerp(0.8f, 0.5f, driftingEase);
            var scaleEase = Utils.Maths.EaseOut(progress);
            var xyScale = Mathf.Lerp(scaleMax, scaleMin, scaleEase);
            var scale = xyScale * _baseScale * kCloudScale;
            _rectTransform.localScale = new Vector3 (scale, scale, scale);

            if (_lifeRemaining < 0f) {
                isShown = false;
                _image.enabled = false;
            }
        }

        static IShowHideView settingsView { get { return Static.settingsView; } }
    }
}
