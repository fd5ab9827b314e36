/*
 * Animated camera controls with press and release calls per zoom direction, and player focus.
 */
namespace GameViews.CameraControls
{
	public interface ICameraControlsView : IShowHideViewUsingAnimatorBase {
		void ZoomInPressed();
		void ZoomInReleased();
		void ZoomOutPressed();
		void ZoomOutReleased();
		void FocusOnPlayer();

		bool resetSpeedOnFullyShown {
			get;
			set;
		}
	}
}
