/*
 * Each LateUpdate copies the target's offsets, position and rotation onto this rect, then grows it
 * by expandOffset on every side. For example, 4 makes it 8 units wider and 8 units taller.
 */
using UnityEngine;

[RequireComponent(typeof (RectTransform))]
public class ShadowSizer : MonoBehaviour
{
	[SerializeField]
	private RectTransform _target;
	private RectTransform _rectTransform;

	[SerializeField]
	private float expandOffset;

	void Awake ()
	{
		_rectTransform = GetComponent<RectTransform> ();
	}

	void LateUpdate ()
	{
		_rectTransform.offsetMin = _target.offsetMin;
		_rectTransform.offsetMax = _target.offsetMax;

		transform.position = _target.position;
		transform.rotation = _target.rotation;

		if (expandOffset > 0)
		{
			var expand = new Vector2(expandOffset, expandOffset);
			_rectTransform.offsetMin -= expand;
			_rectTransform.offsetMax += expand;
		}
	}
}
