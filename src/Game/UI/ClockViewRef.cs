using UnityEngine;

namespace Game.UI {

	/// <summary>
	/// Lets the clock view be found from a root object by name.
	/// </summary>
	public class ClockViewRef : MonoBehaviour {
		public GameViews.ClockView clockView;
	}
}
