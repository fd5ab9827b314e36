/*
 * Shows the credits screen through an animator, auto-scrolls its list after a delay and fades in a
 * close button. OnViewUpdate runs the start timer on unscaled time, pauses scrolling while the
 * left mouse button is held and re-arms the timer on release. Showing starts the first timer,
 * while hiding resets the close button, returns the list to the top and restarts the music.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Credits
{
    public class CreditsView : ShowHideViewUsingAnimatorBase, ICreditsView
    {
        private Timer autoScrollStartTimer;
        public LayoutAutoScroll autoScroll;
        public ScrollRect scrollRect;
        public float autoScrollStartTime = 1f;
        public float autoScrollAfterInteractionStartTime = 1.5f;
        public FloatTween closeButtonOpacityTween;
        public CanvasGroup closeButtonCanvasGroup;

        static private Game.IGame game { get { return Game.Static.game; } }

        private void Awake()
        {
            // Expects a child named Canvas holding a child named CreditsView, whose Animator
            // becomes showHideAnimator.
            GameObject canvas = gameObject.FindChildWithName("Canvas");
            GameObject creditsView = canvas.FindChildWithName("CreditsView");
            showHideAnimator = creditsView.GetComponent<Animator>();
        }

        public void ClickCloseButton()
        {
            isShown = false;
            if (Game.Static.gameAudio != null) Game.Static.gameAudio.sfxController.PlayUIClickSFX();
        }

        private void Start()
        {
            autoScrollStartTimer = new Timer();
            autoScrollStartTimer.OnComplete += HandleOnCompleteAutoScrollStartTimer;

            // Start replaces any tween assigned in the Inspector with one starting fully
            // transparent.
            closeButtonOpacityTween = new FloatTween(0f);
        }

        protected override void OnViewUpdate()
        {
            // Unscaled time keeps the timer running even when Time.timeScale is 0.
            autoScrollStartTimer.Loop(Time.unscaledDeltaTime);

            if (Input.GetMouseButton(0))
            {
                UserMovedScrollRect();
            }
            else
            {
                // Re-arms only when idle: after the button is released the list resumes scrolling
                // autoScrollAfterInteractionStartTime (1.5 s by default) later, unless the mouse
                // is pressed again first.
                if (!autoScroll.scrollingY && autoScrollStartTimer.timerState != TimerState.Playing)
                {
                    autoScrollStartTimer.Set(autoScrollAfterInteractionStartTime, 1);
                    autoScrollStartTimer.Start();
                }
            }

            closeButtonOpacityTween.Loop(Time.unscaledDeltaTime);
            closeButtonCanvasGroup.alpha = closeButtonOpacityTween.currentValue;

            // The button only accepts clicks once it is more than a quarter visible.
            closeButtonCanvasGroup.GetComponent<Button>().interactable = closeButtonCanvasGroup.alpha > 0.25f;

            base.OnViewUpdate();
        }

        private void HandleOnCompleteAutoScrollStartTimer()
        {
            autoScroll.scrollingY = true;
        }

        private void UserMovedScrollRect()
        {
            if (autoScrollStartTimer.timerState == TimerState.Playing)
            {
                autoScrollStartTimer.Stop();
            }

            autoScroll.scrollingY = false;
        }

        protected override void OnFullyHiddenBegin()
        {
            closeButtonOpacityTween.Stop();
            closeButtonOpacityTween.currentValue = 0f;
            base.OnFullyHiddenBegin();
        }

        protected override void OnFullyHiddenEnd()
        {
            autoScroll.scrollingY = false;
            // A normalized y of 1 is the top of a ScrollRect, so the next showing starts from the
            // first line.
            scrollRect.normalizedPosition = new Vector2(scrollRect.normalizedPosition.x, 1f);

            game.gameAudio.musicController.StopMusic();
            game.gameAudio.musicController.StartMusic();

            base.OnFullyHiddenEnd();
        }

        protected override void OnFullyShownBegin()
        {
            // A delay of zero starts scrolling at once without going through the timer.
            if (autoScrollStartTime == 0f)
            {
                HandleOnCompleteAutoScrollStartTimer();
            }
            else
            {
                autoScrollStartTimer.Set(autoScrollStartTime, 1);
                autoScrollStartTimer.Start();
            }

            closeButtonOpacityTween.Tween(1f, 1f);

            base.OnFullyShownBegin();
        }
    }
}
