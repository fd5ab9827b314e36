using GameResources.MapData;
using UnityEngine;

namespace GameViews
{
	/// <summary>
	/// Objects can opt-out from globe zoom control effects by adding this component to their hierarchy.
	/// </summary>
	public class IgnoreGlobeZoomControls : MonoBehaviour
	{
		/// <summary>
		/// Only takes effect while true, so the opt-out can be turned off without removing the
		/// component.
		/// </summary>
		public bool ignoreGlobeZoomControls = true;
	}
}
