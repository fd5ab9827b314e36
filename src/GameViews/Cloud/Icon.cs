/*
 * Draws one clickable icon with a background, picture, name and subtitle. Its colours blend toward
 * hover and pressed colours through two tweens, are dimmed when unavailable, and are scaled by a
 * fade alpha set from outside. Every setter that changes what is shown calls Refresh, and Update
 * refreshes again each frame as the tweens advance. A click raises the named event from its
 * IconData only when the icon is available, accepts clicks and is visible. At zero fade alpha the
 * icon deactivates its own GameObject, which stops its Update until a new alpha reactivates it.
 */
using System;
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Cloud
{
    public class Icon : MonoBehaviour
    {
        [Serializable]
        public class IconData
        {
            public string name;
            public string iconDisplayName;
            public Sprite sprite;
            public string clickEventName;
            public string tooltipText;

            /// <summary>
            /// Tooltip text is optional. An entry needs a name, display name, sprite and click
            /// event name to count as valid.
            /// </summary>
            public bool GetIsValid ()
            {
                var result = !string.IsNullOrEmpty(name);
                result = result && !string.IsNullOrEmpty(iconDisplayName);
                result = result && sprite != null;
                result = result && !string.IsNullOrEmpty(clickEventName);
                return result;
            }
        }

        public Color bgImageHoverColor = new Color (0.1f, 0.1f, 0.1f, 1f);
        public Color bgImageClickColor = new Color (0.1f, 0.1f, 0.1f, 1f);
        public Color iconHoverColor = new Color (1f, 1f, 1f, 1f);
        public Color textHoverColor = new Color (0.1f, 0.1f, 0.1f, 1f);

        public FloatTween hoverColorIntensityTween;
        public FloatTween clickColorIntensityTween;

        IconData _iconData;
        bool _available = true;
        bool _ignoreClicks;
        float _fadeAlpha;

        Image _icon;
        Image _bgImage;
        Text _name;
        Text _subtitle;
        TooltipInfo _tooltip;

        public IconData iconData {
            get { return _iconData; }
            set {
                _iconData = value;
                Refresh();
            }
        }

        public string subtitle {
            get { return _subtitle.text; }
            set { _subtitle.text = value; }
        }

        public bool available {
            get { return _available; }
            set {
                _available = value;
                Refresh();
            }
        }

        public bool ignoreClicks {
            get { return _ignoreClicks; }
            set { _ignoreClicks = value; }
        }

        /// <summary>
        /// Refresh runs only when the value changes, so the row's per-frame alpha writes cost
        /// nothing while the fade is steady.
        /// </summary>
        public float fadeAlpha {
            get { return _fadeAlpha; }
            set {
                if (value != _fadeAlpha) {
                    _fadeAlpha = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Hover and press highlights only rise while the icon is available but always fall, so an
        /// icon made unavailable mid-hover still clears.
        /// </summary>
        public void OnHoverIn ()
        {
            if (available) {
                hoverColorIntensityTween.Tween(1f, 0.1f);
            }
        }

        public void OnHoverOut ()
        {
            hoverColorIntensityTween.Tween(0f, 0.1f);
        }

        public void OnDown ()
        {
            if (available) {
                clickColorIntensityTween.Tween(1f, 0.1f);
            }
        }

        public void OnUp ()
        {
            clickColorIntensityTween.Tween(0f, 0.1f);
        }

        public void OnClicked ()
        {
            // Hidden icons, icons being cleared and unavailable icons ignore the click. The sound
            // plays only when an audio system exists.
            var actuallyClick = available && !ignoreClicks && fadeAlpha > 0f;
            if (actuallyClick && iconData.clickEventName != null) {
                if (Game.Static.gameAudio != null) {
                    Game.Static.gameAudio.sfxController.PlayUIClickSFX();
                }
                DynamicEvent.Raise (iconData.clickEventName);
            }
        }

        /// <summary>
        /// Both tweens are replaced here, so any serialized values are discarded. The child objects
        /// must be named Icon, Image, Name and Subtitle.
        /// </summary>
        void Awake ()
        {
            hoverColorIntensityTween = new FloatTween(0f);
            clickColorIntensityTween = new FloatTween(0f);
            var iconGO = gameObject.FindChildWithName("Icon");
            _icon = iconGO.GetComponent<Image>();
            var bgImageGO = gameObject.FindChildWithName("Image");
            _bgImage = bgImageGO.GetComponent<Image>();
            var nameGO = gameObject.FindChildWithName("Name");
            _name = nameGO.GetComponent<Text>();
            var subtitleGO = gameObject.FindChildWithName("Subtitle");
            _subtitle = subtitleGO.GetComponent<Text>();
        }

        void Update ()
        {
            hoverColorIntensityTween.Loop();
            clickColorIntensityTween.Loop();
            Refresh();
        }

        void Refresh ()
        {
            RefreshBGImage();
            RefreshIcon();
            RefreshName();
            RefreshTooltip();
            gameObject.SetActive(fadeAlpha > 0f);
        }

        void RefreshBGImage ()
        {
            _bgImage.color = bgImageColor;
        }

        void RefreshIcon ()
        {
            _icon.sprite = _iconData.sprite;
            _icon.color = iconColor;
        }

        void RefreshName ()
        {
            _name.text = _iconData.iconDisplayName;
            _name.color = textColor;
        }

        void RefreshTooltip ()
        {
            // The tooltip component is added the first time there is text to show. After that it
            // only has its content cleared and is never removed.
            if (fadeAlpha > 0f && available == true && iconData.tooltipText != string.Empty) {
                if (_tooltip == null) {
                    _tooltip = gameObject.AddComponent<TooltipInfo>();
                }
                _tooltip.content = iconData.tooltipText;
            } else if (_tooltip != null) {
                _tooltip.content = string.Empty;
            }
        }

        /// <summary>
        /// Starts black, blends toward the hover colour by hover intensity, then toward the pressed
        /// colour by click intensity. Being unavailable sets alpha to 0.5 before the fade
        /// multiplies it, so an unavailable icon at fade 0.4 ends up with alpha 0.2.
        /// </summary>
        Color bgImageColor {
            get {
                var result = Color.black;
                result = Color.Lerp(result, bgImageHoverColor, hoverColorIntensityTween.currentValue);
                result = Color.Lerp(result, bgImageClickColor, clickColorIntensityTween.currentValue);
                if (!_available) {
                    result.a = 0.5f;
                }
                result.a *= fadeAlpha;
                return result;
            }
        }

        /// <summary>
        /// Same scheme as the background but without a pressed stage. With the default white hover
        /// colour, only the picture's alpha changes.
        /// </summary>
        Color iconColor {
            get {
                var result = Color.white;
                result = Color.Lerp(result, iconHoverColor, hoverColorIntensityTween.currentValue);
                if (!_available) {
                    result.a = 0.5f;
                }
                result.a *= fadeAlpha;
                return result;
            }
        }

        /// <summary>
        /// Name text follows the background's scheme without a pressed stage, blending from black
        /// toward textHoverColor.
        /// </summary>
        Color textColor {
            get {
                var result = Color.black;
                result = Color.Lerp(result, textHoverColor, hoverColorIntensityTween.currentValue);
                if (!_available) {
                    result.a = 0.5f;
                }
                result.a *= fadeAlpha;
                return result;
            }
        }
    }
}
