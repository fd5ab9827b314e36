/*
 * Mouse queries built on UI raycasts from the current pointer position. mouseTargetObject returns
 * the first hit, or null when there is no EventSystem or no hit. The IsMouseOver checks look for
 * any hit whose GameObject sits on a named layer. IsMouseOnScreen tests the pointer against the
 * screen rectangle.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;

public static partial class Utils {
	public static partial class Input {
		public static UnityEngine.GameObject mouseTargetObject {
			get { 
				var raycastResults = Utils.UI.RaycastFromScreenPos( UnityEngine.Input.mousePosition );
				if( raycastResults != null && raycastResults.Count > 0 ) {
					var gameObject = raycastResults[ 0 ].gameObject;
					return gameObject;
				}
				return null;
			}
		}

		public static bool IsMouseOverUI() {
			return IsMouseOverUILayer( "UI" );
		}

		public static bool IsMouseOverWorldUI() {
			return IsMouseOverUILayer( "World UI" );
		}

		public static bool IsMouseOverOverlayUI() {
			return IsMouseOverUILayer( "Overlay UI" );
		}

		public static bool IsMouseOverUILayer( string layerName ) {
			// Hmm.. feels weird putting this here.. but I guess it's convenient
			if( Opencoding.Console.DebugConsole.IsVisible ) {
				return true;
			}

			var raycastResults = Utils.UI.RaycastFromScreenPos( UnityEngine.Input.mousePosition );
			if( raycastResults == null ) {
				return false;
			}
			
			// NameToLayer returns -1 for an unknown layer name, and no GameObject's layer equals
			// that, so the result stays false.
			var layerIndex = LayerMask.NameToLayer( layerName );
			var result = false;
			foreach( var raycast_result in raycastResults ) {
				if( raycast_result.gameObject.layer == layerIndex ) {
					result = true;
					break;
				}
			}

			return result;
		}

		public static bool IsMouseOnScreen() {
			return Utils.Input.IsScreenPosOnScreen( UnityEngine.Input.mousePosition ); 
		}

		public static bool IsScreenPosOnScreen( Vector2 screenPos ) {
			// Rect.Contains includes the minimum edges but excludes the maximum ones, so an x
			// equal to Screen.width counts as off-screen.
			var rect = new Rect( 0, 0, Screen.width, Screen.height );
			return rect.Contains( screenPos ); 
		}
	}
}
