using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Maths = Utils.Maths;

/// <summary>
/// Grows or shrinks the panel to the summed height of its direct children.
/// </summary>
public class DepartureViewAutoResizer : MonoBehaviour
{
	public float moveSpeed = 500f;
	public VerticalLayoutGroup extraContents;

	RectTransform ourTransform;

	// Use this for initialization
	void Awake ()
	{
		ourTransform = (RectTransform) transform;
	}

	void OnEnable ()
	{
		StartCoroutine(WaitFrameAndUpdateHeightToDesiredHeight());
	}

	/// <summary>
	/// Waits two frame ends so the layout has sized the new children before the height is measured.
	/// </summary>
	IEnumerator WaitFrameAndUpdateHeightToDesiredHeight ()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		var desiredHeight = CalculateDesiredHeight();
		UpdateHeightTo (desiredHeight);
	}

	
	// Update is called once per frame
	void Update ()
	{
		var desiredHeight = CalculateDesiredHeight();

		// The step uses unscaledDeltaTime, the unscaled frame delta, so the step
		// stays proportional to the time each frame takes.
		var actualHeight = Maths.MoveTowards(ourTransform.sizeDelta.y, desiredHeight, moveSpeed * UnityEngine.Time.unscaledDeltaTime);
		UpdateHeightTo (actualHeight);
	}

	float CalculateDesiredHeight ()
	{
		float currentHeight = 0f;
		for (int i = 0; i < transform.childCount; i++)
		{
			var childTransform = transform.GetChild(i);
			var childRectTransform = childTransform.GetComponent<RectTransform>();
			currentHeight += childRectTransform.GetHeight();
		}

		return currentHeight;
	}

	void UpdateHeightTo (float newHeight)
	{
		var rectTransform = (RectTransform) transform;
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, newHeight);
	}
}
