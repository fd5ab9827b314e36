using UnityEngine;

/// <summary>
/// Marks a string field whose value must match a pattern, with the message shown in the
/// inspector when it does not.
/// </summary>
public class RegexAttribute : PropertyAttribute {
	public readonly string pattern;
	public readonly string helpMessage;

	public RegexAttribute( RegexHelper.CommonRegexPattern pattern, string helpMessage ) {
		this.pattern = RegexHelper.commonRegexPatterns[pattern];
		this.helpMessage = helpMessage;
	}
}
