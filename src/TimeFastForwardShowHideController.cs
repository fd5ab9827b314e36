/*
 * Animator-driven show/hide view that keeps updating while hidden.
 */
using UnityEngine;
using GameViews;

public class TimeFastForwardShowHideController : GameViews.ShowHideViewUsingAnimatorBase {

	void Awake() {
		updateWhenHidden = true;

		showHideAnimator = GetComponent<Animator>();
	}
}
