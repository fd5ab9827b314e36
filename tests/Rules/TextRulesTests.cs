// The rules the jobs rest on outside the data: the game's text (money, times, numbers and lists in words,
// markup), the maths and time arithmetic it counts with, and its named events.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NUnit.Framework;
using GameData;
using Time = Utils.Time;
using Weekday = GameData.Constants.Weekday;

public class TextRulesTests {
	[Test]
	public void MoneyReadsInPoundsWithGreyedPence() {
		// A zero amount reads as a word rather than as £0.
		Assert.AreEqual( "none", TextGen.Money.PriceInPounds( 0 ) );
		Assert.AreEqual( "£30", TextGen.Money.PriceInPounds( MoneyValue.ForPounds( 30 ) ) );
		// 1234 * 240 + 5 is 296,165 pence. That reads as 1,234 whole pounds, with a thousands
		// comma, and 5 left over. The pence show greyed, padded to two digits and suffixed with d.
		Assert.AreEqual( "£1,234<color=#808080FF>/05d</color>", TextGen.Money.PriceInPounds( 1234 * 240 + 5 ) );
		// -250 pence is 240 + 10 owed. The sign becomes the words "a debt of" and the magnitude is
		// formatted as a positive price.
		Assert.AreEqual( "a debt of £1<color=#808080FF>/10d</color>", TextGen.Money.PriceInPounds( -250 ) );
	}

	[Test]
	public void ClockTimesReadInWords() {
		// Noon and midnight read as words. Every other hour is given on a 12-hour clock with AM or
		// PM, so hour 0 reads as 12 AM.
		Assert.AreEqual( "12 noon", TextGen.Calendar.TimeInWordsForHours( 12, 0 ) );
		Assert.AreEqual( "Midnight", TextGen.Calendar.TimeInWordsForHours( 24, 0 ) );
		Assert.AreEqual( "12:30 AM", TextGen.Calendar.TimeInWordsForHours( 0, 30 ) );
		Assert.AreEqual( "1:05 PM", TextGen.Calendar.TimeInWordsForHours( 13, 5 ) );
		// Only the time of day counts here: the 3 days in this time are dropped and 21:07 reads as
		// 9:07 PM.
		Assert.AreEqual( "9:07 PM", TextGen.Calendar.TimeInWordsForTime( Time.ForDaysHoursAndMinutes( 3, 21, 7 ) ) );
		// The same description takes a Time or a bare hour. 11 is still morning, and 12 and 17 are
		// where afternoon and evening begin.
		Assert.AreEqual( "morning", TextGen.Calendar.DepartureTimeDescription( Time.ForHours( 11 ) ) );
		Assert.AreEqual( "afternoon", TextGen.Calendar.DepartureTimeDescription( 12 ) );
		Assert.AreEqual( "evening", TextGen.Calendar.DepartureTimeDescription( 17 ) );
		// With zero days the third argument chooses "before" over "at" the given hour.
		Assert.AreEqual( "before 9:00 AM", TextGen.Calendar.DescribeTimeToDeparture( 0, 9, true, false ) );
		Assert.AreEqual( "at 6:00 PM", TextGen.Calendar.DescribeTimeToDeparture( 0, 18, false, false ) );
	}

	[Test]
	public void DaysReadInWords() {
		Assert.AreEqual( "tomorrow", TextGen.Calendar.DescribeTimeToDeparture( 1, 9, false, true ) );
		// Only the fourth argument differs from the next line: true spells the day count in words,
		// false leaves it as digits.
		Assert.AreEqual( "in three days", TextGen.Calendar.DescribeTimeToDeparture( 3, 9, false, true ) );
		Assert.AreEqual( "in 3 days", TextGen.Calendar.DescribeTimeToDeparture( 3, 9, false, false ) );
		// Eight is past a seven-day week, so the index wraps and still names a weekday.
		Assert.AreEqual( "Monday", TextGen.Calendar.WeekDay( 8 ) );
		// Counted from Saturday, 2 days lands on Monday. 9 days is 7 + 2, so it lands on the
		// Monday after and reads "next".
		Assert.AreEqual( "arrives today", TextGen.Calendar.ArrivalDay( 0, Weekday.Saturday ) );
		Assert.AreEqual( "arrives Monday", TextGen.Calendar.ArrivalDay( 2, Weekday.Saturday ) );
		Assert.AreEqual( "arrives next Monday", TextGen.Calendar.ArrivalDay( 9, Weekday.Saturday ) );
		// Fourteen days gets no weekday at all, only a count in words.
		Assert.AreEqual( "fourteen days", TextGen.Calendar.ArrivalDay( 14, Weekday.Saturday ) );
		Assert.AreEqual( "several days", TextGen.Calendar.NumberOfDaysInWords( 24 ) );
		Assert.AreEqual( "a couple of days", TextGen.Calendar.ApproximateNumberOfDaysInWords( 2 ) );
		Assert.AreEqual( "just over a week", TextGen.Calendar.ApproximateNumberOfDaysInWords( 10 ) );
		// Seventeen and eighteen days fall on either side of the line between two and three weeks.
		Assert.AreEqual( "about two weeks", TextGen.Calendar.ApproximateNumberOfDaysInWords( 17 ) );
		Assert.AreEqual( "about three weeks", TextGen.Calendar.ApproximateNumberOfDaysInWords( 18 ) );
	}

	[Test]
	public void NumbersReadInWords() {
		// Zero reads as "no", so it fits before a noun.
		Assert.AreEqual( "no", TextGen.Numbers.WordFromValue( 0 ) );
		Assert.AreEqual( "seven", TextGen.Numbers.WordFromValue( 7 ) );
		Assert.AreEqual( "thirteen", TextGen.Numbers.WordFromValue( 13 ) );
		Assert.AreEqual( "sixty", TextGen.Numbers.WordFromValue( 60 ) );
		// Tens and units join with a hyphen. Hundreds join to the rest with "and", as 345 shows.
		Assert.AreEqual( "twenty-one", TextGen.Numbers.WordFromValue( 21 ) );
		Assert.AreEqual( "forty-five", TextGen.Numbers.WordFromValue( 45 ) );
		Assert.AreEqual( "one hundred", TextGen.Numbers.WordFromValue( 100 ) );
		Assert.AreEqual( "three hundred and forty-five", TextGen.Numbers.WordFromValue( 345 ) );
	}

	[Test]
	public void ListsJoinInTheirOwnOrder() {
		// An empty list gives an empty string, and a single item is formatted with no separator.
		Assert.AreEqual( "", TextGen.Lists.ListStringsFrom( new List<string>(), "{0}", " and " ) );
		Assert.AreEqual( "<n>posh</n>", TextGen.Lists.ListStringsFrom( new List<string> { "posh" }, "<n>{0}</n>", " and " ) );
		Assert.AreEqual( "bank nor hotel", TextGen.Lists.ListStringsFrom( new List<string> { "bank", "hotel" }, "{0}", " nor " ) );
		// With three or more items, commas go between the earlier ones and the given separator
		// only before the last.
		Assert.AreEqual( "Paris, Lisbon and New York", TextGen.Lists.ListStringsFrom( new List<string> { "Paris", "Lisbon", "New York" }, "{0}", " and " ) );
		// A share of the maximum picks a word, rounding up, so only none at all picks the first.
		var words = new[] { "none", "some", "half", "most", "all" };
		Assert.AreEqual( "none", TextGen.Lists.PickFromList( words, 0, 4f ) );
		// 0.1 of 4 rounds up to index 1. 2 of 4 picks the middle of five words. 9 is past the
		// maximum, so it gives the last word.
		Assert.AreEqual( "some", TextGen.Lists.PickFromList( words, 0.1f, 4f ) );
		Assert.AreEqual( "half", TextGen.Lists.PickFromList( words, 2, 4f ) );
		Assert.AreEqual( "all", TextGen.Lists.PickFromList( words, 9, 4f ) );
	}

	[Test]
	public void MarkupTurnsIntoRichTextWithTidyPunctuation() {
		// Each word inside a <p> tag gets its own colour tag. Spaces before punctuation are
		// dropped, and straight double quotes turn curly.
		Assert.AreEqual( "<color=yellow>Monsieur</color> <color=yellow>Fogg</color> said, “We leave at once.”",
			TextMarkup.Parse( "<p>Monsieur Fogg</p> said , \"We leave at once.\"" ) );
		// <i> also wraps word by word. <n> reads as red and <b> as white.
		Assert.AreEqual( "<i>of</i> <i>all</i> <color=red>perils</color> and <color=white>luck</color>!", TextMarkup.Parse( "<i>of all</i> <n>perils</n> and <b>luck</b> !" ) );
		// A full stop followed at once by a letter gains a space, and a run of spaces shrinks to
		// one.
		Assert.AreEqual( "Hi. There you", TextMarkup.Parse( "Hi.There  you" ) );
		// A hyphen with spaces around it becomes an em dash.
		Assert.AreEqual( "a — b", TextMarkup.Parse( "a - b" ) );
		Assert.AreEqual( "(x)", TextMarkup.Parse( "(  x )" ) );
		// Repeated breaks give one newline, and the spaces at both ends and after the break are
		// trimmed.
		Assert.AreEqual( "line\nnext", TextMarkup.Parse( " line<br><br>  next " ) );
		// An apostrophe turns curly, and '` ... `' becomes single curly quotes. Unlike the comma
		// on the first line of this test, the space before the comma inside them stays.
		Assert.AreEqual( "It’s ‘a , b’ done", TextMarkup.Parse( "It's '`a , b`' done" ) );
		// A tag a writer left unclosed, or closed only before it, stays as written.
		Assert.AreEqual( "a <p>b", TextMarkup.Parse( "a <p>b" ) );
		Assert.AreEqual( "a </p> b <p>c", TextMarkup.Parse( "a </p> b <p>c" ) );
		// A null string comes back as null, not as an empty one.
		Assert.IsNull( TextMarkup.Parse( null ) );
	}

	[Test]
	public void MathsTheGameCountsWith() {
		// Weekdays and longitudes wrap into their range, below it too.
		Assert.AreEqual( 6, Utils.Maths.Wrap( -1, 0, 7 ) );
		// 16 lies two past 14, two whole weeks of 7, so it wraps to 2.
		Assert.AreEqual( 2, Utils.Maths.Wrap( 16, 0, 7 ) );
		// A float range wraps the same way: 0.75 is one width of 1 past -0.25.
		Assert.AreEqual( -0.25f, Utils.Maths.Wrap( 0.75f, -0.5f, 0.5f ), 1e-6f );
		Assert.AreEqual( 0.25f, Utils.Maths.Wrap( -0.75f, -0.5f, 0.5f ), 1e-6f );
		Assert.AreEqual( 35, Utils.Maths.Combinations( 7, 3 ) );
		Assert.AreEqual( 1, Utils.Maths.Combinations( 7, 0 ) );
		// The Poisson chance of 2 with a mean of 2 is e^-2 · 2² / 2!, which is 2e^-2. A negative
		// outcome has no chance at all.
		Assert.AreEqual( Math.Exp( -2 ) * 2, Utils.Maths.PoissonProbabilityForOutcome( 2, 2f ), 1e-6 );
		Assert.AreEqual( 0f, Utils.Maths.PoissonProbabilityForOutcome( -1, 2f ) );
		// (25 - 10) / (30 - 10) = 0.75. At 45 the same sum gives 1.75, which NormClamp caps at 1.
		Assert.AreEqual( 0.75f, Utils.Maths.Norm( 25f, 10f, 30f ), 1e-6f );
		Assert.AreEqual( 1f, Utils.Maths.NormClamp( 45f, 10f, 30f ) );
		// Halfway through 0..1 maps to halfway through 10..16, which is 13.
		Assert.AreEqual( 13f, Utils.Maths.ConvertBetweenRanges( 0.5f, 0f, 1f, 10f, 16f ), 1e-6f );
		Assert.AreEqual( 12f, Utils.Maths.MoveTowards( 10f, 20f, 2f ) );
		// A step of 2 would pass 11, so the move stops at the target.
		Assert.AreEqual( 11f, Utils.Maths.MoveTowards( 10f, 11f, 2f ) );
		// The sign is kept and only the magnitude is rounded. 45 already has two figures, so it is
		// unchanged.
		Assert.AreEqual( 120000, Utils.Maths.RoundToSignificantFigures( 123456, 2 ) );
		Assert.AreEqual( -120000, Utils.Maths.RoundToSignificantFigures( -123456, 2 ) );
		Assert.AreEqual( 45, Utils.Maths.RoundToSignificantFigures( 45, 2 ) );
	}

	[Test]
	public void TimeCountsInDaysHoursAndMinutes() {
		var departure = Time.ForDaysHoursAndMinutes( 1, 2, 30 );
		Assert.AreEqual( 1, departure.days );
		// hours counts the whole span, so 26. hoursPart and minutesPart count only within the day
		// and the hour.
		Assert.AreEqual( 26, departure.hours );
		Assert.AreEqual( Time.ForHoursAndMinutes( 2, 30 ), departure.hoursPart );
		Assert.AreEqual( Time.ForMinutes( 30L ), departure.minutesPart );
		Assert.AreEqual( 26.5f, departure.hoursFloat );
		// hoursPart wraps a negative time into the day: minus one hour reads as 23 hours.
		Assert.AreEqual( Time.ForHours( 23 ), ( -Time.ForHours( 1 ) ).hoursPart );
		Assert.AreEqual( "1 day 2 hours 30 mins", departure.ToString() );
		Assert.AreEqual( "-1 hour", ( -Time.ForHours( 1 ) ).ToString() );
		// 20 + 10 hours is 30 hours, one day and 6 hours, so hoursPart is 6.
		Assert.AreEqual( Time.ForHours( 6 ), ( Time.ForHours( 20 ) + Time.ForHours( 10 ) ).hoursPart );
		// A day divides by a long and scales by a double: 24 / 8 = 3 hours, and 0.5 × 24 = 12.
		Assert.AreEqual( Time.ForHours( 3 ), Time.ForDays( 1 ) / 8L );
		Assert.AreEqual( Time.ForHours( 12 ), 0.5 * Time.ForDays( 1 ) );
		Assert.AreEqual( Time.ForHours( 15 ), Time.Lerp( Time.ForHours( 10 ), Time.ForHours( 20 ), 0.5 ) );
		Assert.AreEqual( Time.ForHours( 10 ), Time.Clamp( Time.ForHours( 9 ), Time.ForHours( 10 ), Time.ForHours( 12 ) ) );
		// Max takes any number of times and returns the largest.
		Assert.AreEqual( Time.ForHours( 12 ), Time.Max( Time.ForHours( 9 ), Time.ForHours( 12 ), Time.ForHours( 11 ) ) );
		// Times built in different units compare by their length, so 60 minutes equals an hour and
		// 61 minutes is longer.
		Assert.IsTrue( Time.ForHours( 1 ) < Time.ForMinutes( 61L ) && Time.ForHours( 1 ) == Time.ForMinutes( 60L ) );
		// Comparing a Time with null gives false rather than throwing.
		Assert.IsFalse( Time.ForHours( 1 ) == null );
		// Saves keep a time as its nanoseconds.
		Assert.AreEqual( departure, JsonConvert.DeserializeObject<Time>( JsonConvert.SerializeObject( departure ) ) );
	}

	[Test]
	public void EventsReachTheirListenersUntilTheyAreRemoved() {
		var heard = new List<string>();
		// Each listener gets the event's name and the data dictionary it was raised with.
		EventHandler<DynamicEvent.Args> first = ( source, args ) => heard.Add( "first " + args.name + " " + args.data[ "city" ] );
		EventHandler<DynamicEvent.Args> second = ( source, args ) => heard.Add( "second" );
		DynamicEvent.AddListener( "RulesTestArrived", first );
		DynamicEvent.AddListener( "RulesTestArrived", second );
		DynamicEvent.Raise( "RulesTestArrived", new Dictionary<string, object> { { "city", "Paris" } } );
		// Listeners run in the order they were added.
		CollectionAssert.AreEqual( new[] { "first RulesTestArrived Paris", "second" }, heard );
		DynamicEvent.RemoveListener( "RulesTestArrived", first );
		heard.Clear();
		DynamicEvent.Raise( "RulesTestArrived", new Dictionary<string, object> { { "city", "Lisbon" } } );
		CollectionAssert.AreEqual( new[] { "second" }, heard );
		// Removing the last listener of a name, as Game.ClearEvents does, leaves the name free to raise and add to.
		DynamicEvent.RemoveListener( "RulesTestArrived", second );
		heard.Clear();
		// Raising with no data, and with no listener left, does nothing and does not throw.
		DynamicEvent.Raise( "RulesTestArrived" );
		Assert.IsEmpty( heard );
		DynamicEvent.AddListener( "RulesTestArrived", second );
		DynamicEvent.Raise( "RulesTestArrived" );
		// The listener is registered through static methods, so it outlives this test. It is
		// removed here so the name is left empty afterwards.
		DynamicEvent.RemoveListener( "RulesTestArrived", second );
		CollectionAssert.AreEqual( new[] { "second" }, heard );

		// A helper forgets its listeners by name or all at once.
		var helper = new DynamicEventHelper();
		heard.Clear();
		// One listener added under two names counts once for each name it hears.
		helper.AddListeners( new[] { "RulesTestA", "RulesTestB" }, second );
		helper.RemoveListeners( "RulesTestA" );
		DynamicEvent.Raise( "RulesTestA" );
		DynamicEvent.Raise( "RulesTestB" );
		Assert.AreEqual( 1, heard.Count );
		helper.RemoveAllListeners();
		DynamicEvent.Raise( "RulesTestB" );
		// After RemoveAllListeners, raising the name the helper still held adds nothing, so the
		// count stays at 1.
		Assert.AreEqual( 1, heard.Count );
	}
}
