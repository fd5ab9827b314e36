using UnityEngine;

namespace GameViews.Globe.Impl {
	/// <summary>
	/// Keeps the base of the sprite at this object's origin by raising the child by half the
	/// sprite's scaled height.
	/// </summary>
	public class CityImagePivotOffsetUpdater : MonoBehaviour {
		GameObject _withCustomOffsetObj;
		SpriteRenderer _spriteRenderer;

		void Awake() {
			// Requires a child named "WithCustomOffset" that has a SpriteRenderer.
			_withCustomOffsetObj = gameObject.FindChildWithName("WithCustomOffset");
			_spriteRenderer = _withCustomOffsetObj.GetComponent<SpriteRenderer>();
		}

		void Update() {
			// Technically a texture is always active in a Texture2D, but not always a sprite.
			// When there is no sprite the gameobject is greyed out in the editor (renderer is disabled) but the texture essentially stretches across the whole canvas.
			if (_spriteRenderer.sprite != null) {
				var spriteHeight = _spriteRenderer.sprite.bounds.size.y;
				var desiredPos = transform.localPosition;
				// For example, a sprite 2 units tall at a scale of 1.5 gives an offset of 1.5.
				desiredPos.y = 0.5f * spriteHeight * _withCustomOffsetObj.transform.localScale.y;
				transform.localPosition = desiredPos;
			} else {
				transform.localPosition = Vector3.zero;
			}
		}
	}
}
