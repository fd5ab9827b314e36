/*
 * A tooltip view that caches its Animator, RectTransform and child Text in Awake. SetTooltipText
 * then stores the info, copies its content into the text and shows the view.
 */
using UnityEngine;
using UnityEngine.UI;
using GameViews;

public class TooltipView : ShowHideViewUsingAnimatorBase
{
	[HideInInspector]
	public RectTransform rectTransform;
    public RectTransform container;
	private Text text;

    public TooltipInfo tooltipInfo;

	private void Awake()
	{
        showHideAnimator = GetComponent<Animator>();
		rectTransform = GetComponent<RectTransform>();
		text = GetComponentInChildren<Text>();
	}

	public void SetTooltipText(TooltipInfo info)
	{
        tooltipInfo = info;
		this.text.text = tooltipInfo.content;
		Show();
	}
}
