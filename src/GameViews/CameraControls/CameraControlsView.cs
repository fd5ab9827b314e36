/*
 * Turns the zoom and focus buttons into camera actions by raising "Zoom" events through
 * DynamicEvent and calling the globe controls. A press stores its unscaled start time. While a
 * button is held, each view update raises a zoom step whose speed ramps up with hold time. A
 * release within maxHoldTimeForClick also raises one fixed-size step. Zoom in and focus are only
 * enabled while the globe camera has no target object. Any change of the shown state clears both
 * pressed times.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Game;


namespace GameViews.CameraControls {
public class CameraControlsView : ShowHideViewUsingAnimatorBase, ICameraControlsView {

	//	constants
	const float kInvalidZoomButtonPressedTime = System.Single.MinValue;


	//	properties
	public float zoomClickOffset = 1;
	public float initialHeldZoomSpeed = 1;
	public float finalHeldZoomSpeed = 5;
	public float buttonFadeSpeed = 1;
	/// <summary>
	/// Seconds of unscaled time; a release at or under this counts as a click.
	/// </summary>
	public float maxHoldTimeForClick = 0.2f;


	//	static properties
	static GlobeControls globeControls { get { return Game.Static.globeControls; } }
	static IGame game { get { return Game.Static.game; } }
	static GlobeCameraControls globeCameraControls { get { return Game.Static.globeCameraControls; } }

	/// <summary>
	/// One-shot flag, cleared by the next OnFullyShownBegin after it resets the animation speed to
	/// 1.
	/// </summary>
	public bool resetSpeedOnFullyShown { get; set; }


	//	private
	Button zoomInButton;
	Button zoomOutButton;
	Button focusOnPlayerButton;

	/// <summary>
	/// Holds the Time.unscaledTime of the current press, or the sentinel when the button is not
	/// held.
	/// </summary>
	float _zoomInPressedTime = kInvalidZoomButtonPressedTime;
	float _zoomOutPressedTime = kInvalidZoomButtonPressedTime;

	/// <summary>
	/// Walks the child hierarchy canvas, view, panel container, panel; the Animator on the view
	/// object drives show and hide.
	/// </summary>
	void Awake() {
		GameObject canvasObj = gameObject.FindChildWithName( "CameraControlsViewCanvas" );
		GameObject viewObj = canvasObj.FindChildWithName( "CameraControlsView" );

		showHideAnimator = viewObj.GetComponent<Animator>();

		GameObject panelContainerObj = viewObj.FindChildWithName( "CameraControlsPanelContainer" );
		GameObject panelObj = panelContainerObj.FindChildWithName( "CameraControlsPanel" );

		zoomInButton = panelObj.FindChildWithName( "Zoom In Button" ).GetComponent<Button>();
		zoomOutButton = panelObj.FindChildWithName( "Zoom Out Button" ).GetComponent<Button>();
		focusOnPlayerButton = panelObj.FindChildWithName( "Focus On Player Button" ).GetComponent<Button>();
	}


	/// <summary>
	/// Stays true from press to release, so a quick click also produces a few per-frame held steps
	/// before its click step.
	/// </summary>
	bool isZoomInHeld { get { return _zoomInPressedTime != kInvalidZoomButtonPressedTime; } }

	public void ZoomInPressed() {
		if ( !canZoomIn ) { return; }

		_zoomInPressedTime = Time.unscaledTime;
	}

	/// <summary>
	/// Example: pressed at 10.00 and released at 10.15 gives 0.15, which is at most 0.2, so
	/// +zoomClickOffset is raised. With no recorded press, subtracting the sentinel gives a huge
	/// value, so nothing is raised. The time is reset even when zoom in is disabled, so a press
	/// never stays latched.
	/// </summary>
	public void ZoomInReleased() {
		if ( canZoomIn ) {
			var pressedTime = Time.unscaledTime - _zoomInPressedTime;
			if ( pressedTime <= maxHoldTimeForClick ) {
				DynamicEvent.Raise(
					"Zoom",
					new Dictionary<string, object> {
						{ "zoom", zoomClickOffset }
					}
				);
			}
		}

		_zoomInPressedTime = kInvalidZoomButtonPressedTime;
	}


	bool isZoomOutHeld { get { return _zoomOutPressedTime != kInvalidZoomButtonPressedTime; } }

	public void ZoomOutPressed() {
		if ( !canZoomOut ) { return; }

		_zoomOutPressedTime = Time.unscaledTime;
	}

	/// <summary>
	/// Mirror of ZoomInReleased, raising the negative click offset.
	/// </summary>
	public void ZoomOutReleased() {
		if ( canZoomOut ) {
			var pressedTime = Time.unscaledTime - _zoomOutPressedTime;
			if ( pressedTime <= maxHoldTimeForClick ) {
				DynamicEvent.Raise(
					"Zoom",
					new Dictionary<string, object> {
						{ "zoom", -zoomClickOffset }
					}
				);
			}
		}

		_zoomOutPressedTime = kInvalidZoomButtonPressedTime;
	}


	public void FocusOnPlayer() {
		if ( !canFocusOnPlayer ) { return; }

		globeControls.FocusOnPlayer();
	}


	/// <summary>
	/// Zoom in shares the focus rule; zoom out is never disabled.
	/// </summary>
	bool canZoomIn => canFocusOnPlayer;
	bool canZoomOut => true;
	bool canFocusOnPlayer => globeCameraControls.targetObject == null;


	/// <summary>
	/// Held steps are speed times unscaledDeltaTime, so the zoom rate per second does not depend on
	/// frame rate or timeScale.
	/// </summary>
	protected override void OnViewUpdate() {
		zoomInButton.interactable = canZoomIn;
		zoomOutButton.interactable = canZoomOut;
		focusOnPlayerButton.interactable = canFocusOnPlayer;

		if ( isZoomInHeld ) {
			var zoomSpeed = PressedTimeToZoomSpeed( _zoomInPressedTime );
			DynamicEvent.Raise(
				"Zoom",
				new Dictionary<string, object> {
					{ "zoom", zoomSpeed * Time.unscaledDeltaTime }
				}
			);
		}

		if ( isZoomOutHeld ) {
			var zoomSpeed = PressedTimeToZoomSpeed( _zoomOutPressedTime );
			DynamicEvent.Raise(
				"Zoom",
				new Dictionary<string, object> {
					{ "zoom", -zoomSpeed * Time.unscaledDeltaTime }
				}
			);
		}
	}


	/// <summary>
	/// Mathf.Lerp clamps its factor to 0..1, so speed ramps over the first second of holding and
	/// then stays at the final value. Example: with 1 and 5, a 0.5 s hold gives 3.
	/// </summary>
	float PressedTimeToZoomSpeed( float pressedTime ) {
		var elapsedTime = Mathf.Max( Time.unscaledTime - pressedTime, 0 );
		return Mathf.Lerp( initialHeldZoomSpeed, finalHeldZoomSpeed, elapsedTime );
	}


	/// <summary>
	/// Clears held presses so a release missed during show or hide cannot leave zoom running.
	/// </summary>
	protected override void OnShownValueChanged() {
		base.OnShownValueChanged();

		_zoomInPressedTime = kInvalidZoomButtonPressedTime;
		_zoomOutPressedTime = kInvalidZoomButtonPressedTime;
	}


	/// <summary>
	/// The speed reset happens before the base call runs.
	/// </summary>
	protected override void OnFullyShownBegin() {
		if ( resetSpeedOnFullyShown ) {
			speed = 1;
			resetSpeedOnFullyShown = false;
		}

		base.OnFullyShownBegin();
	}
}
}
