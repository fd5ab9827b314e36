using System.Collections.Generic;

public static class DictionaryExtensions {
	/// <summary>
	/// The value under key, or defaultValue when the key is absent or null (ItemData asks with the
	/// set name of an item in no set).
	/// </summary>
	public static V GetOrDefault< K, V >( this IDictionary< K, V > dictionary, K key, V defaultValue = default( V ) ) {
		V value;
		return key != null && dictionary.TryGetValue( key, out value ) ? value : defaultValue;
	}

	/// <summary>
	/// Copies every entry of source into dictionary, overwriting entries with the same key.
	/// </summary>
	public static void AddEntriesFromDictionary< K, V >( this IDictionary< K, V > dictionary, IDictionary< K, V > source ) {
		foreach( var entry in source ) {
			dictionary[ entry.Key ] = entry.Value;
		}
	}

	/// <summary>
	/// A new dictionary of the entries that are not in baseDictionary or have another value there.
	/// Keys only in baseDictionary are not represented.
	/// </summary>
	public static IDictionary< K, V > DictionaryOfAdditionsFromBase< K, V >( this IDictionary< K, V > dictionary, IDictionary< K, V > baseDictionary ) {
		var additions = new Dictionary< K, V >();
		foreach( var entry in dictionary ) {
			V baseValue;
			if( !baseDictionary.TryGetValue( entry.Key, out baseValue ) || !Equals( baseValue, entry.Value ) ) {
				additions[ entry.Key ] = entry.Value;
			}
		}
		return additions;
	}

	/// <summary>
	/// A read-only view of the dictionary (the project's own type, not System's).
	/// </summary>
	public static Utils.ReadOnlyDictionary< K, V > AsReadOnly< K, V >( this IDictionary< K, V > dictionary ) {
		return new Utils.ReadOnlyDictionary< K, V >( dictionary );
	}
}
