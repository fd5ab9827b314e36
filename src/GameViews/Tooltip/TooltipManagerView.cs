/*
 * Shows a tooltip once the mouse has rested on a TooltipInfo for a set time. Each frame Update
 * finds the TooltipInfo under the cursor. When that target or its text changes, EnterTooltip
 * restarts a hover timer; while it stays the same, Update ticks the timer with unscaled time, and
 * the timer's completion creates the view. Only one view is tracked in hoveredTooltipView, and
 * hiding it clears that reference. The timer subscription exists only while the component is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.Tooltip
{
[RequireComponent(typeof(Canvas))]
public class TooltipManagerView : MonoBehaviour, ITooltipManagerView
{
	public TooltipView tooltipPrefab;

	private Canvas canvas;
	public float tooltipShowHoverTime = 0.2f;
	public float tooltipMouseOffset = 20f;

	private Timer hoverTimer;
	private TooltipInfo hoveredTooltipInfo;

	private TooltipView hoveredTooltipView;

	private void Awake()
	{
		canvas = GetComponentInChildren<Canvas>();
		hoverTimer = new Timer();
	}

	private void OnEnable()
	{
		hoverTimer.OnComplete += HandleOnCompleteHoverTimer;
	}

	private void OnDisable()
	{
		hoverTimer.OnComplete -= HandleOnCompleteHoverTimer;
	}

	/// <summary>
	/// An existing view is hidden before the new one is made, so only one tooltip is tracked at a
	/// time.
	/// </summary>
	private void HandleOnCompleteHoverTimer()
	{
		if(hoveredTooltipView != null)
		{
			HideTooltipView();
		}

		hoveredTooltipView = CreateTooltipView(hoveredTooltipInfo);
	}
	private void Update()
	{
		// Drops the current tooltip when its source was destroyed or deactivated, even if the
		// cursor has not moved off it.
		if(hoveredTooltipInfo == null || !hoveredTooltipInfo.gameObject.activeInHierarchy)
		{
			if(hoveredTooltipView != null)
            {
                ExitTooltip();
            }
		}

		TooltipInfo tooltipInfo = GetHoveredTooltip();
		
		if(tooltipInfo != null && tooltipInfo.isValid)
		{
			// Comparing content as well means a text change on the same TooltipInfo restarts the
			// delay and later rebuilds the view.
			if(tooltipInfo != hoveredTooltipInfo || tooltipInfo.content != hoveredTooltipInfo.content)
			{
				if(hoveredTooltipInfo != null)
				{
					ExitTooltip();
				}
				EnterTooltip(tooltipInfo);
			}
			else
			{
				hoverTimer.Loop(Time.unscaledDeltaTime);
			}
		}
		else if(hoveredTooltipInfo != null)
		{
			ExitTooltip();
		}

		// A left click hides an open tooltip but keeps the hovered target.
		if(Input.GetMouseButtonDown(0) && hoveredTooltipView != null)
		{
			HideTooltipView();
		}

		ClearOldTooltips();
	}

	private void ClearOldTooltips()
	{
		// Destroys every canvas child that is itself inactive.
		for(int i = canvas.transform.childCount - 1; i >= 0; --i)
        {
            if(!canvas.transform.GetChild(i).gameObject.activeSelf)
            {
                Destroy(canvas.transform.GetChild(i).gameObject);
            }
        }
	}

	private TooltipInfo GetHoveredTooltip()
	{
		GameObject obj = Utils.UI.GetTargetObjectForScreenPos(Input.mousePosition);
		if(obj == null)
		{
			return null;
		}

		return obj.GetComponentRecursiveParents<TooltipInfo>();
	}

	private void EnterTooltip(TooltipInfo tooltipInfo)
	{
		hoveredTooltipInfo = tooltipInfo;
		hoverTimer.Set(tooltipShowHoverTime, 1);
		hoverTimer.Start();
	}

	private void ExitTooltip()
	{
		hoveredTooltipInfo = null;
		// With no view yet, stopping the timer cancels a pending show; otherwise the shown view is
		// hidden.
		if(hoveredTooltipView == null)
		{
			hoverTimer.Stop();
		}
		else
		{
			HideTooltipView();
		}
	}

	private void HideTooltipView()
	{
		hoveredTooltipView.Hide();
		hoveredTooltipView = null;
	}

	public TooltipView CreateTooltipView(TooltipInfo tooltipInfo)
	{
		TooltipView newTooltip = (TooltipView)Instantiate(tooltipPrefab);
		newTooltip.transform.SetParent(canvas.transform, false);
		newTooltip.SetTooltipText(tooltipInfo);

		Vector2 localMousePosition = Vector2.zero;

		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(), Input.mousePosition, canvas.worldCamera, out localMousePosition);

		Vector2 normalizedMousePosition = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);

		// Pivot starts at top-left and changes only within 20% of a screen edge. For example, a
		// cursor at 90% of the width gives pivot.x 1, so the tooltip extends leftward, away from
		// that edge.
		Vector2 pivot = new Vector2(0f, 1f);

		if(normalizedMousePosition.x < 0.2f)
		{
			pivot.x = 0f;
		}
		else if(normalizedMousePosition.x > 0.8f)
		{
			pivot.x = 1f;
		}

		if(normalizedMousePosition.y < 0.2f)
		{
			pivot.y = 0f;
		}
		else if(normalizedMousePosition.y > 0.8f)
		{
			pivot.y = 1f;
		}

		// Offsets away from the pivot corner: with pivot (0,1) and offset 20, (0.5,-0.5)*20 places
		// the tooltip 10 units right of and below the cursor.
		newTooltip.transform.localPosition = localMousePosition + (new Vector2(0.5f, 0.5f) - pivot) * tooltipMouseOffset;
        newTooltip.rectTransform.pivot = pivot;

		newTooltip.GetComponent<HorizontalLayoutGroup>().childAlignment = pivot.x == 0 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight;

		return newTooltip;
	}
}
}
