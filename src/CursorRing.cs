using UnityEngine;
using GameViews.Globe;

/// <summary>
/// The ring that marks the selected city. GlobeController puts it under the city's object, keeping
/// its local placement, so it sits on the city and turns with the globe.
/// </summary>
public class CursorRing : MonoBehaviour
{
	public void SetCity(IMutableCity city)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}
}
