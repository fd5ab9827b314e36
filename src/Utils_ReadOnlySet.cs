/*
 * A read-only ICollection view over another collection. Count, Contains, CopyTo and enumeration
 * pass through to the wrapped collection. Add and Clear silently do nothing, and Remove returns
 * false instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public static partial class Utils {
	public class ReadOnlySet< T > : ICollection< T > {
		public ReadOnlySet( ICollection< T > set ) {
			_set = set;
		}

		public IEnumerator< T > GetEnumerator() {
			foreach( var item in _set ) {
				yield return item;
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}

		public int Count {
			get { return _set.Count; }
		}

		public bool IsReadOnly {
			get { return true; }
		}

		public bool Contains( T item ) {
			return _set.Contains( item );
		}

		public void CopyTo( T[] array, int arrayIndex ) {
			_set.CopyTo( array, arrayIndex );
		}

		public void Add( T item ) {
		}

		public bool Remove( T item ) {
			return false;
		}

		public void Clear() {
		}
		
		ICollection< T > _set;
	}
}
