/*
 * Writes a countdown for its DepartureView's journey into its Text every frame while that view is
 * shown. departureView must be set before the first Update; AddDepartureCountdown sets it
 * immediately after instantiating.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Departure.SubViews
{
	public class DepartureCountdown : MonoBehaviour
	{
		public DepartureView departureView;

		static Game.Player.IPlayer player { get { return Game.Static.player; } }
		public GameData.IClock clock {get {return GameData.Static.clock;}}

		private Text text;

		/// <summary>
		/// One hour and five minutes gives "Departing in 1 hour, 5 minutes". With zero hours, under
		/// 5 minutes and a current city, it gives "Departing now!". Flexibly timed journeys say
		/// "Final departure in" instead.
		/// </summary>
		string countdownTimeString { get {
				var nextTime = Game.Static.player.TimeUntilNextDepartureOf(departureView.journey, false);
				long minutes = nextTime.minutesPart.minutes;
				long hours = nextTime.hoursPart.hours;

				if (player.currentCity != null && minutes < 5 && hours == 0)
					return "Departing now!";

				var hoursString = hours > 0 ? hours.ToString() + (hours == 1 ? " hour, " : " hours, ") : String.Empty;
				var minutesString = minutes > 0 ? minutes.ToString() + (minutes == 1 ? " minute" : " minutes") : String.Empty;

				if (departureView.journey.info.isFlexiblyTimed) {
					return "Final departure in " + hoursString + minutesString;
				} else{
					return "Departing in " + hoursString + minutesString;
				}
			}}

		void Awake ()
		{
			text = GetComponent<Text>();
		}
		
		void Update ()
		{
			if (departureView.isShown) {
				text.text = countdownTimeString;
			}
		}
	}
}
