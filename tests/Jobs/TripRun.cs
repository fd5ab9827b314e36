// Helpers for the trip tests: a story played through by clicking its buttons as a reader would.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using GameViews.Story;

public static class TripRun {
	/// Clicks the first choice or the continue button, once each as it appears, until the story view has no
	/// story (within ten minutes of simulated time).
	public static IEnumerator PlayStoryToItsEnd() {
		float end = Time.unscaledTime + 600f;
		var clicked = new HashSet<Button>();
		while( GameViews.Static.storyView.hasStory ) {
			Assert.Less( Time.unscaledTime, end, "the story did not end" );
			var button = Object.FindObjectsOfType<StoryContinueElement>().Select( e => e.GetComponent<Button>() )
				.Concat( Object.FindObjectsOfType<StoryChoiceElement>().Where( e => e.sentenceElement.alpha > 0.8f ).Select( e => e.GetComponent<Button>() ) )
				.FirstOrDefault( b => b != null && clicked.Add( b ) );
			if( button != null ) {
				button.onClick.Invoke();
			}
			yield return null;
		}
	}

	/// A mouse click on the globe where the point shows on screen, as UserInput reports it.
	public static void ClickOnGlobe( Vector3 worldPosition ) {
		DynamicEvent.Raise( Game.UserInput.Constants.kEvent_UserClickedMouse, new Dictionary<string, object> {
			{ "screenPos", (Vector2)Camera.main.WorldToScreenPoint( worldPosition ) }, { "isUI", false } } );
	}
}
