/*
 * Forwards its click to the owning DepartureView's close handler.
 */
using UnityEngine;

namespace GameViews.Departure.SubViews
{
	public class DoubleChevron : MonoBehaviour {

		public DepartureView departureView;

		public void OnClicked ()
		{
			departureView.OnCloseButtonClicked();
		}
	}
}
