/*
 * Holds the lookup table that Utils.BitScan uses, plus assertion helpers whose calls the compiler
 * removes unless a conditional symbol is defined. The Assert overloads all funnel into
 * Assert(bool, string), which throws AssertException when the condition is false. SlowAssert has
 * its own symbol but calls Assert, so it only throws when both symbols are defined at the call
 * sites. Break is conditional, while FatalBreak always pauses the editor and then throws.
 */
using System;
using System.Diagnostics;

public static partial class Utils {
	/// <summary>
	/// BitScan indexes this table with the top five bits of its De Bruijn product, and each entry
	/// is the bit position for that index. The table must keep exactly 32 entries in this order.
	/// </summary>
	static readonly int[] MultiplyDeBruijnBitPosition = 
	{
		0, 1, 28, 2, 29, 14, 24, 3, 30, 22, 20, 15, 25, 17, 4, 8, 
		31, 27, 13, 23, 21, 19, 16, 7, 26, 12, 18, 6, 11, 5, 10, 9
	};

	// The assert methods won't be compiled or run unless the ASSERT_UTILS_ENABLE_ASSERTS 
	// directive is defined.

	[Conditional("ASSERT_UTILS_ENABLE_ASSERTS")]
	public static void Assert( bool condition ) {
		Utils.Assert( condition, "Assert failed" );
	}
	
	[Conditional("ASSERT_UTILS_ENABLE_ASSERTS")]
	public static void Assert( bool condition, string message ) {
		if( condition == false ) {
			var conditionalMessage = ( message ).ToString();
			throw new AssertException( conditionalMessage );
		}
	}

	[Conditional("ASSERT_UTILS_ENABLE_ASSERTS")]
	public static void Assert( Func<bool> condition ) {
		Utils.Assert( condition, "Assert failed" );
	}
	
	[Conditional("ASSERT_UTILS_ENABLE_ASSERTS")]
	public static void Assert( Func<bool> condition, string message ) {
		// The delegate is only invoked inside this method, so when the symbol is undefined the
		// whole call is dropped, including the cost of evaluating the condition.
		Utils.Assert( condition(), message );
	}
	
	[Conditional("ASSERT_UTILS_ENABLE_SLOW_ASSERTS")]
	public static void SlowAssert( bool condition ) {
		Utils.SlowAssert( condition, "Assert failed" );
	}
	
	[Conditional("ASSERT_UTILS_ENABLE_SLOW_ASSERTS")]
	public static void SlowAssert( bool condition, string message ) {
		Utils.Assert( condition, message );
	}

	[Conditional("ASSERT_UTILS_ENABLE_ASSERTS")]
	public static void Break() {
		UnityEngine.Debug.Break();
	}

	public static void FatalBreak() {
		UnityEngine.Debug.Break();
		// This method has no Conditional attribute, so in every build it pauses the editor and
		// then throws.
		throw new FatalBreakException( "Fatal Break Hit!" );
	}

	[Conditional("ASSERT_UTILS_ENABLE_WARNINGS")]
	public static void ConditionalWarning( bool condition, string message ) {
		if( condition == false ) {
            var conditionalMessage = message.ToString();
		}
	}
	
	[Conditional("ASSERT_UTILS_ENABLE_WARNINGS")]
	public static void ConditionalWarning( Func<bool> conditionFunc, string message ) {
	}

	public static bool AreAssertsEnabled() {
		return false;
	}

	public static bool AreWarningsEnabled() {
		return false;
	}

	/// <summary>
	/// Accepts a value only so that a call site can use it; the empty body does nothing with it.
	/// </summary>
	public static void Unused<T>( T unusedValue ) {}

	[Serializable]
	internal class FatalBreakException : Exception {
		public FatalBreakException( string message ) : base( message ) {}
	}

	[Serializable]
	internal class AssertException : Exception {
		public AssertException( string message ) : base( message ) {}
	}
}
