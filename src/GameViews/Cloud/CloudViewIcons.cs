/*
 * Shows a row of clickable icons centred on this view, fading them in one after another when shown
 * and all together when hidden. Callers add icons by name, optionally with a subtitle, which marks
 * the layout dirty. Each view update then refreshes fades, lays out once if dirty, and lets number
 * keys click icons. Cleared icons leave the live list at once and are destroyed either on the next
 * update or after fading out, so they stop counting toward the shown alpha and stop answering
 * keys. Fades use unscaled time, so they keep running when the game's time scale is zero.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Maths = Utils.Maths;

namespace GameViews.Cloud
{
    public class CloudViewIcons : ShowHideViewBase
    {
        public Icon.IconData[] iconsData;
        public GameObject iconPrefab;
        [UnityEngine.Tooltip ("Horizontal spacing between icons, measured in pixels")]
        public float iconXSpacingInPixels = 150f;

        const float kIconFadeDuration = 0.25f;
        float _showTransitionStartTime = -1f;
        IList<Icon> _icons = new List<Icon>();
        IList<Icon> _immediateDestroyIcons = new List<Icon>();
        IList<Icon> _fadeDestroyingIcons = new List<Icon>();
        bool _layoutIsDirty;

        public Icon AddIcon (string iconName)
        {
            var icon = CreateIcon(iconName);
            _icons.Add(icon);
            _layoutIsDirty = true;
            return icon;
        }

        public Icon AddIcon (string iconName, string subtitle)
        {
            var icon = AddIcon(iconName);
            icon.subtitle = subtitle;
            return icon;
        }

        /// <summary>
        /// Hours are truncated, so 2.7 skipped hours shows "(+2 hours)" and anything under one hour
        /// leaves the subtitle null.
        /// </summary>
        public Icon AddIcon (string iconName, Utils.Time timeSkippedByOption)
        {
            var hoursSkipped = (int)timeSkippedByOption.hours;
            var subtitle = hoursSkipped > 0 ? "(+" + hoursSkipped + " hours)" : null;
            var icon = AddIcon(iconName);
            icon.subtitle = subtitle;
            return icon;
        }

        /// <summary>
        /// Icons are spaced evenly and centred on x 0, so three icons at 150 pixels land at -150, 0
        /// and 150. A single icon gets a zero span and sits at 0, which also avoids dividing by
        /// numIconsMinusOne when it is zero. Unless skipFade is set, a dirty layout restarts the
        /// transition clock so the staggered fade-in replays.
        /// </summary>
        public void LayoutIcons (bool skipFade)
        {
            if (_layoutIsDirty) {
                if (skipFade == false) {
                    _showTransitionStartTime = UnityEngine.Time.unscaledTime;
                }
                var numIcons = _icons.Count;
                if (numIcons > 0) {
                    var numIconsMinusOne = numIcons - 1;
                    var totalSizeInPixels = numIconsMinusOne * iconXSpacingInPixels;
                    var xMin = -0.5f * totalSizeInPixels;
                    var xMax = 0.5f * totalSizeInPixels;
                    for (int i = 0; i < numIcons; i++) {
                        var item = _icons[i];
                        var normalizedAdjust = numIcons > 1 ? (float)i / numIconsMinusOne : 0f;
                        var xAdjust = Maths.ConvertBetweenRanges(normalizedAdjust, 0f, 1f, xMin, xMax);
                        var iconRT = item.gameObject.GetComponent<RectTransform>();
                        iconRT.anchoredPosition = new Vector2(xAdjust, 0f);
                    }
                }
            }
            // The flag clears even when nothing needed laying out, so a batch of AddIcon calls in
            // one frame lays out only once.
            _layoutIsDirty = false;
        }

        /// <summary>
        /// Icons leave _icons straight away. Fading ones keep their current alpha and are counted
        /// down in UpdateIcons, with clicks blocked until they are destroyed.
        /// </summary>
        public void ClearIcons (bool skipFade)
        {
            if (skipFade) {
                foreach (var icon in _icons) {
                    _immediateDestroyIcons.Add(icon);
                }
            } else {
                foreach (var icon in _icons) {
                    // Prevent clicking on the icon while it's fading out
                    icon.ignoreClicks = true;
                    _fadeDestroyingIcons.Add(icon);
                }
            }
            _icons.Clear();
            _layoutIsDirty = true;
        }

        /// <summary>
        /// Returns the brightest live icon's alpha, or 0 when there are no icons. Cleared icons are
        /// excluded.
        /// </summary>
        public override float GetShownAlpha ()
        {
            float result = 0f;
            foreach (var icon in _icons) {
                result = Mathf.Max(result, icon.fadeAlpha);
            }
            return result;
        }

        protected override void OnShownValueChanged ()
        {
            _showTransitionStartTime = UnityEngine.Time.unscaledTime;
            UpdateIcons();
        }

        /// <summary>
        /// Setting iconData triggers Icon.Refresh, which relies on Icon.Awake having found the
        /// child objects during Instantiate. SingleOrDefault throws if two entries share a name.
        /// </summary>
        Icon CreateIcon (string iconName)
        {
            var iconGO = Instantiate(iconPrefab);
            iconGO.transform.SetParentKeepingLocalTransform(gameObject.transform);
            var result = iconGO.GetComponent<Icon>();
            var iconData = GetIconDataForName(iconName);
            result.name = iconName;
            result.iconData = iconData;
            return result;
        }

        Icon.IconData GetIconDataForName (string iconName)
        {
            return iconsData.SingleOrDefault(x => x.name == iconName);
        }

        void Awake ()
        {
        }

        protected override void OnViewUpdate ()
        {
            // Update each icon's fade alpha
            UpdateIcons();
            LayoutIcons(false);
            UpdateNumberKeys();
            base.OnViewUpdate();
        }

        void UpdateIcons ()
        {
            // Seconds since the last show change or the last dirty layout without skipFade.
            float t = UnityEngine.Time.unscaledTime - _showTransitionStartTime;
            if (isShown) {
                var numIcons = _icons.Count;
                // Each icon i fades in during its own quarter-second slot. For example, 0.6 s
                // after the start, icons 0 and 1 are at 1, icon 2 is at 0.4 and icon 3 is at 0.
                for (int i = 0; i < numIcons; i++) {
                    float t1 = i * kIconFadeDuration;
                    float t2 = (i + 1) * kIconFadeDuration;
                    var fade = Maths.ConvertBetweenRanges(t, t1, t2, 0f, 1f);
                    fade = Mathf.Clamp01(fade);
                    _icons[i].fadeAlpha = fade;
                }
            } else {
                // Hiding fades all live icons together from 1 to 0 over 0.25 s.
                var fade = Maths.ConvertBetweenRanges(t, 0f, kIconFadeDuration, 1f, 0f);
                fade = Mathf.Clamp01(fade);
                foreach (var icon in _icons) {
                    icon.fadeAlpha = fade;
                }
            }

            // Destroy immediate destroy icons
            foreach (var icon in _immediateDestroyIcons) {
                Destroy(icon.gameObject);
            }
            _immediateDestroyIcons.Clear();

            // Destroy fading icon icons
            var removeTheseFadeDestroyIcons = new List<Icon>();
            // Alpha drops by 4 per second, so a fully visible icon is gone in 0.25 s. Finished
            // icons are removed after the loop because a List can't change while it is being
            // enumerated.
            foreach (var icon in _fadeDestroyingIcons) {
                var currentAlpha = icon.fadeAlpha;
                icon.fadeAlpha = Mathf.Max(0f, currentAlpha - UnityEngine.Time.unscaledDeltaTime / kIconFadeDuration);
                if (icon.fadeAlpha == 0f) {
                    Destroy (icon.gameObject);
                    removeTheseFadeDestroyIcons.Add(icon);
                }
            }
            foreach (var icon in removeTheseFadeDestroyIcons) {
                _fadeDestroyingIcons.Remove(icon);
            }
        }

        /// <summary>
        /// Number key n clicks the n-th icon; OnClicked still applies its own availability and fade
        /// checks.
        /// </summary>
        void UpdateNumberKeys ()
        {
            var numberKey = InputX.GetNumberKey();
            if (_icons.IsIndexValid(numberKey - 1)) {
                var icon = _icons[numberKey - 1];
                icon.OnClicked();
            }
        }
    }
}
