/*
 * Drives an AnimatableRect on the same object back and forth: Start fetches it and begins
 * forwards, and each direction passes the other to Animate as its last argument, so they hand off
 * to each other.
 */
using UnityEngine;

public class TestAnimatable : MonoBehaviour {

	AnimatableRect _animatable;

	// Use this for initialization
	void Start () {
		_animatable = GetComponent<AnimatableRect>();

		AnimateForwards();
	}

	void AnimateForwards() {
		_animatable.Animate(1f, () => {
			// Forwards moves 100 units right and sets size 200×100; backwards undoes the move and
			// sets 50×50.
			rectTransform.position = rectTransform.position + new Vector3(100, 0, 0);
			rectTransform.sizeDelta = new Vector2(200, 100);
		}, AnimateBackwards);
	}

	void AnimateBackwards() {
		_animatable.Animate(1f, () => {
			rectTransform.position = rectTransform.position - new Vector3(100, 0, 0);
			rectTransform.sizeDelta = new Vector2(50, 50);
		}, AnimateForwards);
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// The as cast yields null when transform is not a RectTransform.
	/// </summary>
	RectTransform rectTransform { get { return transform as RectTransform; } }
}
