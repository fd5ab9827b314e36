using UnityEngine;

/// <summary>
/// Has no behaviour of its own, because every method is empty.
/// </summary>
public class CurrentLocationMarker : MonoBehaviour
{
	public CurrentLocationMarker()
	{
	}
	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}
}
