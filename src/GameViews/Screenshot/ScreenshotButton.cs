/*
 * Screenshot button whose Animator, fetched in Awake, drives the base class's show and hide. A
 * click asks the screenshot view held in Static to take a screenshot and display it.
 */
using UnityEngine;
using Game;

namespace GameViews.Screenshot
{
    public class ScreenshotButton : ShowHideViewUsingAnimatorBase
    {
        public void OnClicked()
        {
            screenshotView.TakeScreenshotAndDisplay();
        }

        void Awake()
        {
            showHideAnimator = GetComponent<Animator>();
        }

        static IScreenshotView screenshotView { get { return Static.screenshotView; } }

        static IGame game { get { return Game.Static.game; } }

        static GameController gameController { get { return Game.Static.gameController; } }
    }
}
