using System.Collections.Generic;

/// <summary>
/// Regular expressions for values often checked, by name.
/// </summary>
public static class RegexHelper {
	public enum CommonRegexPattern {
		URL,
	}

	public static readonly IDictionary<CommonRegexPattern, string> commonRegexPatterns = new Dictionary<CommonRegexPattern, string> {
		{ CommonRegexPattern.URL, @"^https?://[^\s/$.?#][^\s]*$" },
	};
}
