/*
 * Sizes the story panel vertically to fit its scroll contents, capped at maximumHeight, animating
 * the change through an AnimatableRect on the same object. AnimateExpansion or SizeToFit sets a
 * pending flag and marks the panel for a layout rebuild; Unity's layout system then calls
 * SetLayoutVertical, which applies the new height once no animation is running and clears the
 * flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryViewPanelLayoutSelfController : MonoBehaviour, ILayoutSelfController
{
    public float maximumHeight = 450;

    protected RectTransform _scrollOuterRect;
    protected RectTransform _scrollContentsRect;

    protected float _animationDuration = 0f;
    bool _needsLayout = false;

    void Start()
    {
        GameObject scrollOuterObj = gameObject.FindChildWithName("ScrollView");
        _scrollOuterRect = scrollOuterObj.transform as RectTransform;
        _scrollContentsRect = scrollOuterObj
            .FindChildWithName("ScrollContents").transform as RectTransform;
    }

    public void AnimateExpansion(float animationDuration)
    {
        _animationDuration = animationDuration;
        SizeToFit();
    }

    public void SizeToFit()
    {
        _needsLayout = true;
        LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
    }

    /// <summary>
    /// Contents min height capped at maximumHeight: 600 gives 450, and empty contents give 0.
    /// </summary>
    public float ScrollViewTargetHeight()
    {
        float contentsHeight = LayoutUtility.GetMinHeight(_scrollContentsRect);
        if (contentsHeight > 0)
        {
            float scrollViewHeight = contentsHeight;
            if (scrollViewHeight > maximumHeight)
            {
                scrollViewHeight = maximumHeight;
            }
            return scrollViewHeight;
        }
        return 0;
    }

    public void SetLayoutHorizontal()
    {
    }

    public void SetLayoutVertical()
    {
        if (!_needsLayout)
        {
            return;
        }

        var animatable = GetComponent<AnimatableRect>();
        // Returns with _needsLayout still set, so a later rebuild applies the pending size.
        if (animatable.animating)
        {
            // Next animation is still running, so wait until that's done!
            return;
        }

        float scrollViewHeight = ScrollViewTargetHeight();
        if (scrollViewHeight <= 0)
        {
            return;
        }

        // Panel height chosen so its ScrollView child ends up exactly scrollViewHeight tall.
        float panelHeight = _scrollOuterRect.SizeOfParentToFitSize(scrollViewHeight, RectTransform.Axis.Vertical);
        animatable.Animate(_animationDuration, delegate () {
            (this.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, panelHeight);
        }, null);

        _needsLayout = false;
        // Resetting the duration makes later SizeToFit calls without AnimateExpansion use a
        // duration of 0.
        _animationDuration = 0f;
    }
}
