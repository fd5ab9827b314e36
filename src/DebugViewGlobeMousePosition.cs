/*
 * Shows the globe coordinates under the mouse cursor as debug text. It casts a ray from the main
 * camera through the cursor and converts the world hit point.
 */
using static Utils.Debug.Views;
using System;
using UnityEngine;

public class DebugViewGlobeMousePosition : DebugViewTextBase
{

	#region implemented abstract members of DebugViewTextBase

	public override string viewName	{ get { return "GlobeMousePosition"; } }
	protected override string debugText {
		get {
			RaycastHit hit;
			// Empty text is returned when the ray hits no collider.
			if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
			{
				var coords = GlobeMaths.WorldToCoordinates (hit.point);
				// Each axis is rounded to four decimals, so 12.345678 shows as 12.3457.
				return "X: " + Math.Round (coords.x, 4)  + " Y: " + Math.Round (coords.y, 4);
			}
			return String.Empty;
		}
	}

	#endregion

	private static IDebugViewController debugViewController { get { return GameViews.Static.debugViewController; } }
}
