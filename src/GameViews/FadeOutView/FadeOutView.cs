/*
 * A show/hide view animated through Canvas's FadeOutView child.
 */
using UnityEngine;

namespace GameViews.FadeOutView
{
	public class FadeOutView : ShowHideViewUsingAnimatorBase
	{
		void Awake ()
		{
			showHideAnimator = gameObject.FindChildWithName("Canvas").FindChildWithName("FadeOutView").GetComponent<Animator>();
		}
	}
}
