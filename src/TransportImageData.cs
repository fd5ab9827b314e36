using UnityEngine;

/// <summary>
/// The picture of a transport and how it is placed: its scale, and its offset in pixels. Kept as
/// an asset under Resources/Transport Placements, named after the transport.
/// </summary>
public class TransportImageData : ScriptableObject {
	public Sprite sprite;
	public float scale = 1f;
	public Vector2 offset;
}
