/*
 * Checks for a vowel against a fixed lowercase list filled by the static constructor. The
 * character is lowercased first, so 'E' matches and 'y' never does.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using U3D.Threading.Tasks;

public static partial class Utils {
	public static partial class Text {
		public static readonly ReadOnlyCollection< char > vowels;

		public static bool CharacterIsAVowel( char character ) {
			return vowels.Contains( System.Char.ToLower( character ) );
		}

		static Text() {
			vowels = new List< char > {
				'a',
				'e',
				'i',
				'o',
				'u'
			}.AsReadOnly();
		}
	}
}
