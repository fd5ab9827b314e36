using System;
using System.Collections.Generic;

/// <summary>
/// Views a sequence through a conversion, converting each item as it is reached.
/// </summary>
public static class ConvertEnumerable {
	public static IEnumerable<TOut> Create<TOut, TIn>( IEnumerable<TIn> source, Func<TIn, TOut> convert ) {
		foreach( TIn item in source ) {
			yield return convert( item );
		}
	}
}
