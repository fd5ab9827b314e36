/*
 * Scalar maths helpers in double, float and int forms, plus a few Vector2 helpers. Clamp, Wrap,
 * range conversion, lerping and easing come in matching double and float versions with the same
 * formulas. NextAfter steps to the adjacent representable value by reinterpreting the bits through
 * an explicit-layout union struct. The integer helpers cover significant-figure rounding,
 * combinations, factorials, Poisson probabilities and wrapping.
 */
using System;
using System.Runtime.InteropServices;

using UnityEngine;

public static partial class Utils {
	public static partial class Maths {
		public static double Clamp( double value, double min, double max ) {
			// Max is applied before Min, so when min > max the result is max. For example,
			// Clamp(5, 10, 0) gives Max 10, then Min 0.
			return Math.Min( Math.Max( value, min ), max );
		}

		public static double Clamp01( double value ) {
			return Clamp( value, 0.0, 1.0 );
		}

		public static double Wrap( double value, double min, double max ) {
			var value_min = value - min;
			var range = max - min;
			// C# % keeps the sign of the dividend, so a negative remainder is shifted up by one
			// range. Wrap(-1, 0, 10) gives -1 % 10 = -1, then 9. Results lie in [min, max), and
			// value == max wraps to min.
			var wrapped = value_min % range;
			if( wrapped < 0 ) {
				wrapped += range; 
			}
			return min + wrapped;
		}

		public static double Square( double value ) {
			return value * value;
		}

		/// <summary>
		/// Maps value linearly so that range1Ref1 lands on range2Ref1 and range1Ref2 on range2Ref2,
		/// with no clamping. For example, 15 in [10, 20] mapped to [0, 100] gives an offset of 0.5
		/// and a result of 50. Equal range-1 references divide by zero and give infinity or NaN.
		/// </summary>
		public static double ConvertBetweenRanges( double value, double range1Ref1, double range1Ref2, double range2Ref1, double range2Ref2 ) {
			var range1Size 		 = range1Ref2 - range1Ref1;
			var range2Size 		 = range2Ref2 - range2Ref1;

			var range1Offset     = ( value - range1Ref1 ) / range1Size;
			var range2Result 	 = range1Offset * range2Size + range2Ref1;
			
			return range2Result;
		}

        /// <summary>
        /// Written as from*(1-t) + to*t so that t = 1 returns exactly to. A t outside [0, 1]
        /// extrapolates.
        /// </summary>
        public static double Lerp( double from, double to, double t ) {
            return from * ( 1 - t ) + to * t;
        }

        /// <summary>
        /// % keeps the sign of a, so Mod(-1, 3) is -1, not 2; Wrap gives the non-negative form.
        /// </summary>
        public static double Mod( double a, double b ) {
            return a % b;
        }

		public static double Norm( double value, double from, double to ) {
			return ConvertBetweenRanges( value, from, to, 0, 1 );
		}

        /// <summary>
        /// Clamps to the span between the two endpoints rather than clamping t, so it works
        /// whichever of from and to is larger.
        /// </summary>
        public static double LerpClamp( double from, double to, double t ) {
            return Clamp( Lerp( from, to, t ), Math.Min( from, to ), Math.Max( from, to ) );
        }

		public static double NormClamp( double value, double from, double to ) {
			return Clamp( Norm( value, from, to ), 0, 1 );
		}

        /// <summary>
        /// The cubic 3t^2 - 2t^3 gives 0 at t = 0, 1 at t = 1 and 0.5 at t = 0.5, with zero slope
        /// at both ends.
        /// </summary>
        public static double Ease( double t ) {
            return 3 * t * t - 2 * t * t * t;
        }

        public static double EaseIn( double t ) {
            return t * t;
        }

        /// <summary>
        /// Mirrors EaseIn as 1 - (1-t)^2, so t = 0.5 gives 0.75: fast at the start, slow at the
        /// end.
        /// </summary>
        public static double EaseOut( double t ) {
            return 1 - EaseIn( 1 - t );
        }

        // NB: clamps value to target
        public static double MoveTowards( double value, double target, double offset ) {
            // Clamping target into [value - offset, value + offset] moves at most offset per call
            // and lands exactly on target once it is within reach. A negative offset crosses the
            // bounds, and Clamp then returns value + offset.
            return Clamp( target, value - offset, value + offset );
        }

        // See http://en.cppreference.com/w/c/numeric/math/nextafter
        public static double NextAfter(double x, double y) {
            // A NaN in either input propagates, because x + y is then NaN.
            if (double.IsNaN(x) || double.IsNaN(y))
                return x + y;
            // Equal inputs return y, which keeps y's sign when comparing 0 with -0.
            if (x == y)
                return y;

            // Writing d after zeroing l reinterprets the double's eight bytes as a long through
            // the shared offset.
            DoubleLongUnion doubleLong;
            doubleLong.l = 0;
            doubleLong.d = x;

            // From zero, the next value is the smallest subnormal (bit pattern 1), signed toward
            // y.
            if (x == 0D) {
                doubleLong.l = 1;
                return y > 0D ? doubleLong.d : -doubleLong.d;
            }

            // For IEEE doubles, adding one to the bit pattern moves away from zero and subtracting
            // one moves toward it. This test picks away-from-zero when x > 0 and y > x, or when x
            // < 0 and y < x.
            if ((x > 0d) == (y > x)) {
                doubleLong.l += 1;
            }
            else {
                doubleLong.l -= 1;
            }

            return doubleLong.d;
        }

		/// <summary>
		/// The float overloads below mirror the double ones above, using Mathf where it has an
		/// equivalent.
		/// </summary>
		public static float Clamp( float value, float min, float max ) {
			return Mathf.Min( Mathf.Max( value, min ), max );
		}

		public static float Clamp01( float value ) {
			return Maths.Clamp( value, 0.0f, 1.0f );
		}

		public static float Wrap( float value, float min, float max ) {
			var value_min = value - min;
			var range = max - min;
			var wrapped = value_min % range;
			if( wrapped < 0 ) {
				wrapped += range; 
			}
			return min + wrapped;
		}

		public static float Square( float value ) {
			return value * value;
		}

		public static float ConvertBetweenRanges( float value, float range1Ref1, float range1Ref2, float range2Ref1, float range2Ref2 ) {
			var range1Size 		 = range1Ref2 - range1Ref1;
			var range2Size 		 = range2Ref2 - range2Ref1;

			var range1Offset     = ( value - range1Ref1 ) / range1Size;
			var range2Result 	 = range1Offset * range2Size + range2Ref1;
			
			return range2Result;
		}

        public static float Lerp( float from, float to, float t ) {
            return from * ( 1.0f - t ) + to * t;
        }

        public static float Mod( float a, float b ) {
            return a % b;
        }

		public static float Norm( float value, float from, float to ) {
			return ConvertBetweenRanges( value, from, to, 0, 1 );
		}

        public static float LerpClamp( float from, float to, float t ) {
            return Maths.Clamp( Lerp( from, to, t ), Mathf.Min( from, to ), Mathf.Max( from, to ) );
        }

		public static float NormClamp( float value, float from, float to ) {
			return Maths.Clamp( Norm( value, from, to ), 0.0f, 1.0f );
		}

        public static float Ease( float t ) {
            return 3 * t * t - 2 * t * t * t;
        }

        public static float EaseIn( float t ) {
            return t * t;
        }

        public static float EaseOut( float t ) {
            return 1 - EaseIn( 1 - t );
        }

        // NB: clamps value to target
        public static float MoveTowards( float value, float target, float offset ) {
            return Maths.Clamp( target, value - offset, value + offset );
        }

        // See http://en.cppreference.com/w/c/numeric/math/nextafter
        public static float NextAfter(float x, float y) {
            if (float.IsNaN(x) || float.IsNaN(y))
                return x + y;
            if (x == y)
                return y;

            // Uses the same bit stepping as the double version, with the int and the float sharing
            // four bytes.
            FloatIntUnion floatInt;
            floatInt.i = 0;
            floatInt.f = x;

            if (x == 0.0f) {
                floatInt.i = 1;
                return y > 0.0f ? floatInt.f : -floatInt.f;
            }

            if ((x > 0.0f) == (y > x)) {
                floatInt.i += 1;
            }
            else {
                floatInt.i -= 1;
            }

            return floatInt.f;
        }

		public static int RoundToNearest( int k, int multiplier ) {
			return k / multiplier * multiplier;
		}

		/// <summary>
		/// Keeps the requested number of leading digits and truncates the rest toward zero. Zero
		/// returns 0 at once, because Log10 of 0 would be negative infinity.
		/// </summary>
		public static int RoundToSignificantFigures( int num, int requiredDigits ) {
			if( num == 0 ) {
				return 0;
			}

			var posNum = num >= 0.0 ? num : -num;

			// The digit count comes from ceil(log10). For 4567, log10 ≈ 3.66 gives 4 digits; with
			// requiredDigits 2 the divisor is 100 and the result is 4500, and -4567 likewise gives
			// -4500.
			var digitsOfNum = Mathf.CeilToInt( Mathf.Log10( ( float ) posNum ) );
			var digitsRounded = digitsOfNum - requiredDigits;
			
			if( digitsRounded <= 0 ) {
				return num;
			}
			
			var divisor = ( int ) Mathf.Pow( 10, digitsRounded );
			var rounded = num / divisor * divisor;
			return rounded;
		}

		public static int Combinations( int fromN, int choosingR ) {
			long choosingNumerator = 1;
			long choosingDenominator = 1;

			// Builds n(n-1)...(n-r+1) and r! in longs and divides once at the end, so C(5, 2) is
			// 20 / 2 = 10 and r = 0 gives 1. Both products grow quickly, so a large r can exceed
			// long's range before the division.
			for( int i = 0; i < choosingR; i++ ) {
				choosingNumerator *= ( fromN - i );
				choosingDenominator *= ( choosingR - i );
			}

			return ( int ) ( choosingNumerator / choosingDenominator );
		}

		/// <summary>
		/// Returns 1 for x &lt;= 0; from 13! upward the result no longer fits in an int.
		/// </summary>
		public static int Factorial( int x ) {
			int factorial = 1;
			for( int i = x; i >= 1; i-- ) {
				factorial *= i;
			}
			return factorial;
		}

		/// <summary>
		/// Computes e^-lambda * lambda^x / x! incrementally, multiplying by lambda / k at each
		/// step, so neither x! nor lambda^x is formed alone. For x = 2 and lambda = 1 the result is
		/// e^-1 * 1/2 ≈ 0.184. A negative x has probability 0.
		/// </summary>
		public static float PoissonProbabilityForOutcome( int x, float lambda ) {
			float probability = 0.0f;
			if( x >= 0 ) {
				probability = Mathf.Exp( -1.0f * lambda );
				for( int k = 1; k <= x; k++ ) {
					probability *= lambda / k;
				}
			}
			return probability;
		}

		public static int Wrap( int value, int min, int max ) {
			var value_min = value - min;
			var range = max - min;
			// Integer wrap into [min, max) with the same negative-remainder fix as the floating
			// versions: Wrap(-3, 0, 5) gives -3, then 2. When max == min the % throws
			// DivideByZeroException.
			var wrapped = value_min % range;
			if( wrapped < 0 ) {
				wrapped += range; 
			}
			return min + wrapped;
		}

		/// <summary>
		/// On a tie, the long and ulong Min and Max return lhs.
		/// </summary>
		public static long Min( long lhs, long rhs ) {
			return lhs <= rhs ? lhs : rhs;
		}

		public static long Max( long lhs, long rhs ) {
			return lhs >= rhs ? lhs : rhs;
		}

		public static ulong Min( ulong lhs, ulong rhs ) {
			return lhs <= rhs ? lhs : rhs;
		}

		public static ulong Max( ulong lhs, ulong rhs ) {
			return lhs >= rhs ? lhs : rhs;
		}

		public static Vector2 MoveTowards( Vector2 value, Vector2 target, float maxOffsetLen ) {
			var offset = target - value;
			var sqrMagnitude = offset.sqrMagnitude;
			// Comparing squared lengths avoids a square root. An offset longer than maxOffsetLen
			// is rescaled to that length, so the step never overshoots; within reach it lands
			// exactly on target.
			if( sqrMagnitude > maxOffsetLen * maxOffsetLen ) {
				offset = maxOffsetLen * offset.normalized;
			}
			return value + offset;
		}

		public static Vector2 Vector2FromString( string stringValue ) {
			// Accepts forms such as "(1.5, -2)" or "{1.5,-2}", with either bracket kind at each
			// end. A string that does not match leaves both groups empty, and float.Parse then
			// throws FormatException. The invariant culture makes '.' the decimal separator.
			var match = System.Text.RegularExpressions.Regex.Match( stringValue, @"^[\(\{]([0-9\.\-eE]+),\s*([0-9\.\-eE]+)[\)\}]$" );
			var xString = match.Groups[ 1 ].Value;
			var yString = match.Groups[ 2 ].Value;

			float x = float.Parse( xString, System.Globalization.CultureInfo.InvariantCulture );
			float y = float.Parse( yString, System.Globalization.CultureInfo.InvariantCulture );

			return new Vector2( x, y );
		}

		/// <summary>
		/// Uses the same pattern and culture-invariant parsing as Vector2FromString.
		/// </summary>
		public static Vector2 Vector2FromiOSString( string stringValue ) {
			var match = System.Text.RegularExpressions.Regex.Match( stringValue, @"^[\(\{]([0-9\.\-eE]+),\s*([0-9\.\-eE]+)[\)\}]$" );
			var xString = match.Groups[ 1 ].Value;
			var yString = match.Groups[ 2 ].Value;
			
			float x = float.Parse( xString, System.Globalization.CultureInfo.InvariantCulture );
			float y = float.Parse( yString, System.Globalization.CultureInfo.InvariantCulture );
			
			return new Vector2( x, y );
		}

		/// <summary>
		/// Explicit layout puts both fields at offset 0, so they share the same eight bytes, and
		/// writing one then reading the other reinterprets the bits.
		/// </summary>
		[StructLayout( LayoutKind.Explicit )]
		struct DoubleLongUnion {
			[FieldOffset( 0 )]
			public long l;
			[FieldOffset( 0 )]
			public double d;
		};
        	
		/// <summary>
		/// The four-byte counterpart used by the float NextAfter.
		/// </summary>
		[StructLayout( LayoutKind.Explicit )]
		struct FloatIntUnion {
			[FieldOffset( 0 )]
			public int		i;
			
			[FieldOffset( 0 )]
			public float	f;
		};
	}
}
