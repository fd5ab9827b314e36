using System.Collections.Generic;
using UnityEngine;

namespace GameViews {
	/// <summary>
	/// A show/hide view whose animator plays the transitions. The animator's bool parameter "Show"
	/// follows isShown. The view is fully visible while the animator rests in a shown state
	/// ("Shown", plus any added with AddShowStateNameHash) and fully hidden while it rests in a
	/// hidden state ("Hidden", plus any added with AddHideStateNameHash); during a transition it is
	/// neither.
	/// </summary>
	public abstract class ShowHideViewUsingAnimatorBase : ShowHideViewBase, IShowHideViewUsingAnimatorBase {
		static readonly int kShowParameterNameHash = Animator.StringToHash("Show");
		static readonly int kShownStateNameHash = Animator.StringToHash("Shown");
		static readonly int kHiddenStateNameHash = Animator.StringToHash("Hidden");

		/// <summary>
		/// The animator tells that a transition runs but not how far it is, so the alpha is moved
		/// across a transition over this many seconds at speed 1.
		/// </summary>
		const float kTransitionAlphaDuration = 0.5f;

		/// <summary>
		/// Inside a transition the alpha stays this far from 0 and 1, so a view whose alpha is built
		/// from this one is neither fully hidden nor fully visible until the transition ends.
		/// </summary>
		const float kTransitionAlphaMargin = 0.01f;

		/// <summary>
		/// Set by each subclass in its Awake.
		/// </summary>
		protected Animator showHideAnimator;

		readonly List<int> _showStateNameHashes = new List<int> { kShownStateNameHash };
		readonly List<int> _hideStateNameHashes = new List<int> { kHiddenStateNameHash };
		float _transitionAlpha;

		public float speed {
			get { return showHideAnimator.speed; }
			set { showHideAnimator.speed = value; }
		}

		public override bool isFullyVisible {
			get { return !showHideAnimator.IsInTransition(0) && IsShowState(currentStateNameHash); }
		}

		public override bool isFullyHidden {
			get { return !showHideAnimator.IsInTransition(0) && IsHideState(currentStateNameHash); }
		}

		/// <summary>
		/// 1 resting in a shown state, 0 in any other; during a transition it moves toward 1 while
		/// isShown and toward 0 while not.
		/// </summary>
		public override float GetShownAlpha() {
			if (showHideAnimator.IsInTransition(0)) {
				return Mathf.Clamp(_transitionAlpha, kTransitionAlphaMargin, 1f - kTransitionAlphaMargin);
			}
			return IsShowState(currentStateNameHash) ? 1f : 0f;
		}

		protected void AddShowStateNameHash(int stateNameHash) {
			_showStateNameHashes.Add(stateNameHash);
		}

		protected void AddHideStateNameHash(int stateNameHash) {
			_hideStateNameHashes.Add(stateNameHash);
		}

		protected override void OnShownValueChanged() {
			ApplyShownToAnimator();
		}

		/// <summary>
		/// The bool is also put back each frame, since an animator whose object was inactive
		/// starts again from its defaults.
		/// </summary>
		protected override void UpdateViewState() {
			ApplyShownToAnimator();

			if (showHideAnimator.IsInTransition(0)) {
				var deltaTime = showHideAnimator.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
				_transitionAlpha = Mathf.MoveTowards(_transitionAlpha, isShown ? 1f : 0f, deltaTime * speed / kTransitionAlphaDuration);
			} else {
				_transitionAlpha = GetShownAlpha();
			}
		}

		/// <summary>
		/// An inactive animator is left alone, as it cannot take parameters.
		/// </summary>
		void ApplyShownToAnimator() {
			if (showHideAnimator != null && showHideAnimator.isActiveAndEnabled && showHideAnimator.GetBool(kShowParameterNameHash) != isShown) {
				showHideAnimator.SetBool(kShowParameterNameHash, isShown);
			}
		}

		int currentStateNameHash {
			get { return showHideAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash; }
		}

		bool IsShowState(int stateNameHash) {
			return _showStateNameHashes.Contains(stateNameHash);
		}

		bool IsHideState(int stateNameHash) {
			return _hideStateNameHashes.Contains(stateNameHash);
		}
	}
}
