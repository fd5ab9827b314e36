using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The picture of the player's transport among the clouds. It fades in and out with isShown and
/// bobs up and down while travelling; when stationary the bobbing settles. Its image is placed by
/// the transport's TransportImageData: the offset in pixels and the scale.
/// </summary>
public class TransportImage : MonoBehaviour
{
	public Image _transportImage;
	public float fadeSpeed = 2f;
	public float bobAmplitudeInPixels = 8f;
	public float bobCyclesPerSecond = 0.5f;
	/// <summary>
	/// How long the bobbing takes to settle when stationary, or to start again, in seconds.
	/// </summary>
	public float motionEaseTime = 1f;

	public float amplitudeMultiplier { get; set; } = 1f;
	public bool isShown { get; set; }
	public bool stationary { get; set; }

	/// <summary>
	/// The image is looked up only when the name changes.
	/// </summary>
	public string transportName {
		get { return _transportName; }
		set {
			if (_transportName != value) {
				_transportName = value;
				SetImage(GameResources.Static.assetData.ImagePlacementForTransport(value));
			}
		}
	}

	string _transportName;
	Vector2 _offset;
	float _shownAlpha;
	float _motion = 1f;
	float _bobPhase;

	public float GetShownAlpha()
	{
		return _shownAlpha;
	}

	/// <summary>
	/// Null shows no transport.
	/// </summary>
	public void SetImage(TransportImageData imageData)
	{
		_transportImage.sprite = imageData != null ? imageData.sprite : null;
		_offset = imageData != null ? imageData.offset : Vector2.zero;
		var scale = imageData != null ? imageData.scale : 1f;
		_transportImage.rectTransform.localScale = new Vector3(scale, scale, scale);
	}

	/// <summary>
	/// The fade runs in real time, so the picture still fades while the game's time is stopped;
	/// the bobbing follows game time.
	/// </summary>
	void Update()
	{
		_shownAlpha = Mathf.MoveTowards(_shownAlpha, isShown ? 1f : 0f, fadeSpeed * Time.unscaledDeltaTime);
		_motion = Mathf.MoveTowards(_motion, stationary ? 0f : 1f, Time.deltaTime / motionEaseTime);
		_bobPhase = (_bobPhase + bobCyclesPerSecond * Time.deltaTime) % 1f;

		var bob = Mathf.Sin(2f * Mathf.PI * _bobPhase) * bobAmplitudeInPixels * amplitudeMultiplier * _motion;
		_transportImage.rectTransform.anchoredPosition = _offset + new Vector2(0f, bob);

		var color = _transportImage.color;
		color.a = _shownAlpha;
		_transportImage.color = color;
		// An image with no sprite would draw a plain rectangle.
		_transportImage.enabled = _transportImage.sprite != null && _shownAlpha > 0f;
	}
}
