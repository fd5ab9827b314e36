/*
 * A duration type stored as a signed count of nanoseconds in a single long, spanning about ±106751
 * days. Factory methods convert from each unit, using exact long multiplication for long input and
 * scaling then truncating toward zero for float and double input. The long accessors truncate,
 * while the Float and Double accessors keep the fraction. Operators compare, add, negate and scale
 * the nanosecond count. Because Time is a class, == is overloaded to compare values and handle
 * null, while the ordering operators need non-null operands. Json.NET serialises only the
 * nanoseconds property.
 */
using System;

using Newtonsoft.Json;

public static partial class Utils {
	[Serializable]
	[JsonObject( MemberSerialization.OptIn )]
	public class Time : IComparable {
		/// <summary>
		/// These are unit sizes and representable limits. Each limit is long.MaxValue or
		/// long.MinValue nanoseconds divided by the unit and truncated; for example,
		/// 9223372036854775807 / 86400000000000 gives 106751 days.
		/// </summary>
		public const byte hoursPerDay = 24;
		public const byte minutesPerHour = 60;
		public const byte secondsPerMinute = 60;
		public const short millisecondsPerSecond = 1000;
		public const short microsecondsPerMillisecond = 1000;
		public const short nanosecondsPerMicrosecond = 1000;
		public const int secondsPerHour = 3600;
		public const int secondsPerDay = 86400;
		public const int nanosecondsPerMillisecond = 1000000;
		public const int nanosecondsPerSecond = 1000000000;
		public const long nanosecondsPerMinute = 60000000000L;
		public const long nanosecondsPerHour = 3600000000000L;
		public const long nanosecondsPerDay = 86400000000000L;
		public const long maxRepresentableNanoseconds = long.MaxValue;
		public const long minRepresentableNanoseconds = long.MinValue;
		public const long maxRepresentableMicroseconds = 9223372036854775L;
		public const long minRepresentableMicroseconds = -9223372036854775L;
		public const long maxRepresentableMilliseconds = 9223372036854L;
		public const long minRepresentableMilliseconds = -9223372036854L;
		public const long maxRepresentableSeconds = 9223372036L;
		public const long minRepresentableSeconds = -9223372036L;
		public const int maxRepresentableMinutes = 153722867;
		public const int minRepresentableMinutes = -153722867;
		public const int maxRepresentableHours = 2562047;
		public const int minRepresentableHours = -2562047;
		public const int maxRepresentableDays = 106751;
		public const int minRepresentableDays = -106751;

		/// <summary>
		/// SerializeField lets Unity's serialiser store the private count alongside the opt-in
		/// Json.NET property.
		/// </summary>
		[UnityEngine.SerializeField]
		private long _nanoseconds;

		/// <summary>
		/// The parameter name matches the nanoseconds JSON property, which is how Json.NET supplies
		/// it to this private constructor.
		/// </summary>
		[JsonConstructor]
		private Time( long nanoseconds ) {
			_nanoseconds = nanoseconds;
		}

		public static Utils.Time zero {
			// Each access allocates a new instance, so compare with == rather than by reference.
			get { return ForNanoseconds( 0L ); }
		}

		public static Utils.Time maxValue {
			get { return ForNanoseconds( maxRepresentableNanoseconds ); }
		}

		public static Utils.Time minValue {
			get { return ForNanoseconds( minRepresentableNanoseconds ); }
		}

		public static Utils.Time time {
			// Unity reports these clocks as float seconds, so precision drops as they grow; at
			// 16384 seconds, one float step is about 2 milliseconds.
			get { return ForSeconds( UnityEngine.Time.time ); }
		}

		public static Utils.Time fixedTime {
			get { return ForSeconds( UnityEngine.Time.fixedTime ); }
		}

		public static Utils.Time unscaledTime {
			get { return ForSeconds( UnityEngine.Time.unscaledTime ); }
		}

		public static Utils.Time deltaTime {
			get { return ForSeconds( UnityEngine.Time.deltaTime ); }
		}

		public static Utils.Time fixedDeltaTime {
			get { return ForSeconds( UnityEngine.Time.fixedDeltaTime ); }
		}

		public static Utils.Time unscaledDeltaTime {
			get { return ForSeconds( UnityEngine.Time.unscaledDeltaTime ); }
		}

		public static float timeScale {
			get { return UnityEngine.Time.timeScale; }
		}

		public static Utils.Time realTimeSinceStartup {
			get { return ForSeconds( UnityEngine.Time.realtimeSinceStartup ); }
		}

		public static Utils.Time ForNanoseconds( long nanoseconds ) {
			return new Utils.Time( nanoseconds );
		}

		public static Utils.Time ForNanoseconds( float nanoseconds ) {
			// The cast truncates toward zero, so 1.9 nanoseconds becomes 1.
			return ForNanoseconds( ( long ) nanoseconds );
		}

		public static Utils.Time ForNanoseconds( double nanoseconds ) {
			return ForNanoseconds( ( long ) nanoseconds );
		}

		public static Utils.Time ForMicroseconds( long microseconds ) {
			// The long overloads multiply exactly, but inputs beyond the representable limits
			// above overflow.
			return new Utils.Time( microseconds * nanosecondsPerMicrosecond );
		}

		public static Utils.Time ForMicroseconds( float microseconds ) {
			return ForNanoseconds( ( long ) ( microseconds * 1000f ) );
		}

		public static Utils.Time ForMicroseconds( double microseconds ) {
			return ForNanoseconds( ( long ) ( microseconds * 1000d ) );
		}

		public static Utils.Time ForMilliseconds( long milliseconds ) {
			return new Utils.Time( milliseconds * nanosecondsPerMillisecond );
		}

		public static Utils.Time ForMilliseconds( float milliseconds ) {
			return ForNanoseconds( ( long ) ( milliseconds * 1e+06f ) );
		}

		public static Utils.Time ForMilliseconds( double milliseconds ) {
			return ForNanoseconds( ( long ) ( milliseconds * 1e+06 ) );
		}

		public static Utils.Time ForSeconds( long seconds ) {
			return new Utils.Time( seconds * nanosecondsPerSecond );
		}

		public static Utils.Time ForSeconds( float seconds ) {
			// The product is a float, whose steps near 1e9 nanoseconds are 64 or 128 apart, so
			// detail finer than that is lost.
			return ForNanoseconds( ( long ) ( seconds * 1e+09f ) );
		}

		public static Utils.Time ForSeconds( double seconds ) {
			return ForNanoseconds( ( long ) ( seconds * 1e+09 ) );
		}

		public static Utils.Time ForMinutes( long minutes ) {
			return new Utils.Time( minutes * nanosecondsPerMinute );
		}

		public static Utils.Time ForMinutes( float minutes ) {
			long wholeMinutes = ( long ) minutes;
			// Whole minutes are converted exactly in long arithmetic, and only the fractional part
			// goes through floating point, which keeps large inputs precise. 1.5 minutes gives
			// 6e10 plus 0.5 * 6e10, which is 9e10 nanoseconds, and -1.5 gives -9e10.
			long fractionNanoseconds = ( long ) ( ( minutes - wholeMinutes ) * 6e+10f );
			return new Utils.Time( fractionNanoseconds + wholeMinutes * nanosecondsPerMinute );
		}

		public static Utils.Time ForMinutes( double minutes ) {
			long wholeMinutes = ( long ) minutes;
			long fractionNanoseconds = ( long ) ( ( minutes - wholeMinutes ) * 6e+10 );
			return new Utils.Time( fractionNanoseconds + wholeMinutes * nanosecondsPerMinute );
		}

		public static Utils.Time ForHours( long hours ) {
			return new Utils.Time( hours * nanosecondsPerHour );
		}

		public static Utils.Time ForHours( float hours ) {
			long wholeHours = ( long ) hours;
			// Uses the same whole-plus-fraction split as ForMinutes, with 3.6e12 nanoseconds per
			// hour.
			long fractionNanoseconds = ( long ) ( ( hours - wholeHours ) * 3.6e+12f );
			return new Utils.Time( fractionNanoseconds + wholeHours * nanosecondsPerHour );
		}

		public static Utils.Time ForHours( double hours ) {
			long wholeHours = ( long ) hours;
			long fractionNanoseconds = ( long ) ( ( hours - wholeHours ) * 3.6e+12 );
			return new Utils.Time( fractionNanoseconds + wholeHours * nanosecondsPerHour );
		}

		public static Utils.Time ForHoursAndMinutes( int hours, int minutes ) {
			// Adds the parts with Time's + operator, so hours and minutes may carry different
			// signs.
			return ForHours( ( long ) hours ) + ForMinutes( ( long ) minutes );
		}

		public static Utils.Time ForDays( long days ) {
			return new Utils.Time( days * nanosecondsPerDay );
		}

		public static Utils.Time ForDays( float days ) {
			long wholeDays = ( long ) days;
			// Uses the same whole-plus-fraction split, with 8.64e13 nanoseconds per day.
			long fractionNanoseconds = ( long ) ( ( days - wholeDays ) * 8.64e+13f );
			return new Utils.Time( fractionNanoseconds + wholeDays * nanosecondsPerDay );
		}

		public static Utils.Time ForDays( double days ) {
			long wholeDays = ( long ) days;
			long fractionNanoseconds = ( long ) ( ( days - wholeDays ) * 8.64e+13 );
			return new Utils.Time( fractionNanoseconds + wholeDays * nanosecondsPerDay );
		}

		public static Utils.Time ForDaysHoursAndMinutes( int days, int hours, int minutes ) {
			return ForDays( ( long ) days ) + ForHours( ( long ) hours ) + ForMinutes( ( long ) minutes );
		}

		[JsonProperty]
		public long nanoseconds {
			// The only member Json.NET writes, because the class opts members in.
			get { return _nanoseconds; }
		}

		public float nanosecondsFloat {
			// A float holds about seven significant digits, so counts above 2^24 (about 16.7
			// million) nanoseconds lose precision here.
			get { return _nanoseconds; }
		}

		public double nanosecondsDouble {
			get { return _nanoseconds; }
		}

		public long microseconds {
			// Integer division truncates toward zero, so -1500 nanoseconds gives -1 microsecond.
			get { return nanoseconds / nanosecondsPerMicrosecond; }
		}

		public float microsecondsFloat {
			get { return nanosecondsFloat / 1000f; }
		}

		public double microsecondsDouble {
			get { return nanosecondsDouble / 1000d; }
		}

		public long milliseconds {
			get { return nanoseconds / nanosecondsPerMillisecond; }
		}

		public float millisecondsFloat {
			get { return nanosecondsFloat / 1e+06f; }
		}

		public double millisecondsDouble {
			get { return nanosecondsDouble / 1e+06; }
		}

		public long seconds {
			get { return nanoseconds / nanosecondsPerSecond; }
		}

		public float secondsFloat {
			get { return nanosecondsFloat / 1e+09f; }
		}

		public double secondsDouble {
			get { return nanosecondsDouble / 1e+09; }
		}

		public long minutes {
			get { return nanoseconds / nanosecondsPerMinute; }
		}

		public float minutesFloat {
			get {
				long wholeMinutes = minutes;
				// The remainder below one minute is computed in long before converting, so the
				// fraction stays precise even for large counts. 90 seconds gives 1 + 3e10/6e10,
				// which is 1.5.
				long remainder = nanoseconds - wholeMinutes * nanosecondsPerMinute;
				float fraction = remainder / 6e+10f;
				return wholeMinutes + fraction;
			}
		}

		public double minutesDouble {
			get {
				long wholeMinutes = minutes;
				long remainder = nanoseconds - wholeMinutes * nanosecondsPerMinute;
				double fraction = remainder / 6e+10;
				return wholeMinutes + fraction;
			}
		}

		public long hours {
			get { return nanoseconds / nanosecondsPerHour; }
		}

		public float hoursFloat {
			get {
				long wholeHours = hours;
				// Uses the same long remainder approach as minutesFloat, with one hour as the
				// unit.
				long remainder = nanoseconds - wholeHours * nanosecondsPerHour;
				float fraction = remainder / 3.6e+12f;
				return wholeHours + fraction;
			}
		}

		public double hoursDouble {
			get {
				long wholeHours = hours;
				long remainder = nanoseconds - wholeHours * nanosecondsPerHour;
				double fraction = remainder / 3.6e+12;
				return wholeHours + fraction;
			}
		}

		public long days {
			get { return nanoseconds / nanosecondsPerDay; }
		}

		public float daysFloat {
			get {
				long wholeDays = days;
				// Uses the same long remainder approach, with one day as the unit.
				long remainder = nanoseconds - wholeDays * nanosecondsPerDay;
				float fraction = remainder / 8.64e+13f;
				return wholeDays + fraction;
			}
		}

		public double daysDouble {
			get {
				long wholeDays = days;
				long remainder = nanoseconds - wholeDays * nanosecondsPerDay;
				double fraction = remainder / 8.64e+13;
				return wholeDays + fraction;
			}
		}

		public Utils.Time hoursPart {
			get {
				// Removes whole days and keeps the rest. For a negative time the rest is negative
				// too, so one day is added, which puts the result in [0, 24h). For -2 hours, days
				// is 0, so the part is -2h, which becomes 22h.
				Utils.Time part = this - ForDays( days );
				if( part < zero ) {
					part += ForDays( 1L );
				}
				return part;
			}
		}

		public Utils.Time minutesPart {
			get {
				// Uses the same wrap into [0, 1 hour) as hoursPart.
				Utils.Time part = this - ForHours( hours );
				if( part < zero ) {
					part += ForHours( 1L );
				}
				return part;
			}
		}

		public Utils.Time secondsPart {
			get {
				// Uses the same wrap into [0, 1 minute).
				Utils.Time part = this - ForMinutes( minutes );
				if( part < zero ) {
					part += ForMinutes( 1L );
				}
				return part;
			}
		}

		public Utils.Time fractionPart {
			get {
				// Uses the same wrap into [0, 1 second), so -0.25 seconds gives 0.75 seconds.
				Utils.Time part = this - ForSeconds( seconds );
				if( part < zero ) {
					part += ForSeconds( 1L );
				}
				return part;
			}
		}

		public Utils.Time wholeDays {
			// Truncates toward zero, so 1.5 days gives one day and -1.5 days gives minus one day.
			get { return ForDays( days ); }
		}

		public Utils.Time wholeHours {
			get { return ForHours( hours ); }
		}

		public Utils.Time wholeMinutes {
			get { return ForMinutes( minutes ); }
		}

		public Utils.Time wholeSeconds {
			get { return ForSeconds( seconds ); }
		}

		public Utils.Time wholeMilliseconds {
			get { return ForMilliseconds( milliseconds ); }
		}

		public Utils.Time wholeMicroseconds {
			get { return ForMicroseconds( microseconds ); }
		}

		public override bool Equals( object obj ) {
			if( obj is Utils.Time ) {
				// Uses the overloaded ==, which compares nanosecond counts.
				return ( Utils.Time ) obj == this;
			}
			return false;
		}

		public override string ToString() {
			// Negative values print as "-" followed by the positive form. minValue cannot be
			// negated, so it skips this branch, and its sign is added at the end.
			if( this < zero && nanoseconds != minRepresentableNanoseconds ) {
				return "-" + ( -this ).ToString();
			}

			long daysValue = Math.Abs( days );
			// Each unit is taken from the remainder modulo the next larger unit, and Abs removes
			// the sign that % keeps for negative counts.
			long hoursValue = Math.Abs( nanoseconds % nanosecondsPerDay / nanosecondsPerHour );
			long minutesValue = Math.Abs( nanoseconds % nanosecondsPerHour / nanosecondsPerMinute );
			long secondsValue = Math.Abs( nanoseconds % nanosecondsPerMinute / nanosecondsPerSecond );
			long fractionValue = Math.Abs( nanoseconds % nanosecondsPerSecond );

			string result = string.Empty;
			if( daysValue != 0L ) {
				result = result + daysValue.ToString() + ( daysValue == 1L ? " day" : " days" );
			}
			if( hoursValue != 0L ) {
				if( result != string.Empty ) {
					result += " ";
				}
				result = result + hoursValue.ToString() + ( hoursValue == 1L ? " hour" : " hours" );
			}
			if( minutesValue != 0L ) {
				if( result != string.Empty ) {
					result += " ";
				}
				result = result + minutesValue.ToString() + ( minutesValue == 1L ? " min" : " mins" );
			}
			// Seconds are printed when there are seconds, a fraction, or nothing else, so zero
			// prints "0 secs".
			if( secondsValue != 0L || fractionValue != 0L || result == string.Empty ) {
				if( result != string.Empty ) {
					result += " ";
				}
				string fractionString = string.Empty;
				if( fractionValue != 0L ) {
					// The fraction is padded to nine digits and then stripped of trailing zeros.
					// 1.5 seconds prints "1.5 secs", and 90061 seconds prints "1 day 1 hour 1 min
					// 1 sec".
					fractionString = string.Format( "{0:000000000}", fractionValue );
					fractionString = fractionString.TrimEnd( '0' );
					fractionString = "." + fractionString;
				}
				result = result + secondsValue.ToString() + fractionString + ( secondsValue == 1L && fractionValue == 0L ? " sec" : " secs" );
			}
			if( this < zero ) {
				result = "-" + result;
			}
			return result;
		}

		public override int GetHashCode() {
			return nanoseconds.GetHashCode();
		}

		public static bool operator ==( Utils.Time lhs, Utils.Time rhs ) {
			// object.Equals tests for null without calling this operator again. Two nulls are
			// equal, and a single null is not.
			bool lhsIsNull = object.Equals( lhs, null );
			bool rhsIsNull = object.Equals( rhs, null );
			if( !lhsIsNull && !rhsIsNull ) {
				return lhs.nanoseconds == rhs.nanoseconds;
			}
			return lhsIsNull == rhsIsNull;
		}

		public static bool operator !=( Utils.Time lhs, Utils.Time rhs ) {
			bool lhsIsNull = object.Equals( lhs, null );
			bool rhsIsNull = object.Equals( rhs, null );
			if( !lhsIsNull && !rhsIsNull ) {
				return lhs.nanoseconds != rhs.nanoseconds;
			}
			return lhsIsNull != rhsIsNull;
		}

		public static bool operator <( Utils.Time lhs, Utils.Time rhs ) {
			// The ordering operators read nanoseconds directly, so a null operand throws
			// NullReferenceException.
			return lhs.nanoseconds < rhs.nanoseconds;
		}

		public static bool operator <=( Utils.Time lhs, Utils.Time rhs ) {
			return lhs.nanoseconds <= rhs.nanoseconds;
		}

		public static bool operator >=( Utils.Time lhs, Utils.Time rhs ) {
			return lhs.nanoseconds >= rhs.nanoseconds;
		}

		public static bool operator >( Utils.Time lhs, Utils.Time rhs ) {
			return lhs.nanoseconds > rhs.nanoseconds;
		}

		public static Utils.Time operator -( Utils.Time value ) {
			return ForNanoseconds( -value.nanoseconds );
		}

		public static Utils.Time operator +( Utils.Time lhs, Utils.Time rhs ) {
			// Sums are not checked against the limits; adding past maxValue overflows the long.
			return ForNanoseconds( lhs.nanoseconds + rhs.nanoseconds );
		}

		public static Utils.Time operator -( Utils.Time lhs, Utils.Time rhs ) {
			// Subtraction is addition of the negated right side.
			return lhs + -rhs;
		}

		public static Utils.Time operator *( long lhs, Utils.Time rhs ) {
			return ForNanoseconds( lhs * rhs.nanoseconds );
		}

		public static Utils.Time operator *( Utils.Time lhs, long rhs ) {
			return rhs * lhs;
		}

		public static Utils.Time operator *( float lhs, Utils.Time rhs ) {
			// Float and double scaling multiply in floating point and then truncate in
			// ForNanoseconds, so 0.5 times 3 nanoseconds gives 1.
			return ForNanoseconds( lhs * rhs.nanoseconds );
		}

		public static Utils.Time operator *( Utils.Time lhs, float rhs ) {
			return rhs * lhs;
		}

		public static Utils.Time operator *( double lhs, Utils.Time rhs ) {
			return ForNanoseconds( lhs * rhs.nanoseconds );
		}

		public static Utils.Time operator *( Utils.Time lhs, double rhs ) {
			return rhs * lhs;
		}

		public static Utils.Time operator /( Utils.Time lhs, long rhs ) {
			// Long division truncates toward zero and throws DivideByZeroException for a divisor
			// of 0.
			return ForNanoseconds( lhs.nanoseconds / rhs );
		}

		public static Utils.Time operator /( Utils.Time lhs, float rhs ) {
			return ForNanoseconds( lhs.nanoseconds / rhs );
		}

		public static Utils.Time operator /( Utils.Time lhs, double rhs ) {
			return ForNanoseconds( lhs.nanoseconds / rhs );
		}

		public static Utils.Time Max( Utils.Time first, Utils.Time second, params Utils.Time[] moreTimes ) {
			// On ties, the earlier argument is kept, in both Max and Min.
			Utils.Time result = first >= second ? first : second;
			foreach( var other in moreTimes ) {
				result = result >= other ? result : other;
			}
			return result;
		}

		public static Utils.Time Min( Utils.Time first, Utils.Time second, params Utils.Time[] moreTimes ) {
			Utils.Time result = first <= second ? first : second;
			foreach( var other in moreTimes ) {
				result = result <= other ? result : other;
			}
			return result;
		}

		public static Utils.Time Clamp( Utils.Time value, Utils.Time min, Utils.Time max ) {
			// Requires min <= max; with crossed bounds the result is min or max, never value.
			return value < max ? ( value > min ? value : min ) : max;
		}

		public static Utils.Time Abs( Utils.Time value ) {
			return value >= zero ? value : -value;
		}

		public static Utils.Time Lerp( Utils.Time from, Utils.Time to, float alpha ) {
			long fromNanoseconds = from.nanoseconds;
			long range = to.nanoseconds - fromNanoseconds;
			// The range is scaled in floating point and then truncated, and an alpha outside [0,
			// 1] extrapolates. Lerp from 0 to 10 ns at 0.25 gives 2 nanoseconds.
			long offset = ( long ) ( range * alpha );
			return ForNanoseconds( fromNanoseconds + offset );
		}

		public static Utils.Time Lerp( Utils.Time from, Utils.Time to, double alpha ) {
			long fromNanoseconds = from.nanoseconds;
			long range = to.nanoseconds - fromNanoseconds;
			long offset = ( long ) ( range * alpha );
			return ForNanoseconds( fromNanoseconds + offset );
		}

		public int CompareTo( object obj ) {
			if( obj is Utils.Time ) {
				// Throws for any argument that is not a Time, including null.
				return nanoseconds.CompareTo( ( ( Utils.Time ) obj ).nanoseconds );
			}
			throw new ArgumentException( "Object is not a Time" );
		}

		public static Utils.Time Random( Utils.Time rangeMax ) {
			long maxNanoseconds = rangeMax.nanoseconds;
			// Draws a count in [0, rangeMax) from the shared global generator, so results follow
			// its fixed sequence.
			long randomNanoseconds = Utils.Random.RandomLong( maxNanoseconds );
			return ForNanoseconds( randomNanoseconds );
		}

		public static Utils.Time Random( Utils.Time rangeMin, Utils.Time rangeMax ) {
			Utils.Time range = rangeMax - rangeMin;
			// Shifts a draw over the span, so the result lies in [rangeMin, rangeMax).
			return rangeMin + Random( range );
		}
	}
}
