/*
 * Keeps the raw markup string and shows its TextMarkup-parsed form in the child named Text, found
 * in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Departure.SubViews
{
	public class TextBlock : MonoBehaviour
	{
		private Text _text;
		private string _contents;

		public string text {
			get{ return _contents; }
			set {
				_contents = value;
				_text.text = TextMarkup.Parse (value);
			}
		}

		public void Awake ()
		{
			var textObject = gameObject.FindChildWithName("Text");
			_text = textObject.GetComponent<Text>();
		}
	}
}
