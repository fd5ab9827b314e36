/*
 * Resizes a RectTransform toward a size given by subclasses plus padding. Start snaps to that size
 * at once. Each Update moves toward it with a step of resizeSpeed times unscaled delta time, for
 * example 500 * 0.02 = 10 units, or snaps straight to it when resizeSpeed is not positive.
 */
using UnityEngine;

public abstract class ViewAutoResizerBase : MonoBehaviour {
	
	/// <summary>
	/// This field hides Component.transform, so in this class and its subclasses transform means
	/// the cached RectTransform.
	/// </summary>
	protected RectTransform transform;
	
	public float resizeSpeed = 500f;
	public Vector2 padding = Vector2.zero;

    public virtual void SetDesiredSize()
    {
        var desiredSize = CalculateDesiredSize() + padding;
        UpdateSizeTo(desiredSize);
    }

	protected virtual void Awake()
	{
		transform = GetComponent<RectTransform>();
	}

    protected virtual void Start() 
	{
		SetDesiredSize();
	}

    protected virtual void Update()
	{
		var desiredSize = CalculateDesiredSize() + padding;

        Debug.Log(desiredSize);
		var lerpedSizeDelta = GetLerpedTargetSize(desiredSize);

        UpdateSizeTo(lerpedSizeDelta);
    }

    protected virtual void UpdateSizeTo(Vector2 newSizeDelta)
    {
        transform.sizeDelta = newSizeDelta;
    }

    protected virtual Vector2 GetLerpedTargetSize(Vector2 targetSize)
    {
        if(resizeSpeed > 0f)
        {
            return new Vector2(Utils.Maths.MoveTowards(transform.sizeDelta.x, targetSize.x, resizeSpeed * Time.unscaledDeltaTime), Utils.Maths.MoveTowards(transform.sizeDelta.y, targetSize.y, resizeSpeed * Time.unscaledDeltaTime));
        }
        return targetSize;
    }

    protected abstract Vector2 CalculateDesiredSize();
}
