/*
 * One animated title instance whose text and uniform scale are written straight to its Text
 * component and transform. Awake applies the stored scale, which is 0 until scale is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.LargeTitle
{
	public class LargeTitleElement : ShowHideViewUsingAnimatorBase
	{
		[SerializeField]
		private Text _text;
		public string text
		{
			get
			{
				return _text.text;
			}

			set
			{
				_text.text = value;
			}
		}

		private float _scale;
		public float scale
		{
			get
			{
				return _scale;
			}

			set
			{
				_scale = value;
				gameObject.transform.localScale = new Vector3(value, value, value);
			}
		}

		void Awake()
		{
			showHideAnimator = gameObject.GetComponent<Animator>();
			gameObject.transform.localScale = new Vector3(_scale, _scale, _scale);
		}
	}
}
