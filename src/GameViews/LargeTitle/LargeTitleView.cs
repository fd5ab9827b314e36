/*
 * Shows a large title by creating a new element from the prefab each time the view is shown, and
 * copying the current text and scale into it. Hiding moves the current element into a list of
 * fading elements, so an old title can animate out while a new one animates in. Each view update
 * destroys fading elements that are no longer visible.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameViews.LargeTitle
{
	public class LargeTitleView : ShowHideViewBase, ILargeTitleView
	{
		public LargeTitleElement titleElementPrefab;

		private string _titleText;
		public string titleText
		{
			get
			{
				return _titleText;
			}

			set
			{
				_titleText = value;

				if (_currTitleElement != null)
				{
					_currTitleElement.text = _titleText;
				}
			}
		}

		private float _scale = 1;
		public float scale
		{
			get
			{
				return _scale;
			}

			set
			{
				_scale = value;

				if (_currTitleElement != null)
				{
					_currTitleElement.scale = value;
				}
			}
		}

		private LargeTitleElement _currTitleElement;
		private IList<LargeTitleElement> _prevTitleElements = new List<LargeTitleElement>();

		private GameObject _largeTitleObj;

		/// <summary>
		/// The view's alpha is the highest alpha among the current element and the fading elements,
		/// or 0 when there are none.
		/// </summary>
		public override float GetShownAlpha()
		{
			float time = _currTitleElement != null ? _currTitleElement.GetShownAlpha() : 0;

			foreach (var element in _prevTitleElements)
			{
				time = Mathf.Max(time, element.GetShownAlpha());
			}

			return time;
		}

		protected override void OnShownValueChanged()
		{
			if (isShown)
			{
				_currTitleElement = Instantiate(titleElementPrefab);
				_currTitleElement.transform.SetParentKeepingLocalTransform(_largeTitleObj.transform);
				_currTitleElement.text = titleText;
				_currTitleElement.scale = scale;
				_currTitleElement.isShown = true;
			}
			else
			{
				// Precondition: the view was shown before it is hidden, so a current element
				// exists.
				_currTitleElement.isShown = false;
				_prevTitleElements.Add(_currTitleElement);
				_currTitleElement = null;
			}
		}

		void Awake()
		{
			var canvasObj = gameObject.FindChildWithName("LargeTitleViewCanvas");
			_largeTitleObj = canvasObj.FindChildWithName("LargeTitleView");
		}

		protected override void OnViewUpdate()
		{
			// Elements are collected first and removed afterwards, because the list can't be
			// changed while it is being enumerated.
			var elementsToDestroy = new List<LargeTitleElement>();

			foreach (var element in _prevTitleElements)
			{
				if (!element.isVisible)
				{
					elementsToDestroy.Add(element);
				}
			}

			foreach (var element in elementsToDestroy)
			{
				Destroy(element.gameObject);
				_prevTitleElements.Remove(element);
			}
		}
	}
}
