/*
 * Plays an intro made of canvas groups shown one after another, each fading in, holding and fading
 * out. Each view update advances one shared clock, clamped to the sum of all element durations.
 * Each element is given the clock minus the start of its own slot. The IntroSequenceFinished event
 * is raised once when the clock reaches the end. Hiding the view resets the clock and the finished
 * flag, so the sequence replays from the start on the next show.
 */
using System;
using UnityEngine;
using Maths = Utils.Maths;

namespace GameViews.Intro
{
	public class IntroView : ShowHideViewUsingAnimatorBase, IIntroView
	{
		[Serializable]
		public class ElementData
		{
			public CanvasGroup elementGroup;
			[UnityEngine.Tooltip("The delay (after the previous element has finished) before the element shows, measured in seconds")]
			public float delayBeforeShow = 1.0f;
			[UnityEngine.Tooltip("The length of the transition in, measured in seconds.")]
			public float transitionInDuration = 0.9f;
			[UnityEngine.Tooltip("The duration for which the element is fully shown, measured in seconds.")]
			public float pauseDuration = 1.2f;
			[UnityEngine.Tooltip("The length of the transition out, measured in seconds.")]
			public float transitionOutDuration = 0.9f;

			/// <summary>
			/// Length of this element's whole slot in the sequence; the defaults 1.0 + 0.9 + 1.2 +
			/// 0.9 give 4.0 seconds.
			/// </summary>
			public float duration
			{
				get
				{
					return
						delayBeforeShow +
						transitionInDuration +
						pauseDuration +
						transitionOutDuration;
				}
			}

			public void UpdateForTime(float elementTime)
			{
				if (elementGroup != null)
				{
					elementGroup.alpha = CalculateAlphaForTime(elementTime);
				}
			}

			/// <summary>
			/// Piecewise alpha: 0 until the delay ends, then a ramp from 0 to 1 across the fade-in
			/// window, a hold at 1, a ramp back to 0, then 0. With the defaults, time 1.0 gives 0
			/// and time 2.5 falls in the hold (1.9 to 3.1) and gives 1.
			/// </summary>
			private float CalculateAlphaForTime(float time)
			{
				float transitionInStart = delayBeforeShow;
				float transitionInEnd = transitionInStart + transitionInDuration;
				float transitionOutStart = transitionInEnd + pauseDuration;
				float transitionOutEnd = transitionOutStart + transitionOutDuration;

				if (time <= transitionInStart)
					return 0f;
				else if (time <= transitionInEnd)
					return Maths.ConvertBetweenRanges(
						time,
						transitionInStart, transitionInEnd,
						0f, 1f
					);
				else if (time <= transitionOutStart)
					return 1f;
				else if (time <= transitionOutEnd)
					return Maths.ConvertBetweenRanges(
						time,
						transitionOutStart, transitionOutEnd,
						1f, 0f
					);
				else
					return 0f;
			}
		}

		public ElementData[] introElements;

		public float sequenceLength
		{
			get
			{
				return CalculateSequenceLength();
			}
		}

		public float timeThroughSequence
		{
			get
			{
				return _currentTime;
			}
		}

		public float proportionThroughSequence
		{
			get
			{
				// An empty or zero-length sequence counts as complete (1) instead of dividing by
				// zero.
				return sequenceLength > 0f ?
					timeThroughSequence / sequenceLength
					: 1f;
			}
		}

		private float _currentTime;

		private bool _finished;
		public bool finished
		{
			get
			{
				return _finished;
			}
		}

		void Awake()
		{
			showHideAnimator = gameObject.FindChildWithName("IntroViewCanvas").GetComponent<Animator>();
		}

		protected override void OnShownValueChanged()
		{
			base.OnShownValueChanged();

			if (!isShown)
			{
				_currentTime = 0f;
				_finished = false;
			}
		}

		protected override void OnViewUpdate()
		{
			float elementTime, timeThroughElement = 0f;

			_currentTime += Time.deltaTime;
			// Clamping holds the clock at the end once it gets there, so every element's time
			// stays past its slot and its alpha stays 0.
			_currentTime = Mathf.Clamp(_currentTime, 0, sequenceLength);

			foreach (var element in introElements)
			{
				// This is negative for elements whose slot hasn't started yet, and
				// CalculateAlphaForTime maps that to 0.
				elementTime = _currentTime - timeThroughElement;

				element.UpdateForTime(elementTime);

				timeThroughElement += element.duration;
			}

			// The _finished flag stops the event from being raised every frame while the clamped
			// clock sits at the end.
			if (!finished && _currentTime >= sequenceLength)
			{
				OnFinished();
			}
		}

		private float CalculateSequenceLength()
		{
			float time = 0f;

			foreach (var element in introElements)
			{
				time += element.duration;
			}

			return time;
		}

		private void OnFinished()
		{
			_finished = true;

			DynamicEvent.Raise("IntroSequenceFinished");
		}
	}
}
