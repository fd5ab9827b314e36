/*
 * A labelled button that runs onClickedAction when clicked; the label and enabled state map onto
 * the child Text and own Button found in Awake.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Departure.SubViews
{
	public class ExtraButton : MonoBehaviour
	{
		public Action onClickedAction;

		private Text _text;
		private Button _button;

		public string text { 
			get {return _text.text;}
			set {_text.text = value;}
		}

		public bool buttonEnabled { 
			get {return _button.interactable;}
			set {_button.interactable = value;}
		}

		public void Awake ()
		{
			var textObject = gameObject.FindChildWithName("ButtonText");
			_text = textObject.GetComponent<Text>();
			_button = GetComponent<Button>();
		}

		public void OnClicked ()
		{
			onClickedAction();
		}
	}
}
