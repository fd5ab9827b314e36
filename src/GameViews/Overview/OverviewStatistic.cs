/*
 * Statistic entry that the base class shows and hides through the Animator fetched in Awake.
 * Clicks reach the owning overview view only while fullyShown is set, which is between the
 * fully-shown begin and end callbacks. Once fully hidden begins, the entry destroys its own
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Overview
{
    public class OverviewStatistic : ShowHideViewUsingAnimatorBase
    {
        public OverviewView overviewView;
        public Text text;
        public bool fullyShown = false;

        public void Awake()
        {
            showHideAnimator = GetComponent<Animator>();
            text = GetComponentInChildren<Text>();
        }

        protected override void OnFullyHiddenBegin()
        {
            base.OnFullyHiddenBegin();

            Destroy(gameObject);
        }

        protected override void OnFullyShownBegin()
        {
            fullyShown = true;

            base.OnFullyShownBegin();
        }

        protected override void OnFullyShownEnd()
        {
            fullyShown = false;

            base.OnFullyShownEnd();
        }

        public void OnClicked()
        {
            if (fullyShown)
            {
                overviewView.ClickedOverviewStatistic(this);
            }
        }
    }
}
