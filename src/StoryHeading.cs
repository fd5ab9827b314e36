/// <summary>
/// Holds a heading's text together with the name of the style to show it in.
/// </summary>
public class StoryHeading {
	public string text;
	public string styleName;

	public StoryHeading(string text, string styleName) {
		this.text = text;
		this.styleName = styleName;
	}
}
