using UnityEngine;

namespace GameViews.Luggage
{
	/// <summary>
	/// A rectangle of the market and luggage screen that knows whether the mouse is over it.
	/// hovering is worked out again in every Update.
	/// </summary>
	public abstract class MarketLuggageViewRectTransformUIBase : MonoBehaviour
	{
		[HideInInspector]
		public RectTransform rectTransform;

		public bool hovering { get; private set; }

		protected virtual void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

		protected virtual void Update()
		{
			hovering = ContainsMousePosition(rectTransform);
		}

		/// <summary>
		/// True while the mouse is inside the rectangle, as seen through the camera of the nearest
		/// canvas above it (none for a canvas drawn straight on the screen).
		/// </summary>
		public static bool ContainsMousePosition(RectTransform rectTransform)
		{
			Canvas canvas = rectTransform.gameObject.GetComponentRecursiveParents<Canvas>();
			Vector2 localMousePosition;

			return RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, canvas.worldCamera, out localMousePosition)
				&& rectTransform.rect.Contains(localMousePosition);
		}
	}
}
