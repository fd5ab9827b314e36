/*
 * Moves its object to the view's local mouse position every frame.
 */
using UnityEngine;
using GameViews.Market;

namespace GameViews.Item {
	public class MoveToMousePosition : MonoBehaviour {
		public MarketAndLuggageView marketAndLuggageView;

		protected virtual void Update() {
			this.transform.localPosition = this.marketAndLuggageView.localWorldMousePosition;
		}
	}
}
