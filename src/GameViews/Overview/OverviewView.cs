using System.Collections.Generic;
using UnityEngine;

namespace GameViews.Overview
{
	/// <summary>
	/// Map overview of the trip, opened for sharing or when the game is complete. While shown it
	/// puts up the trip's statistics one at a time; clicking a statistic fades it out and brings
	/// the next one.
	/// </summary>
	public class OverviewView : ShowHideViewUsingAnimatorBase, IOverviewView
	{
		public enum OverviewViewMode {
			Share,
			GameComplete
		}

		public GameObject overviewButton;
		public OverviewStatistic statisticPrefab;
		public Transform statisticsContainer;

		OverviewViewMode _mode;
		IList<string> _statistics;
		int _statisticIndex;
		OverviewStatistic _currentStatistic;

		public OverviewViewMode mode { get { return _mode; } }

		public bool showOverviewButton {
			get { return overviewButton.activeSelf; }
			set { overviewButton.SetActive(value); }
		}

		/// <summary>
		/// Opening again while shown only changes the mode.
		/// </summary>
		public void OpenInShareMode()
		{
			_mode = OverviewViewMode.Share;
			isShown = true;
		}

		public void OpenInGameCompleteMode()
		{
			_mode = OverviewViewMode.GameComplete;
			isShown = true;
		}

		/// <summary>
		/// Listeners close the overview on the event.
		/// </summary>
		public void ClickCloseButton()
		{
			if (Game.Static.gameAudio != null) Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			DynamicEvent.Raise(Constants.kEvent_OverviewViewControllerRequestsClose);
		}

		/// <summary>
		/// Only a fully shown statistic calls this, and only the current one is. After the last
		/// statistic the first one comes round again.
		/// </summary>
		public void ClickedOverviewStatistic(OverviewStatistic statistic)
		{
			if (Game.Static.gameAudio != null) Game.Static.gameAudio.sfxController.PlayUIClickSFX();

			HideCurrentStatistic();
			_statisticIndex = (_statisticIndex + 1) % _statistics.Count;
			ShowCurrentStatistic();
		}

		void Awake()
		{
			showHideAnimator = GetComponent<Animator>();
		}

		protected override void OnShownValueChanged()
		{
			base.OnShownValueChanged();

			if (isShown) {
				_statistics = StatisticsForPlayer();
				_statisticIndex = 0;
				ShowCurrentStatistic();
			} else {
				HideCurrentStatistic();
			}
		}

		/// <summary>
		/// Each statistic is a new object; a hidden one removes itself once it has faded out.
		/// </summary>
		void ShowCurrentStatistic()
		{
			_currentStatistic = Instantiate(statisticPrefab);
			_currentStatistic.transform.SetParentKeepingLocalTransform(statisticsContainer);
			_currentStatistic.overviewView = this;
			_currentStatistic.text.text = _statistics[_statisticIndex];
			_currentStatistic.isShown = true;
		}

		void HideCurrentStatistic()
		{
			_currentStatistic.isShown = false;
			_currentStatistic = null;
		}

		static IList<string> StatisticsForPlayer()
		{
			var player = Game.Static.player;
			var days = player.dayNumberAdjustedForDateLine;
			var cities = player.numberOfCitiesVisited;
			var journeys = player.routeHistory.journeysOnRoute.Count;

			return new List<string> {
				days + (days == 1 ? " day" : " days"),
				cities + (cities == 1 ? " city visited" : " cities visited"),
				journeys + (journeys == 1 ? " journey" : " journeys"),
				"£" + player.amountSpentOnTrip.pounds + " spent"
			};
		}
	}
}
