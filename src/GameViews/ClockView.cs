/*
 * Show/hide view for the clock, animated by the Animator on the "Clock" child, optionally shown at
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;
using GameData;
using Game.Player;


namespace GameViews {
public class ClockView : ShowHideViewUsingAnimatorBase {

	//	properties
	public bool autoShowOnStartup = false;
	public Button button;


	//	static properties
	static IPlayer player { get { return Game.Static.player; } }

	public IMoney   money { get { return GameData.Static.money; } }
	public IClock   clock { get { return mutableClock; } }
	public IMutableClock mutableClock { get { return GameData.Static.clock; } }


	void Awake() {
		GameObject canvasObj = gameObject.FindChildWithName( "Clock Canvas" );
		GameObject clockObj = canvasObj.FindChildWithName( "Clock" );
		showHideAnimator = clockObj.GetComponent<Animator>();
	}


	/// <summary>
	/// Shows only if not already shown, so an earlier show is left alone.
	/// </summary>
	void Start() {
		if ( autoShowOnStartup && !isShown ) {
			isShown = true;
		}
	}


	protected override void OnViewUpdate() {
		if ( player != null ) {
			// The skip button tracks canSkipHour each update; with no player its state is left
			// unchanged.
			button.interactable = player.canSkipHour;
		}

		base.OnViewUpdate();
	}
}
}
