/*
 * Forwards its click to the owning DepartureView's departure handler.
 */
using UnityEngine;

namespace GameViews.Departure.SubViews
{
	public class GoButton : MonoBehaviour
	{
		public DepartureView departureView;

		public void OnClicked ()
		{
			departureView.OnGoButtonClicked ();
		}
	}
}
