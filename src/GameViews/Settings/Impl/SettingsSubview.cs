/*
 * Shows and hides a settings panel by switching both the GameObject's active flag and its
 * CanvasGroup alpha. It counts as shown only when both are on. Each real show or hide makes the
 * child apply button discard pending graphics edits, so unapplied changes are dropped between
 * openings.
 */
using UnityEngine;

namespace GameViews.Settings.Impl
{
    public class SettingsSubview : MonoBehaviour
    {
        private CanvasGroup _canvasGroup;

        private ApplyGraphicsChanges _applyGraphicsChanges;

        public bool isShown => gameObject.activeSelf && canvasGroup.alpha == 1f;

        public void Show()
        {
            if (!isShown)
            {
                canvasGroup.alpha = 1.0f;
                gameObject.SetActive(true);

                _applyGraphicsChanges.DiscardPendingChanges();
            }
        }

        public void Hide()
        {
            if (isShown)
            {
                gameObject.SetActive(false);
                canvasGroup.alpha = 0.0f;

                _applyGraphicsChanges.DiscardPendingChanges();
            }
        }

        public void OnCloseClicked()
        {
            if (Game.Static.gameAudio != null)
            {
                Game.Static.gameAudio.sfxController.PlayUIClickSFX();
            }

            Hide();
        }

        private void Awake()
        {
            // Fixed child path ScrollContents/Contents/ApplyButton. Show and Hide call through
            // this reference, so renaming any of these children breaks them.
            _applyGraphicsChanges = gameObject.FindChildWithName("ScrollContents")
                                              .FindChildWithName("Contents")
                                              .FindChildWithName("ApplyButton")
                                              .GetComponent<ApplyGraphicsChanges>();
            // A panel whose alpha isn't 1 starts inactive, which keeps the active flag consistent
            // with isShown.
            if (!isShown)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fetched lazily because isShown reads it from Awake and may be called before any other
        /// setup.
        /// </summary>
        private CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null)
                {
                    _canvasGroup = GetComponent<CanvasGroup>();
                }

                return _canvasGroup;
            }
        }
    }
}
