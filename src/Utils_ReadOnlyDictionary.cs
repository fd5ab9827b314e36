/*
 * A read-only view over another dictionary. Reads, lookups, counts and enumeration go straight to
 * the source, so later changes to the source show through. Every mutating member is implemented
 * explicitly and throws NotSupportedException. Keys and Values return snapshots copied into
 * read-only collections at the time of the call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
 
public static partial class Utils {
	public sealed class ReadOnlyDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
		public ReadOnlyDictionary(IDictionary<TKey, TValue> source) {
			// Stores the reference as given; a null source makes every later read throw.
			_dictionary = source;
		}
 
		IDictionary<TKey, TValue> _dictionary;
 
		#region IDictionary<TKey,TValue> Members
		void IDictionary<TKey, TValue>.Add(TKey key, TValue value) {
			throw new NotSupportedException();
		}
 
		public bool ContainsKey(TKey key) {
			return _dictionary.ContainsKey(key);
		}
 
		public bool TryGetValue(TKey key, out TValue value) {
			return _dictionary.TryGetValue(key, out value);
		}

		public TValue this[TKey key] {
			get {
				return _dictionary[key];
			}
		}

		/// <summary>
		/// The public indexer has only a getter. This explicit interface indexer supplies the
		/// throwing setter, so writing through an IDictionary reference fails at run time rather
		/// than at compile time.
		/// </summary>
		TValue IDictionary<TKey, TValue>.this[TKey key] {
			get {
				return this[key];
			}
			set {
				throw new NotSupportedException();
			}
		}
 
		public ICollection<TKey> Keys {
			get {
				// Copies the keys into a new list on every access, so the caller can enumerate
				// while the source changes, at the cost of an allocation each time.
				return new ReadOnlyCollection<TKey>(new List< TKey >( _dictionary.Keys ));
			}
		}
 
		public ICollection<TValue> Values {
			get {
				return new ReadOnlyCollection<TValue>(new List< TValue >( _dictionary.Values));
			}
		}
		#endregion
 
		#region IDictionary<TKey,TValue> Members
		bool IDictionary<TKey, TValue>.Remove(TKey key) {
			throw new NotSupportedException();
		}
 
		#endregion
 
		#region ICollection<KeyValuePair<TKey,TValue>> Members
		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) {
			throw new NotSupportedException();
		}
 
		void ICollection<KeyValuePair<TKey, TValue>>.Clear() {
			throw new NotSupportedException();
		}
 
		public bool Contains(KeyValuePair<TKey, TValue> item) {
			return _dictionary.Contains(item);
		}
 
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			_dictionary.CopyTo(array, arrayIndex);
		}

		public int Count {
			get { return _dictionary.Count; }
		}
 
		public bool IsReadOnly {
			get { return true; }
		}
 
		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) {
			throw new NotSupportedException();
		}
		#endregion
 
		#region IEnumerable<KeyValuePair<TKey,TValue>> Members
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			// The iterator is lazy, so modifying the source during enumeration fails as the
			// source's own enumerator does.
			foreach (var item in _dictionary) {
				yield return item;
			}
		}
		#endregion
 
		#region IEnumerable Members
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion
	}
}
