// Stand-in for the Unity engine's CanvasScaler (UnityEngine.UI): sets its root canvas's scale factor from the screen size each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class CanvasScaler : UIBehaviour {
		public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
		public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

		public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
		public float scaleFactor { get; set; } = 1f;
		public Vector2 referenceResolution { get; set; } = new Vector2( 800f, 600f );
		public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
		public float matchWidthOrHeight { get; set; }

		protected override void OnEnable() {
			base.OnEnable();
			Handle();
		}

		protected virtual void Update() {
			Handle();
		}

		// Scaling with the screen size blends the width and height ratios on a log scale; no screen
		// reports a physical size here, so that mode keeps scaleFactor like constant pixel size.
		protected virtual void Handle() {
			var canvas = GetComponent<Canvas>();
			if( canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace ) {
				return;
			}
			float scale = scaleFactor;
			if( uiScaleMode == ScaleMode.ScaleWithScreenSize ) {
				float byWidth = Screen.width / referenceResolution.x;
				float byHeight = Screen.height / referenceResolution.y;
				switch( screenMatchMode ) {
					case ScreenMatchMode.Expand: scale = Mathf.Min( byWidth, byHeight ); break;
					case ScreenMatchMode.Shrink: scale = Mathf.Max( byWidth, byHeight ); break;
					default:
						float log = Mathf.Lerp( (float)System.Math.Log( byWidth, 2 ), (float)System.Math.Log( byHeight, 2 ), matchWidthOrHeight );
						scale = Mathf.Pow( 2f, log );
						break;
				}
			}
			canvas.scaleFactor = scale;
		}
	}
}
