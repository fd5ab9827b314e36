/*
 * A response button that hands its clicks to its FullScreenQuestionView, which decides whether the
 * action runs; setting the text also renames the game object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.FullScreenQuestion
{
	public class PossibleResponse : MonoBehaviour
	{
		public Action responseAction;
		
		private Text _responseText;

		public string responseText
		{
			get { return _responseText.text; }
			set { _responseText.text = value; UpdateName(); }
		}

		public FullScreenQuestionView owner;

		public void OnClicked ()
		{
			owner.DoResponseAction(this);
		}


		void Awake ()
		{
			_responseText = gameObject.FindChildWithName ("Text").GetComponent<Text> ();
		}

		void UpdateName ()
		{
			// Empty text gives "(Unnamed)_Response".
			var nameString = (responseText == string.Empty) ? "(Unnamed)" : responseText;
			gameObject.name = nameString + "_Response";
		}
	}
}
