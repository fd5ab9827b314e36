/*
 * Card view for a multiplayer ghost. It shows the ghost's day progress, how long ago it was
 * updated, its money and its health, and highlights the background when it is the globe's selected
 * ghost. Start draws the card straight away. Update then sets the dirty flag every
 * kRefreshDuration seconds before calling the base Update, which keeps the relative "updated"
 * wording current. Clicking raises InfoCardTappedGhost with the ghost before the base click
 * handling runs.
 */
using System.Collections.Generic;
using GameData.Multiplayer;
using GameViews.Globe;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.InfoCard
{
	public class GhostCardView : InfoCardView
	{
		public Color selectedColor;
		public Color defaultColor;
		const float kRefreshDuration = 1f;


		new public GhostInfoCard infoCard { get { return (GhostInfoCard)base.infoCard; } set { base.infoCard = value; } }

		private Image _backgroundImage;
		private Text _dayNumbersText;
		private Text _whenUpdatedText;
		private Text _moneyText;
		private Text _healthText;
		private float _refreshTimer = kRefreshDuration; // Start by refreshing straight away.


		protected override void Awake()
		{
			_backgroundImage = gameObject.FindChildWithName("Background").GetComponent<Image>();
			_dayNumbersText = gameObject.FindChildWithName("DayNumbersText").GetComponent<Text>();
			_whenUpdatedText = gameObject.FindChildWithName("WhenUpdatedText").GetComponent<Text>();
			_moneyText = gameObject.FindChildWithName("MoneyText").GetComponent<Text>();
			_healthText = gameObject.FindChildWithName("HealthLayout").FindChildWithName("HealthText").GetComponent<Text>();
		}
		
		
		protected override void Start()
		{
			UpdateFromCurrentInfoCard();
		}
		
		
		protected override void Update()
		{
			_refreshTimer -= Time.deltaTime;

			// After a long frame the timer resets to the full duration and drops the overshoot.
			if (_refreshTimer <= 0)
			{
				_refreshTimer = kRefreshDuration;
				dirty = true;
			}

			base.Update();
		}
		
		
		public override void OnClicked()
		{
			DynamicEvent.Raise("InfoCardTappedGhost", new Dictionary<string, object> { { "ghost", infoCard.ghost } });
			base.OnClicked();
		}


		protected override void UpdateFromCurrentInfoCard()
		{
			var ghost = infoCard.ghost;
			var isSelected = (globeView.multiplayerManager.selectedGhost == ghost);

			if (isSelected)
			{
				_backgroundImage.color = selectedColor;
			}
			else
			{
				_backgroundImage.color = defaultColor;
			}
			
			// Truncates the fractional day count, so day 3.7 reads as 3.
			var currentDay = (int)clock.currentTime.days;
			var currentDayMax = infoCard.ghost.numberOfDays;
			string dayDescription = string.Empty;
			// While the current day is below the ghost's total, the text reads DAY 3/10 with the
			// total in bold. From the last day on, only the bold total is shown.
			if (currentDayMax > currentDay)
			{
				dayDescription = "DAY " + currentDay + "/<b>" + currentDayMax + "</b>";
			}
			else
			{
				dayDescription = "DAY <b>" + currentDayMax + "</b>";
			}
			_dayNumbersText.text = TextMarkup.Parse(dayDescription);
			
			var whenUpdated = ghost.lastUpdated;
			var now = System.DateTime.UtcNow;
			var timeDiff = now - whenUpdated;
			string whenUpdatedString;
			// Intervals of a week or more get a fixed phrase instead of the bucketed description.
			if (timeDiff.TotalDays < 7)
			{
				whenUpdatedString = "Updated <b>" + DescriptionOfTimeIntervalSinceUpdate(timeDiff) + "</b>";
			}
			else
			{
				whenUpdatedString = "Updated a while ago";
			}
			_whenUpdatedText.text = TextMarkup.Parse(whenUpdatedString);

			// Shows only the pounds part, with a pound sign in front.
			_moneyText.text = "£" + ghost.latestMoney.pounds;
			_healthText.text = ghost.latestHealth.ToString();
		}

		/// <summary>
		/// Checks thresholds in increasing order: under a minute, under an hour, under a day, under
		/// two days, under three days, then anything longer. For example, 30 hours passes the first
		/// three checks, falls under two days and gives "yesterday".
		/// </summary>
		private string DescriptionOfTimeIntervalSinceUpdate(System.TimeSpan timeDiff)
		{
			if (timeDiff.TotalMinutes < 1)
			{
				return "seconds ago";
			}
			else if (timeDiff.TotalHours < 1)
			{
				return "minutes ago";
			}
			else if (timeDiff.TotalDays < 1)
			{
				return "a few hours ago";
			}
			else if (timeDiff.TotalDays < 2)
			{
				return "yesterday";
			}
			else if (timeDiff.TotalDays < 3)
			{
				return "two days ago";
			}			
			else
			{
				return "a few days ago";
			}
		}


		private static GameData.IClock clock => GameData.Static.clock;

		private static IGlobeView globeView => Static.globeView;
	}
}
