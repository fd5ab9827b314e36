// Helpers for the trip tests: a click on the globe as the player makes it.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;
using GameViews.Story;

public static class TripRun {
	/// A mouse click on the globe where the point shows on screen, as UserInput reports it.
	public static void ClickOnGlobe( Vector3 worldPosition ) {
		DynamicEvent.Raise( Game.UserInput.Constants.kEvent_UserClickedMouse, new Dictionary<string, object> {
			{ "screenPos", (Vector2)Camera.main.WorldToScreenPoint( worldPosition ) }, { "isUI", false } } );
	}
}
