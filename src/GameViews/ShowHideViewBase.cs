using System;
using UnityEngine;

namespace GameViews {
	/// <summary>
	/// A view that fades in and out. How far it is shown comes from GetShownAlpha (1 fully visible,
	/// 0 fully hidden), so setting isShown changes nothing visible until the view has run on.
	/// Every frame the base sees where the view stands, raises the fully shown / fully hidden hooks
	/// as it reaches or leaves an end, runs an action waiting for that end, and then calls
	/// OnViewUpdate unless the view is hidden and not being shown.
	/// </summary>
	public abstract class ShowHideViewBase : MonoBehaviour, IShowHideView {
		/// <summary>
		/// Keeps OnViewUpdate running while the view is fully hidden and not shown.
		/// </summary>
		protected bool updateWhenHidden;

		bool _isShown;
		bool _viewStateKnown;
		bool _wasFullyVisible;
		bool _wasFullyHidden;
		Action _pendingAction;
		bool _pendingActionWhenShown;

		/// <summary>
		/// OnShownValueChanged runs only when the value changes. An action still waiting for the
		/// other end is dropped.
		/// </summary>
		public bool isShown {
			get { return _isShown; }
			set {
				if (_isShown != value) {
					_isShown = value;
					if (_pendingActionWhenShown != value) {
						_pendingAction = null;
					}
					OnShownValueChanged();
				}
			}
		}

		public ViewState viewState {
			get {
				if (isFullyHidden) {
					return ViewState.Hidden;
				}
				if (isFullyVisible) {
					return ViewState.Shown;
				}
				return isShown ? ViewState.Showing : ViewState.Hiding;
			}
		}

		public bool isVisible { get { return !isFullyHidden; } }
		public virtual bool isFullyVisible { get { return GetShownAlpha() >= 1f; } }
		public virtual bool isFullyHidden { get { return GetShownAlpha() <= 0f; } }

		public abstract float GetShownAlpha();

		public void Show() {
			isShown = true;
		}

		public void Hide() {
			isShown = false;
		}

		/// <summary>
		/// Actions given for the same end before it is reached all run, in the order given.
		/// </summary>
		public void ShowAndThenDoAction(Action func) {
			isShown = true;
			AddPendingAction(func, true);
		}

		public void HideAndThenDoAction(Action func) {
			isShown = false;
			AddPendingAction(func, false);
		}

		protected virtual void OnShownValueChanged() {
		}

		protected virtual void OnViewUpdate() {
		}

		protected virtual void OnFullyShownBegin() {
		}

		protected virtual void OnFullyShownEnd() {
		}

		protected virtual void OnFullyHiddenBegin() {
		}

		protected virtual void OnFullyHiddenEnd() {
		}

		/// <summary>
		/// Runs first in every frame's Update, before the hooks are raised.
		/// </summary>
		protected virtual void UpdateViewState() {
		}

		void AddPendingAction(Action func, bool whenShown) {
			if (_pendingAction != null && _pendingActionWhenShown == whenShown) {
				_pendingAction += func;
			} else {
				_pendingAction = func;
			}
			_pendingActionWhenShown = whenShown;
		}

		/// <summary>
		/// The first frame only notes where the view stands, so a view that starts hidden raises no
		/// hook for it. The frame in which the view becomes fully hidden still gets its
		/// OnViewUpdate.
		/// </summary>
		void Update() {
			UpdateViewState();

			bool fullyVisible = isFullyVisible;
			bool fullyHidden = isFullyHidden;
			if (!_viewStateKnown) {
				_viewStateKnown = true;
				_wasFullyVisible = fullyVisible;
				_wasFullyHidden = fullyHidden;
			}
			bool wasFullyHidden = _wasFullyHidden;
			bool shownEnded = _wasFullyVisible && !fullyVisible;
			bool hiddenEnded = _wasFullyHidden && !fullyHidden;
			bool shownBegan = !_wasFullyVisible && fullyVisible;
			bool hiddenBegan = !_wasFullyHidden && fullyHidden;
			_wasFullyVisible = fullyVisible;
			_wasFullyHidden = fullyHidden;

			if (shownEnded) {
				OnFullyShownEnd();
			}
			if (hiddenEnded) {
				OnFullyHiddenEnd();
			}
			if (shownBegan) {
				OnFullyShownBegin();
			}
			if (hiddenBegan) {
				OnFullyHiddenBegin();
			}

			if (_pendingAction != null && isShown == _pendingActionWhenShown && (isShown ? fullyVisible : fullyHidden)) {
				var action = _pendingAction;
				_pendingAction = null;
				action();
			}

			if (isShown || !wasFullyHidden || !fullyHidden || updateWhenHidden) {
				OnViewUpdate();
			}
		}
	}
}
