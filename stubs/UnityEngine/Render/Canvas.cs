// Stand-in for the Unity engine's Canvas, CanvasGroup and RectTransformUtility: root canvases are fitted to the screen and layouts rebuilt when the canvases update.
using UnityEngine.UI;

namespace UnityEngine {
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

	public class Canvas : Behaviour {
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
		public float scaleFactor { get; set; } = 1f;

		public bool isRootCanvas {
			get {
				for( var t = transform.parent; t != null; t = t.parent ) {
					if( t.GetComponent<Canvas>() != null ) {
						return false;
					}
				}
				return true;
			}
		}

		// The screen, or the camera's part of it for a camera-space canvas.
		public Rect pixelRect {
			get {
				if( renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null ) {
					return worldCamera.pixelRect;
				}
				return new Rect( 0f, 0f, Screen.width, Screen.height );
			}
		}

		// Fits the root canvases to the screen and runs the layout rebuilds that are due.
		public static void ForceUpdateCanvases() {
			foreach( Canvas canvas in FindObjectsOfType( typeof( Canvas ) ) ) {
				if( canvas.isActiveAndEnabled && canvas.isRootCanvas ) {
					canvas.FitToScreen();
				}
			}
			LayoutRebuilder.RebuildPending();
		}

		// A screen-space canvas is the screen's size over the scale factor. An overlay sits on the
		// screen's pixels; a camera canvas fills the camera's view planeDistance in front of it.
		void FitToScreen() {
			var rt = transform as RectTransform;
			if( renderMode == RenderMode.WorldSpace || rt == null ) {
				return;
			}
			Rect px = pixelRect;
			var size = new Vector2( px.width / scaleFactor, px.height / scaleFactor );
			rt.anchorMin = Vector2.zero;
			rt.anchorMax = Vector2.zero;
			rt.pivot = new Vector2( 0.5f, 0.5f );
			rt.sizeDelta = size;
			Camera camera = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
			if( camera == null ) {
				rt.position = new Vector3( px.x + px.width * 0.5f, px.y + px.height * 0.5f, 0f );
				rt.rotation = Quaternion.identity;
				rt.localScale = new Vector3( scaleFactor, scaleFactor, scaleFactor );
			} else {
				float viewHeight = camera.orthographic ? 2f * camera.orthographicSize : 2f * planeDistance * Mathf.Tan( camera.fieldOfView * 0.5f * Mathf.Deg2Rad );
				float scale = size.y > 0f ? viewHeight / size.y : 1f;
				rt.position = camera.transform.position + camera.transform.forward * planeDistance;
				rt.rotation = camera.transform.rotation;
				rt.localScale = new Vector3( scale, scale, scale );
			}
		}
	}

	public class CanvasGroup : Behaviour {
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public static class RectTransformUtility {
		// Where the screen point's ray meets the rect's plane, in the rect's local space; an overlay
		// canvas (no camera) takes screen pixels as world units.
		public static bool ScreenPointToLocalPointInRectangle( RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint ) {
			localPoint = Vector2.zero;
			Ray ray = cam != null ? cam.ScreenPointToRay( screenPoint ) : new Ray( new Vector3( screenPoint.x, screenPoint.y, -100f ), Vector3.forward );
			Vector3 normal = rect.rotation * Vector3.back;
			float facing = Vector3.Dot( ray.direction, normal );
			if( Mathf.Abs( facing ) < 1e-6f ) {
				return false;
			}
			float distance = Vector3.Dot( rect.position - ray.origin, normal ) / facing;
			if( distance < 0f ) {
				return false;
			}
			localPoint = rect.InverseTransformPoint( ray.origin + ray.direction * distance );
			return true;
		}
	}
}
