/*
 * A story heading that fades through the base class, using its own Text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Story {
	public class StoryHeadingElement: StoryViewElement {
		protected override void Awake ()
		{
			base.Awake();
			textComponent = GetComponent<Text>();
		}
	}
}
