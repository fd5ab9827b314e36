/*
 * A seeded random number layer. IGenerator supplies raw 32-bit values, and Impl.Random wraps any
 * generator to derive longs, ulongs, ints, bytes, floats, doubles and bools from them. Generators
 * provides a fixed-value generator and a Mersenne Twister. The static Random methods all draw from
 * one global generator seeded from a fixed string, so its sequence repeats from run to run. Signed
 * ranges are shifted into unsigned space by adding the type's minimum, which preserves order.
 */
using System;
using System.Linq;

public static partial class Utils {
	public static partial class Random {
		public static class String {
			// Re-order theString based on the generator passed in
			public static string ReorderString( string origString, IRandom generator ) {
				var theChars = origString.ToCharArray();
				// Shuffles from the end: each position b swaps with an index drawn from [0, b], so
				// "abc" becomes one of six orders, and the same generator state always gives the
				// same order.
				for( int b = theChars.Length - 1; b >= 1; b-- ) {
					int swapIndex = generator.NextInt( 0, b + 1 );
					var charVal = theChars[ swapIndex ];
					theChars[ swapIndex ] = theChars[ b ];
					theChars[ b ] = charVal;
				}

				return new string( theChars );
			}
		}

		public interface IGenerator {
			uint NextUint();
		}

		public interface IRandom : IGenerator {
			long NextLong( long max );
			long NextLong( long min, long max );
			long NextLong();

			ulong NextULong( ulong max );
			ulong NextULong( ulong min, ulong max );
			ulong NextULong();

			uint NextUint( uint max );
			uint NextUint( uint min, uint max );
			
			int NextInt();
			int NextInt( int max );
			int NextInt( int min, int max );

			byte NextByte();
			void NextBytes( byte[] buffer );
			
			float NextFloat();
			float NextFloat( float min, float max );
			double NextDouble();
			double NextDouble( double min, double max );
			
			bool NextBool();
		}

		public static uint GenerateRandomSeed() {
			var random = new System.Random();
			// next() returns a non-negative int, so the cast seed never has its top bit set.
			return ( uint ) random.Next();
		}

		public static class Impl {
			// ULONG space covers a lot more than long space, +ve AND -ve
			// It totals 2^64 values
			// LONG  space only covers 2^63 +ve AND 2^63 -ve
			// UINT  space    covers 2^32 +ve
			// INT   space    covers 2^31 +ve AND 2^31 -ve
			//
			// Hence we need an offset when comparing long to ulong
			public static long ULongToLongWithOffset( ulong value ) {
				// Adding long.MinValue flips the top bit: ulong 0 maps to long.MinValue and
				// ulong.MaxValue to long.MaxValue, so order is preserved.
				return unchecked( ( long ) value + long.MinValue );
			}
			
			public static ulong LongToULongWithOffset( long value ) {
				// The inverse of ULongToLongWithOffset: long.MinValue maps to 0 and long.MaxValue
				// to ulong.MaxValue.
				return unchecked( ( ulong ) ( value - long.MinValue ) );
			}
			
			public static int UintToIntWithOffset( uint value ) {
				return unchecked( ( int ) value + int.MinValue );
			}
			
			public static uint IntToUintWithOffset( int value ) {
				// The same shift in 32 bits: int -1 maps to uint 2147483647 and int 0 to
				// 2147483648.
				return unchecked( ( uint ) ( value - int.MinValue ) );
			}

			public static double UintToDoubleInRange( uint value ) {
				// Multiplying by a factor just under 1/uint.MaxValue maps 0 to 0 and uint.MaxValue
				// to just below 1. Any rounding that still reaches 1 is folded to 0.
				var val = value * uintToDoubleMultiplier;
				val = ( val < 1 ) ? val : 0;
				return val;
			}

			public static double UintToDoubleInRange( uint value, double min, double max ) {
				// Scale the uint range [ 0, uint.MaxValue ] into [ min, max ), nudging the step
				// down with nextAfter so the top value stays below max
				var range   = max - min;
				// With min 2 and max 4, an input of 0 gives 2 and an input of uint.MaxValue gives
				// 2 plus just under 2, which stays below 4.
				var dRange  = Maths.NextAfter( range / uint.MaxValue, 0.0 );
				var uRandom = min + value * dRange;
				uRandom     = Maths.Clamp( uRandom, min, max );

				// In case of calculation errors it may still end out of range.
				uRandom     = ( uRandom < max ) ? uRandom : min;
				return uRandom;
			}

			//
			// These transform the random values from the range 
			// [ 0, uint.MaxValue ] to [ 0, 1 ). We achieve this by dividing the random
			// values by uint.MaxValue. Then we need to ensure that we nudge the value with
			// nextAfter; otherwise the range will be [ 0, 1 ]
			private static readonly double uintToDoubleMultiplier = Maths.NextAfter( 1.0/(double)uint.MaxValue, 0.0 );

			/// <summary>
			/// A sealed adapter that gives a raw IGenerator the full IRandom surface. Every value
			/// is built from one or more NextUint calls on the wrapped generator, so two instances
			/// over equal generator states produce equal sequences.
			/// </summary>
			public sealed class Random : IRandom {
				public Random( IGenerator generator ) {
					this.generator = generator;
				}
				
				public IGenerator generator { get; private set; }

				#region 64-bit value generation methods
				public long NextLong( long max ) {
					return NextLong( 0, max );
				}
				
				public long NextLong( long min, long max ) {
					// Both bounds are shifted into unsigned space, the draw happens there, and the
					// result is shifted back; ordering is kept, so the long lies in [min, max).
					var umin = LongToULongWithOffset( min );
					var umax = LongToULongWithOffset( max );
					var urnd = NextULong( umin, umax );
					return( ULongToLongWithOffset( urnd ) );
				}

				public long NextLong() {
					// Reinterprets all 64 random bits, so the result can be negative.
					return( ( long ) NextULong() );
				}

				public ulong NextULong( ulong max ) {
					var u32Max = ( ulong ) uint.MaxValue;
					// Draws a high part counting blocks of uint.MaxValue below max, then a low
					// part capped by what remains below max, and adds them. For max 10, rndMax is
					// 0, so the high draw gives 0 and the low draw is NextUint(10), in [0, 9].
					var rndMax = ( uint ) Maths.Min( max / u32Max, u32Max );
					var rndMSU = NextUint( rndMax );
					var rndULL = rndMSU * u32Max;
					var rndLSU = ( uint ) Maths.Min( max - rndULL, u32Max );
					var rndEnd = ( rndLSU > 0 ) ? NextUint( rndLSU ) : 0;
					rndULL     = rndULL + rndEnd;
					return rndULL;
				}
				
				public ulong NextULong( ulong min, ulong max ) {
					var range = max - min;
					// Unsigned subtraction requires min <= max; otherwise the range wraps around
					// to a huge value.
					return NextULong( range ) + min;
				}
				
				public ulong NextULong() {
					var rndMSU = NextUint();
					var rndLSU = NextUint();
					// Concatenates two draws, with the first supplying the high 32 bits.
					var rndULL = ( ( ulong ) rndMSU << 32 ) + rndLSU;
					return rndULL;
				}
				#endregion
				
				#region 32-bit value generation methods
				public uint NextUint() {
					return generator.NextUint();
				}
				
				public uint NextUint( uint max ) {
					var uRandom = NextUint();
					double dRandom = uRandom;
					// Scales the raw draw by max/uint.MaxValue, rounds to the nearest integer, and
					// caps the result at max - 1 so it lies in [0, max). For max 4, a raw
					// uint.MaxValue scales to 4.0, rounds to 4 and is capped to 3.
					var dRange  = max / (double)uint.MaxValue;
					dRandom     = dRandom * dRange;
					var uRange  = ( uint ) System.Math.Round( dRandom );
					uRange      = System.Math.Min( uRange, max - 1 );
					return uRange;
				}
				
				public uint NextUint( uint min, uint max ) {
					// As with the ulong version, min must not exceed max; the result lies in [min,
					// max).
					var range  = max - min;
					return NextUint( range ) + min;
				}
				
				public int NextInt() {
					// Reinterprets the raw 32 bits as a signed value.
					return ( int ) NextUint();
				}
				
				public int NextInt( int max ) {
					return NextInt( 0, max );
				}

				public int NextInt( int min, int max ) {
					// Shifting both bounds keeps their order, so NextInt(-5, 5) draws from the
					// shifted uint span and maps back into [-5, 5).
					var umin = IntToUintWithOffset( min );
					var umax = IntToUintWithOffset( max );
					var urnd = NextUint( umin, umax );
					return UintToIntWithOffset( urnd );
				}
				
				public byte NextByte() {
					// The maximum is exclusive, so 256 allows every byte value from 0 to 255.
					var uint8 = NextUint( 0, 256 );
					return ( byte ) uint8;
				}
				
				public void NextBytes( byte[] buffer ) {
					var length = buffer.Length;
					for( var i = 0; i < length; ++i ) {
						// Each byte costs a full NextUint draw from the generator.
						buffer[ i ] = NextByte();
					}
				}
				#endregion

				#region Floating point value generation methods
				public float NextFloat() {
					// Narrowing to float can round a double just below 1 up to 1.0f, and that is
					// folded back to 0 to keep the range [0, 1).
					var rValue = ( float ) NextDouble();
					rValue     = ( rValue < 1 ) ? rValue : 0;
					return rValue;
				}
				
				public float NextFloat( float min, float max ) {
					var rValue = ( float ) NextDouble( min, max );
					// Float rounding can likewise land exactly on max, and that case returns min.
					rValue = ( rValue < max ) ? rValue : min;
					return rValue;
				}
				
				public double NextDouble() {
					var uVal = NextUint();
					return UintToDoubleInRange( uVal );
				}
				
				public double NextDouble( double min, double max ) {
					var uVal = NextUint();
					return UintToDoubleInRange( uVal, min, max );
				}

				public bool NextBool() {
					// Uses the lowest bit of the raw draw.
					return NextUint() % 2 != 0;
				}
				#endregion
			}
		}

		public static class Generators {
			// This class is used to create a dummy generator that always returns a fixed / specified value
			public class FixedValueGenerator : IGenerator {
				public FixedValueGenerator() {
					outputValue = 0;
				}
				
				public FixedValueGenerator( uint initialValue ) {
					outputValue = initialValue;
				}
				
				public uint outputValue { get; set; }
				public uint NextUint() {
					return outputValue;
				}
			}
			
			/// <summary>
			/// A Mersenne Twister with 624 words of state seeded from one uint. The state is
			/// refilled as a batch every 624 draws, and each output passes through a tempering
			/// step.
			/// </summary>
			public sealed class MersenneTwister : IGenerator {
				public MersenneTwister( uint seed ) {
					InitialiseGenerator( seed );
				}

				public uint NextUint() {
					return ExtractNumber();
				}

				private void InitialiseGenerator( uint seed ) {
					MT[ 0 ] = seed;
					for( uint i = 1; i < kNumStateElements; i++ ) {
						var prev = MT[ i - 1 ];
						// Each state word is derived from the previous one by xor-shift, multiply
						// and adding the index. The int-times-uint product is computed as a long,
						// and the cast keeps its low 32 bits.
						var next = 1812433253 * ( prev ^ ( prev >> 30 ) ) + i;
						MT[ i ] = ( uint ) next;
					}
				}

				private uint ExtractNumber() {
					// index returns to 0 after every 624th draw, so the whole state is regenerated
					// before the first draw and every 624 draws after that.
					if( index == 0 ) {
						GenerateStateNumbers();
					}

					var number = MT[ index ];
					// Tempering applies xor-shifts with fixed masks to spread the word's bits
					// before it is returned; the stored state is left unchanged.
					number ^= ( number >> 11 );
					number ^= ( number << 7 ) & 0x9D2C5680;
					number ^= ( number << 15 ) & 0xEFC60000;
					number ^= ( number >> 18 );

					index = ( index + 1 ) % kNumStateElements;

					return number;
				}

				private void GenerateStateNumbers() {
					for( uint i = 0; i < kNumStateElements; i++ ) {
						// Joins the top bit of this word with the low 31 bits of the next,
						// wrapping past the end of the state.
						var bits = ( MT[ i ] & 0x80000000 )   // bit 31 (32nd bit) of MT[ i ]
									+ ( MT[ ( i + 1 ) % kNumStateElements ] & 0x7fffffff ); // bits 0 - 30 of MT[ i + 1 ]
						
						// Mixes in the word 397 positions ahead, wrapping around. Later words in
						// this pass already see the new values of earlier words.
						MT[ i ] = MT[ ( i + 397 ) % kNumStateElements] ^ ( bits >> 1 );

						if( bits % 2 != 0 ) {
							// An odd joined value also xors in a fixed constant.
							MT[ i ] = MT[ i ] ^ 0x9908b0df;
						}
					}
				}

				private uint[] MT = new uint[ kNumStateElements ];
				private uint index;
				private const uint kNumStateElements = 624;
			}
		}

		public static uint RandomUint() {
			// Every static helper here forwards to globalGenerator and shares its state, so any
			// call advances the sequence for all other callers.
			return globalGenerator.NextUint();
		}

		public static uint RandomUint( uint max ) {
			return globalGenerator.NextUint( max );
		}

		public static uint RandomUint( uint min, uint max ) {
			return globalGenerator.NextUint( min, max );
		}

		public static int RandomInt() {
			return globalGenerator.NextInt();
		}

		public static int RandomInt( int max ) {
			return globalGenerator.NextInt( max );
		}

		public static int RandomInt( int min, int max ) {
			return globalGenerator.NextInt( min, max );
		}

		public static long RandomLong() {
			return globalGenerator.NextLong();
		}

		public static long RandomLong( long max ) {
			return globalGenerator.NextLong( max );
		}

		public static long RandomLong( long min, long max ) {
			return globalGenerator.NextLong( min, max );
		}

		public static ulong RandomULong() {
			return globalGenerator.NextULong();
		}

		public static ulong RandomULong( ulong max ) {
			return globalGenerator.NextULong( max );
		}

		public static ulong RandomULong( ulong min, ulong max ) {
			return globalGenerator.NextULong( min, max );
		}

		public static byte RandomByte() {
			return globalGenerator.NextByte();
		}

		public static void RandomBytes( byte[] buffer ) {
			globalGenerator.NextBytes( buffer );
		}

		public static float RandomFloat() {
			return globalGenerator.NextFloat();	
		}

		public static float RandomFloat( float min, float max ) {
			return globalGenerator.NextFloat( min, max );
		}

		public static double RandomDouble() {
			return globalGenerator.NextDouble();
		}

		public static double RandomDouble( double min, double max ) {
			return globalGenerator.NextDouble( min, max );
		}

		public static bool RandomBool() {
			return globalGenerator.NextBool();
		}

		public static IRandom CreateRandom( IGenerator generator ) {
			// Stores the supplied generator reference, so the caller and the returned IRandom
			// advance the same state.
			return new Impl.Random( generator );
		}

		public static IRandom CreateRandomGenerator() {
			var seed = GenerateRandomSeed();
			// Each call seeds a new twister from GenerateRandomSeed, so separate calls give
			// unrelated sequences.
			return new Impl.Random( new Generators.MersenneTwister( seed ) );
		}
		
		public static IRandom CreateRandomGenerator( uint seed ) {
			return new Impl.Random( new Generators.MersenneTwister( seed ) );
		}
		
		public static IRandom CreateRandomGenerator( string seed ) {
			// String seeds go through StringUtils.Hasher, so the same string always gives the same
			// sequence.
			return CreateRandomGenerator( Utils.StringUtils.Hasher( seed ) );
		}

		public static IRandom globalGenerator {
			get { return _globalGenerator; }
		}

		/// <summary>
		/// Seeding from a fixed string during static initialisation makes the global sequence
		/// identical on every run.
		/// </summary>
		static IRandom _globalGenerator = CreateRandomGenerator( "Crazy Random" );
	}
}
