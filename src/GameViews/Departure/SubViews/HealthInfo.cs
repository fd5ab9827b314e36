/*
 * Shows a journey's health text plus a cost and benefit line, re-rendered through TextMarkup
 * whenever a property actually changes value. The cost line's object is hidden when the parsed
 * text is empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Departure.SubViews
{
	public class HealthInfo : MonoBehaviour
	{
		public Text bodyTextUI;
		public Text healthInfoTextUI;

		private string _bodyText;
		private int _healthCost;
		private int _itemBenefit;

		public string bodyText 
		{
			get {return _bodyText;}
			set { 
				if (_bodyText != value) {
					_bodyText = value;
					RefreshView();
				}
			}
		}

		public int healthCost 
		{
			get {return _healthCost;}
			set 
			{ 
				if (_healthCost != value) {
					_healthCost = value;
					RefreshView();
				}
			}
		}

		public int itemBenefit
		{
			get {return _itemBenefit;}
			set 
			{ 
				if (_itemBenefit != value) {
					_itemBenefit = value;
					RefreshView();
				}
			}
		}

		public void Awake ()
		{
			RefreshView();
		}

		void RefreshView ()
		{
			bodyTextUI.text = TextMarkup.Parse(bodyText);
			healthInfoTextUI.text = TextMarkup.Parse(healthInfoText);
			healthInfoTextUI.gameObject.SetActive(!healthInfoTextUI.text.IsNullOrEmpty());
		}

		/// <summary>
		/// healthCost -3 with itemBenefit 2 gives "&lt;n&gt;3&lt;/n&gt;&lt;p&gt;+2&lt;/p&gt;"; a
		/// zero cost gives an empty line even when there is a benefit.
		/// </summary>
		string healthInfoText { get {
				if (healthCost != 0) {
					var costString = "<n>" + (-healthCost).ToString() + "</n>";
					if (itemBenefit != 0)
						costString += "<p>+" + itemBenefit.ToString() + "</p>";

					return costString;
				} else {
					return string.Empty;
				}
			} }
	}
}
