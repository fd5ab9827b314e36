/*
 * UI raycasts through the current EventSystem. RaycastFromScreenPos returns every hit at a screen
 * point in the order RaycastAll sorts them, or null when there is no EventSystem.
 * GetTargetObjectForScreenPos returns the first hit's GameObject, or null.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

public static partial class Utils {
	public static partial class UI {
		public static IList< RaycastResult > RaycastFromScreenPos( Vector2 screenPos ) {
			if( EventSystem.current == null ) {
				return null;
			}

			var pointerEventData = new PointerEventData( EventSystem.current );
			pointerEventData.position = screenPos;

			var raycastResults = new List< RaycastResult >();
			EventSystem.current.RaycastAll( pointerEventData, raycastResults );
			return raycastResults;
		}

		public static UnityEngine.GameObject GetTargetObjectForScreenPos( Vector2 screenPos ) {
			var raycastResults = RaycastFromScreenPos( screenPos );
			if( raycastResults.IsNullOrEmpty() ) {
				return null;
			}
			return raycastResults[ 0 ].gameObject;
		}
	}
}
