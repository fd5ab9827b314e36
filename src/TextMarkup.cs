using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Converts marked-up text into rich text (as used by unity UI Text elements)
/// </summary>
public static class TextMarkup
{
	/// <summary>
	/// Shorthand for a single markup token, e.g. "person"
	/// </summary>
	struct Style
	{
		private string _markupToken;
		private string _parsedPrefix, _parsedPostfix; 
		
		public Style (string markupToken, string parsedPrefix, string parsedPostfix)
		{
			_markupToken = markupToken;
			_parsedPrefix = parsedPrefix;
			_parsedPostfix = parsedPostfix;
		}

		public string markupToken { get { return _markupToken; } }
		public string markupPrefixToken { get { return "<" + markupToken + ">"; } }
		public string markupPostfixToken { get { return "</" + markupToken + ">"; } }
		public string parsedPrefix { get { return _parsedPrefix; } }
		public string parsedPostfix { get { return _parsedPostfix; } }
	}
	
	/// <summary>
	/// Parses with the default styles: p, t and b become colour tags, n becomes red and i becomes
	/// italic.
	/// </summary>
	public static string Parse(string markedUpText)
	{
		return Parse(markedUpText, defaultStyles);
	}

	public static class Tests
	{
		public enum TestForCase {Upper, Lower};

		public static int CountCasedCharactersIn(string text, TestForCase testingForCase)
		{
			int count = 0;
			
			char[] characters = text.ToCharArray();
			
			for (int charIndex = 0; charIndex < characters.Length; charIndex++)
			{
				bool characterIsOfTestingCase = testingForCase == TestForCase.Upper ? Char.IsUpper(characters[charIndex]) : Char.IsLower(characters[charIndex]);
				
				if (characterIsOfTestingCase)
				{
					count ++;
				}
			}
			
			return count;
		}
	}

	/// <summary>
	/// Styles are applied in list order, one style at a time over the whole text, so later styles
	/// see the rich text tags added by earlier ones.
	/// </summary>
	private static readonly IList<Style> defaultStyles = new List<Style>
	{
		new Style("p", "<color=yellow>", "</color>"), //person
		new Style("i", "<i>", "</i>"), //villain
		new Style("n", "<color=red>", "</color>"), //enemy
		new Style("t", "<color=yellow>", "</color>"), //thing
		new Style("b", "<color=white>", "</color>"), //bold
	}.AsReadOnly();

	private static string Parse(string markedUpText, IList<Style> customStyles)
	{
		if (markedUpText != null)
		{	
			// line breaks and spacing/punctuation should be parsed before custom tags -
			// line break tags are added and spacing changed and these should then be ignored during detection
			markedUpText = PunctuationAndSpacing.LineBreaks(markedUpText);
			markedUpText = PunctuationAndSpacing.CorrectSpacingAndPunctuation(markedUpText);
			
			markedUpText = DetectAndDistributeMarkedUpTags(markedUpText, customStyles);
		}

		return markedUpText;
	}

	/// <summary>
	/// Replaces each custom markup tag with the rich text tags of its style,
	/// applied separately to every word inside the tag.
	/// </summary>
	private static string DetectAndDistributeMarkedUpTags(string markedUpText, IList<Style> customStyles)
	{
		foreach (Style currStyle in customStyles)
		{
			int searchIndex = 0;
			
			// Every pass needs a closing tag after the opening one. Without it the search for
			// this style stops and the remaining text is left as it is.
			while (searchIndex < markedUpText.Length && markedUpText.IndexOf(currStyle.markupPrefixToken, searchIndex) > -1)
			{
				int prefixTokenStartingIndex = markedUpText.IndexOf(currStyle.markupPrefixToken, searchIndex);
				int prefixTokenInsideEndCharacterIndex = prefixTokenStartingIndex + currStyle.markupPrefixToken.Length;
				// The closing tag is looked up from searchIndex, not from after the opening tag,
				// so nested tags of the same style pair with the first closing tag found.
				int postfixTokenStartingIndex = markedUpText.IndexOf(currStyle.markupPostfixToken, searchIndex);
				if (postfixTokenStartingIndex < prefixTokenInsideEndCharacterIndex)
				{
					break;
				}
				int postfixTokenOutsideEndCharacterIndex = postfixTokenStartingIndex + currStyle.markupPostfixToken.Length;
				
				searchIndex = postfixTokenOutsideEndCharacterIndex;
				
				//found range for token, so we now pull out the preceeding characters, the characters of the token and the following characters

				//leading characters
				string leadingString = markedUpText.Substring(0, prefixTokenStartingIndex);

				//trailing characters
				string trailingString = markedUpText.Substring(postfixTokenOutsideEndCharacterIndex);

				//characters inside token
				string tokenBackingString = markedUpText.Substring(prefixTokenInsideEndCharacterIndex, postfixTokenStartingIndex - prefixTokenInsideEndCharacterIndex).Trim();

				//apply rich text tags
				
				string[] singleItems = tokenBackingString.Split(new char[]{' '});
				
				string tokenisedString = string.Empty;
				
				for (int subitemIndex = 0; subitemIndex < singleItems.Length; subitemIndex++)
				{
					var curr1SubItem = singleItems[subitemIndex];

					tokenisedString = tokenisedString + currStyle.parsedPrefix + curr1SubItem + currStyle.parsedPostfix;

					if (subitemIndex < singleItems.Length - 1)
					{
						tokenisedString = tokenisedString + " ";
					}
				}
				
				markedUpText = leadingString + tokenisedString + trailingString;
				
				// Searching resumes just past the replaced text, so the new tags are not scanned
				// again for the same style.
				searchIndex = leadingString.Length + tokenisedString.Length; //start search after last token to check for more
			}
		}
		
		return markedUpText;
	}
	
	public static class PunctuationAndSpacing
	{
		private const char kOpenDoubleQuote    = '“';
		private const char kOpenSingleQuote    = '‘';
		private const char kEndDoubleQuote     = '”';
		private const char kEndSingleQuote     = '’';
		private const char kEllipsisCharacter  = '…';
		private const char kStraightQuote = '\'';
		private const char kStraightDoubleQuote = '"';
		private const char kNewlineCharacter = '\n';
		private const char kHyphenCharacter = '-';

		public static string LineBreaks(string inputText)
		{
			// Turns "<br>" into a newline, trims the ends, then collapses each run of newlines and
			// the whitespace after them into a single newline.
			string carriageReturnRemoved = inputText.Replace("<br>", "\n").Trim();
			string newline = Regex.Replace(carriageReturnRemoved, @"(\n\s*)+", "\n");
			return newline;
		}
		
		/// <summary>
		/// Makes one left-to-right pass. It turns straight quotes into curly ones, removes spaces
		/// before closing punctuation and after opening brackets or quotes, collapses runs of
		/// spaces, inserts a missing space after sentence punctuation and turns " - " into " — ".
		/// Text between backticks is copied through unchanged.
		/// </summary>
		public static string CorrectSpacingAndPunctuation(string inputText)
		{
			char[] chars = inputText.ToCharArray();
			
			string output = string.Empty;
			
			// Holds -1 when no run of spaces is pending.
			int spaceStartIndex = -1; //the index of a chain of spaces is detected, the start is marked, the chain is proceessed/"fixed" on reaching the next non-space character
			int copyFromIndex = 0; //marks the start of characters to copy to the output string
			
			bool spaceShouldNeverPrecedeThisCharacter     = false;
			bool spaceShouldAlwaysPrecedeEndQuoteAndSpace = false; //the space may exist after the end space (e.g. in a list or sentence)
			bool singleQuoteSymbolsShouldBeOpenQuote      = true;
			// Double quotes toggle between open and close across the whole text. The first
			// straight double quote becomes an opening quote.
			bool doubleQuoteSymbolsShouldBeOpenQuote      = false;
			
			// Set after one space. A hyphen seen while it is set is remembered, and the next space
			// turns that hyphen into an em dash.
			bool isDetectingDash = false;
			int pendingHyphenIndex = -1; //used to detect a hyphen between spaces and convert it to —

			for (int currIndex = 0; currIndex < chars.Length; currIndex++)
			{
				bool overrideCurrentCharacterToLiteralCharacter = false;
				
				char currChar = chars[currIndex];

				// Literal section: text before the backtick is flushed, everything up to the next
				// backtick is copied verbatim, and pending space and punctuation state is reset.
				// An unmatched backtick copies the rest of the text.
				if (currChar == '`')
				{
					output = output + StringFromCharacterRange(chars, copyFromIndex, currIndex - 1);
					
					int literalStartIndex = currIndex + 1;
					currIndex = literalStartIndex; //skip over grave accent
					
					while (currIndex < chars.Length)
					{
						currChar = chars[currIndex];
						
						if (currChar == '`')
						{
							//currIndex is now index of the second backtick
							break;
						}
						else
						{
							currIndex++;
						}
					}
					
					output = output + StringFromCharacterRange(chars, literalStartIndex, currIndex - 1);
					
					copyFromIndex = currIndex + 1; //skip over grave accent
					spaceStartIndex = -1;
					spaceShouldAlwaysPrecedeEndQuoteAndSpace = false;
					spaceShouldNeverPrecedeThisCharacter = false;
					
					continue;
				}

				//force use of correct single-quote types ("press 'all buttons now'" => "press ‘all buttons now’")
				if (currChar == kStraightDoubleQuote || currChar == kStraightQuote)
				{
					char characterToUse;
					
					if (currChar == kStraightDoubleQuote)
					{
						if (doubleQuoteSymbolsShouldBeOpenQuote)
						{
							doubleQuoteSymbolsShouldBeOpenQuote = false;
							characterToUse = kEndDoubleQuote;
						}
						else
						{
							doubleQuoteSymbolsShouldBeOpenQuote = true;
							characterToUse = kOpenDoubleQuote;
						}
					}
					else
					{
						// A single quote is an opening quote only after a space, a newline, an
						// opening double quote or '(', so apostrophes inside words become closing
						// quotes.
						if (singleQuoteSymbolsShouldBeOpenQuote)
						{
							characterToUse = kOpenSingleQuote;
						}
						else
						{
							characterToUse = kEndSingleQuote;
						}
					}
					
					chars[currIndex] = characterToUse;
					
					currChar = characterToUse;
				}
				else if (currChar == kEndSingleQuote)
				{
					// A typed curly closing quote is treated as an apostrophe, so a space before
					// it is kept.
					overrideCurrentCharacterToLiteralCharacter = true;
				}
				
				if (spaceShouldAlwaysPrecedeEndQuoteAndSpace)
				{
					// After . , ; ! or ? a space is inserted unless the next character is a space,
					// a quote, an ellipsis or closing punctuation. "Hi.There" becomes "Hi. There".
					if (currChar != ' ' && currChar != kEndDoubleQuote && currChar != kEndSingleQuote && currChar != kStraightQuote && currChar != kEllipsisCharacter && currChar != kStraightDoubleQuote && currChar != '.' && currChar != ')' && currChar != '!' && currChar != '?')
					{
						output = output + StringFromCharacterRange(chars, copyFromIndex, currIndex - 1) + " ";
						
						copyFromIndex = currIndex;
						
						spaceShouldAlwaysPrecedeEndQuoteAndSpace = false;
					}
					else if (currChar != kEndDoubleQuote && currChar != kEndSingleQuote && currChar != ' ' && currChar != '?' && currChar != '.' && currChar != '!' && currChar != ',')
					{
						spaceShouldAlwaysPrecedeEndQuoteAndSpace = false;
					}
				}
				
				if (currChar == ' ')
				{
					if (spaceStartIndex == -1)
					{
						spaceStartIndex = currIndex;
					}
					
					spaceShouldAlwaysPrecedeEndQuoteAndSpace = false;
					
					if (isDetectingDash)
					{
						if (pendingHyphenIndex == currIndex-1)
						{
							chars[currIndex-1] = '—';
							pendingHyphenIndex = -1;
						}
						
						isDetectingDash = false;
					}
					else
					{
						isDetectingDash = true;
					}
				}
				else
				{
					// Drops the whole run of spaces when the next character must not follow a
					// space, or when the previous character must not be followed by one. "word ,"
					// becomes "word,".
					if (spaceStartIndex != -1 && ((spaceShouldNeverPrecedeThisCharacter || CharacterShouldNeverFollowSpace(currChar)) && !overrideCurrentCharacterToLiteralCharacter))
					{
						output = output + StringFromCharacterRange(chars, copyFromIndex, spaceStartIndex - 1);
						
						copyFromIndex = currIndex;
						spaceStartIndex = -1;
					}
					else if (spaceStartIndex != -1)
					{
						//otherwise just collapse a chain of spaces into a single space
						int spaceCount = (currIndex - spaceStartIndex);
						// A single space needs no rewrite. For longer runs the first space is kept
						// and the rest are skipped.
						if (spaceCount > 1)
						{
							output = output + StringFromCharacterRange(chars, copyFromIndex, spaceStartIndex);
							copyFromIndex = currIndex;
						}
						
						spaceStartIndex = -1;
					}
				}

				if (currChar != ' ')
				{
					if (isDetectingDash)
					{
						if (currChar == kHyphenCharacter)
						{
							pendingHyphenIndex = currIndex;
						}
						else
						{
							isDetectingDash = false;
						}
					}
					
					spaceShouldNeverPrecedeThisCharacter = false;
				}
				
				// Recomputed for every character, so only the character directly before a single
				// quote decides its direction.
				singleQuoteSymbolsShouldBeOpenQuote = CharacterCanBeFollowedByAnOpenQuote(currChar);

				if (CharacterShouldAlwaysBeFollowedBySpaceOrEndQuote(currChar))
				{
					spaceShouldAlwaysPrecedeEndQuoteAndSpace = true;
				}
				
				if (CharacterShouldNeverBeFollowedBySpace(currChar))
				{
					spaceShouldNeverPrecedeThisCharacter = true;
				}
			}
			
			// The end index is past the array on purpose; StringFromCharacterRange clamps it to
			// the last character.
			output = output + StringFromCharacterRange(chars, copyFromIndex, chars.Length + 1);
			
			return output;
		}
		
		/// <summary>
		/// Both ends are inclusive and the end is clamped to the array. Returns empty when the
		/// range is empty or reversed.
		/// </summary>
		private static string StringFromCharacterRange(char[] characters, int startCharacter, int endCharacter)
		{
			int characterCount = Mathf.Min(endCharacter, characters.Length - 1) - startCharacter + 1;
			
			if (characterCount <= 0)
			{
				return string.Empty;
			}
			
			return new string(characters, startCharacter, characterCount);
		}
		
		private static bool CharacterShouldNeverFollowSpace(char character)
		{
			switch (character)
			{
			case '.':
			case ',':
			case ';':
			case ':':
			case '!':
			case '?':
			case ')':
			case kEndDoubleQuote:
			case kEndSingleQuote:
				return true;
			default:
				return false;
			}
		}
		
		private static bool CharacterShouldNeverBeFollowedBySpace(char character)
		{
			switch (character)
			{
			case kOpenDoubleQuote:
			case kOpenSingleQuote:
			case '(':
				return true;
			default:
				return false;
			}
		}
		
		private static bool CharacterShouldAlwaysBeFollowedBySpaceOrEndQuote(char character)
		{
			switch (character)
			{
			case '.':
			case ',':
			case ';':
			case '!':
			case '?':
				return true;
			default:
				return false;
			}
		}
		
		private static bool CharacterCanBeFollowedByAnOpenQuote(char character)
		{
			switch (character)
			{
			case ' ':
			case kNewlineCharacter:
			case kOpenDoubleQuote:
			case '(':
				return true;
			default:
				return false;
			}
		}
	}
}
