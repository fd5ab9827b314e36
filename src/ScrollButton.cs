/*
 * Scrolls a PositionTween's content by scrollVector on each press, easing over easingTime with
 * easingCurve; the hover state is only recorded.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ScrollButton : MonoBehaviour
{
	public PositionTween positionTween;

	public bool hovering = false;

	public Vector2 scrollVector = new Vector2(100f, 0f);
	public float easingTime = 0.5f;
	public AnimationCurve easingCurve = AnimationCurveX.easeOut;

	public void OnPointerDown()
	{
        if (positionTween.tween.tweening)
        {
            // Chaining from the running tween's target makes presses add up: with the target at
            // (100,0), another press aims for (200,0).
            positionTween.tween.Tween(positionTween.tween.currentValue, positionTween.tween.targetValue + scrollVector, easingTime, easingCurve);
        }
        else
        {
            positionTween.tween.Tween((Vector2)positionTween.content.localPosition, (Vector2)positionTween.content.localPosition + scrollVector, easingTime, easingCurve);
        }
	}

	public void OnPointerEnter()
    {
        hovering = true;
    }

    public void OnPointerExit()
    {
        hovering = false;
    }
}
