/*
 * Scales the attached ScrollRect's sensitivity every frame by the stored user setting and the
 * platform multiplier, so changes take effect right away.
 */
using GameViews.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace GlobeViews
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectSensitivityUpdater : MonoBehaviour
    {
        private ScrollRect _scrollRect;
        private float _baseScrollSensitivity = 1.0f;

        private void Awake()
        {
            _scrollRect = gameObject.GetComponent<ScrollRect>();
            // The inspector value is kept as a fixed base. For example, base 10 with user 1.5 and
            // platform 2 gives 30; multiplying the live value instead would compound each frame.
            _baseScrollSensitivity = _scrollRect.scrollSensitivity;
        }

        private void Update()
        {
            UpdateScrollRectSensitivity();
        }
        
        private void UpdateScrollRectSensitivity()
        {
            _scrollRect.scrollSensitivity = _baseScrollSensitivity * PlayerPrefsReader.scrollSensitivity * PlayerPrefsReader.platformScrollSensitivityMultiplier;
        }
    }
}
