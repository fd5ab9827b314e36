/*
 * Reports pointer press and release on a Selectable through C# events that carry the sender, and
 * caches the RectTransform in Awake before the base setup runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GameViews
{
public class ButtonBase : Selectable
{
    protected RectTransform rectTransform;
    public Button button;

    public event OnHoldEvent OnHold;
    public event OnReleaseEvent OnRelease;

    protected override void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        base.Awake();
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // The null check skips raising when no handler is subscribed; handlers receive this
        // button, so one handler can serve several buttons.
        if(OnHold != null)
        {
            OnHold(this);
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if(OnRelease != null)
        {
            OnRelease(this);
        }
    }

    public delegate void OnHoldEvent(ButtonBase button);
    public delegate void OnReleaseEvent(ButtonBase button);
}
}
