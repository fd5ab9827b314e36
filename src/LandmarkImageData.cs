using UnityEngine;

/// <summary>
/// The picture of a city's landmark and how it is placed: its scale, and its offset in pixels.
/// Kept as an asset under Resources/Landmark Placements, named after the city.
/// </summary>
public class LandmarkImageData : ScriptableObject {
	public Sprite sprite;
	public float scale = 1f;
	public Vector2 offset;
}
