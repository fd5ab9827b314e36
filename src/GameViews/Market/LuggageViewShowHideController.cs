/*
 * Gives the base show/hide logic this object's Animator, fetched in Awake.
 */
using UnityEngine;

namespace GameViews.Market
{
    public class LuggageViewShowHideController : ShowHideViewUsingAnimatorBase
    {
        void Awake()
        {
            showHideAnimator = GetComponent<Animator>();
        }
    }
}
