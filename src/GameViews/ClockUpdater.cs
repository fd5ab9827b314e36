/*
 * Each frame, formats the clock's day, time and weekday and the player's cash into optional Text
 * fields, writing a field only when its string changes. The clock button, or the Space key, skips
 * an hour. With a player this goes through TrySkipHour. Without one it advances the clock
 * directly. Hovering shows the fast-forward expander only when the player can skip.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Game;
using Game.Player;
using GameData;
using Time = Utils.Time;
using Constants = GameData.Constants;

namespace GameViews {
public class ClockUpdater : MonoBehaviour {
	public ClockView clockView;

	public Text dayNumberText;
	public Text timeText;
	public Text weekdayText;
	public Text moneyText;

	public Utils.Time clockButtonPressedSkipTime;

	public TimeFastForwardShowHideController timeExpander;

	IMoney money { get { return GameData.Static.money; } }
	IClock clock { get { return mutableClock; } }
	IMutableClock mutableClock { get { return GameData.Static.clock; } }

	static IPlayer player { get { return Game.Static.player; } }


	/// <summary>
	/// With no player, hovering shows nothing.
	/// </summary>
	public void OnClockButtonHoverIn() {
		if (player != null && player.canSkipHour) {
			timeExpander.Show ();
		} 
	}

	public void OnClockButtonHoverOut() {
		timeExpander.Hide ();
	}

	/// <summary>
	/// The sound plays only when the skip succeeds and game audio exists. With no player, one hour
	/// passes directly over 0.15 on the ClockTapSkip layer.
	/// </summary>
	public void OnClockButtonClicked() {
		if ( player != null ) {
			if ( player.TrySkipHour() && Game.Static.gameAudio != null ) {
				Game.Static.gameAudio.sfxController.PlayClockAdvanceTime();
			}
		} else {
			var clock = mutableClock;
			if ( clock != null ) {
				clock.PassTimeForPeriod( Time.ForHours(1), 0.15f, ClockLayer.ClockTapSkip );
			}
		}
	}

	/// <summary>
	/// After the date line is crossed and reported, the player's adjusted day number replaces the
	/// clock's day count.
	/// </summary>
	string currentDayString {
		get {
			IClock clock = this.clock;
			if ( clock != null ) {
				if ( player != null && player.dateLineCrossedAndReported ) {
					return "DAY " + player.dayNumberAdjustedForDateLine;
				} else {
					return "DAY " + clock.currentTime.days;
				}
			} else {
				return "DAY ?";
			}
		}
	}

	/// <summary>
	/// Converts 24-hour time to 12-hour. Example: 0:05 becomes "12:05 AM", 12:40 becomes "12:40
	/// PM", and 13:30 becomes "1:30 PM".
	/// </summary>
	string currentTimeString {
		get {
			IClock clock = this.clock;
			if ( clock != null ) {
				Time time = clock.currentTime;

				long minutes = time.minutesPart.minutes;
				long hours = time.hoursPart.hours;
				string ampmString = (hours >= 12) ? "PM" : "AM";
				hours = hours % 12;
				string hourString = hours > 0 ? hours.ToString() : "12";
				string minuteString = minutes.ToString( "00" );

				return (hourString + ":" + minuteString + " " + ampmString);
			} else {
				return "?:?? ?M";
			}
		}
	}


	/// <summary>
	/// The weekday count comes from the enum's names. Day 1 maps to Constants.firstDayWeekday, and
	/// each later day steps forward one, wrapping modulo the count.
	/// </summary>
	static Constants.Weekday GetWeekdayForDayNumber(long dayNumber) {
		//	-> day: 0 (Sunday), 1 (Monday), etc.
		int numWeekdays = Enum.GetNames(typeof(Constants.Weekday)).Length;
		var weekday = (Constants.Weekday)((dayNumber + ((int)Constants.firstDayWeekday - 1)) % numWeekdays);
		return weekday;
	}

	string currentWeekdayString {
		get {
			IClock clock = this.clock;
			if ( clock != null ) {
				var weekday = Constants.Weekday.Sunday;
				// Uses the same date-line rule as the day string, so the weekday and day number
				// stay consistent.
				if ( player != null && player.dateLineCrossedAndReported ) {
					weekday = GetWeekdayForDayNumber( player.dayNumberAdjustedForDateLine );
				} else {
					weekday = GetWeekdayForDayNumber( clock.currentTime.days );
				}

				var weekdayString = System.Enum.GetName( typeof( Constants.Weekday ), weekday );
				return weekdayString.ToUpper();
			} else {
				return "?DAY";
			}
		}
	}
	
	/// <summary>
	/// Cash shows as zero while the player is without Fogg. Negative amounts put the minus before
	/// the pound sign, e.g. -1234 becomes "-£1,234", with grouping from the current culture.
	/// </summary>
	string currentMoneyString {
		get {
			if ( money != null ) {
				var pounds = (player != null && player.withoutFogg) ? 0 : money.GetCurrentAvailableCash().pounds;
				string moneyString;
				if ( pounds >= 0 ) {
					moneyString = "£" + pounds.ToString( "n0" );
				} else {
					moneyString = "-£" + (-pounds).ToString( "n0" );
				}
				return moneyString;
			} else {
				return "£?";
			}
		}
	}

	/// <summary>
	/// Space routes through the same handler as the button.
	/// </summary>
	void Update () {
		if ( Input.GetKeyDown( KeyCode.Space ) ) {
			OnClockButtonClicked();
		}

		if ( dayNumberText != null ) {
			var updatedText = currentDayString;
			if ( dayNumberText.text != updatedText ) {
				dayNumberText.text = updatedText;
			}
		}

		if ( timeText != null ) {
			var updatedText = currentTimeString;
			if ( timeText.text != updatedText ) {
				timeText.text = updatedText;
			}
		}

		if ( weekdayText != null ) {
			var updatedText = currentWeekdayString;
			if ( weekdayText.text != updatedText ) {
				weekdayText.text = updatedText;
			}
		}

		if ( moneyText != null ) {
			var updatedText = currentMoneyString;
			if ( moneyText.text != updatedText ) {
				moneyText.text = updatedText;
			}
		}
	}
}
}
