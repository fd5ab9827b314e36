using UnityEngine;

/// <summary>
/// Slides a piece of UI: while its tween runs, the tweened position is put on the content's local
/// position each frame. When the tween is idle the content is left alone, so it can be scrolled
/// or placed by other means.
/// </summary>
public class PositionTween : MonoBehaviour {
	public RectTransform content;
	public Vector2Tween tween = new Vector2Tween();

	void Update() {
		if( tween.tweening ) {
			Vector2 position = tween.Loop();
			content.localPosition = new Vector3( position.x, position.y, content.localPosition.z );
		}
	}
}
