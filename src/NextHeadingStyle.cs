using System.Collections.Generic;
using Teltedor;
using Newtonsoft.Json.Linq;

// Names the style of the next heading in the story text. The story data gives it as
// { "styleName": "<style>" }.

public class NextHeadingStyle : IStoryCustomContent {

	public NextHeadingStyle() {}

	public NextHeadingStyle(Dictionary<string,object> userDictionary) {
		object styleName;
		if (userDictionary.TryGetValue("styleName", out styleName)) {
			this.styleName = (string)styleName;
		}
	}

	public string styleName { get; private set; }

	/// <summary>
	/// Saves and restores the style name with the story.
	/// </summary>
	public JToken tokenOfData {
		get {
			JObject token = new JObject();
			if (styleName != null) {
				token["styleName"] = styleName;
			}
			return token;
		}
		set {
			styleName = value.ChildAsObject<string>("styleName");
		}
	}
}
