/*
 * Shows luggage body text and a "count/maximum" counter, marking the count when it exceeds the
 * maximum. Each number rebuilds the counter only when it changes, and Start builds it once more so
 * the first shown frame is current.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Departure.SubViews
{
	public class LuggageInfo : MonoBehaviour
	{
		public Text counterTextUI;
		public Text bodyTextUI;
		
		private string _text;
		private int _suitcaseCount;
		private int _maximumSuitcases;
		
		public string text {get {return _text;} 
			set {
				_text = value;
				bodyTextUI.text = TextMarkup.Parse (value);
			} 
		}

		public int suitcaseCount {
			get {return _suitcaseCount;}
			set {if (_suitcaseCount != value) {_suitcaseCount = value;UpdateCounterText();}}
		}
		public int maximumSuitcases {
			get {return _maximumSuitcases;}
			set {if (_maximumSuitcases != value) {_maximumSuitcases = value;UpdateCounterText();}}
		}

		void Awake ()
		{
			
		}

		void Start ()
		{
			UpdateCounterText();
		}

		void UpdateCounterText ()
		{
			// Four suitcases with a maximum of 3 gives "<n>4</n>/3"; 3 of 3 gives "3/3".
			bool overweight = suitcaseCount > maximumSuitcases;
			string startN = overweight ? "<n>" : string.Empty;
			string endN = overweight ? "</n>" : string.Empty;
			counterTextUI.text = TextMarkup.Parse(startN + suitcaseCount.ToString() + endN + "/" + maximumSuitcases.ToString());
		}
	}
}
