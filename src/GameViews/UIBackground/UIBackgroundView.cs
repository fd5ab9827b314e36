/*
 * Drives a background panel's show and hide through an Animator on the child named
 * UIBackgroundViewCanvas, which Awake finds and caches, so the other methods need Awake to have
 * run. A change of shown state sets the Show bool. The instant setters also fire the JumpToState
 * trigger. The reported alpha is the child's CanvasGroup alpha.
 */
using UnityEngine;
using GameViews;

namespace GameViews.UIBackground
{
public class UIBackgroundView : ShowHideViewBase, IUIBackgroundView
{
    private Animator _animator;
    private CanvasGroup _canvasGroup;

    // Animation params --------------
    
    static readonly int animatorShowParamNameHash = Animator.StringToHash("Show");
    static readonly int animatorJumpToStateParamNameHash = Animator.StringToHash("JumpToState");

    // ------------------------


    public override float GetShownAlpha()
    {
        return _canvasGroup.alpha;
    }

    public void ShowInstantly()
    {
        SetIsShownInstant(true);
    }
    public void HideInstantly()
    {
        SetIsShownInstant(false);
    }

    public void SetIsShownInstant(bool isShown)
    {
        this.isShown = isShown;
        _animator.SetTrigger(animatorJumpToStateParamNameHash);
    }

    protected override void OnShownValueChanged()
    {
        _animator.SetBool(animatorShowParamNameHash, isShown);
    }

    private void Awake()
    {
        var canvasObj = gameObject.FindChildWithName("UIBackgroundViewCanvas");
        _animator = canvasObj.GetComponent<Animator>();
        _canvasGroup = canvasObj.GetComponent<CanvasGroup>();
    }
}
}
