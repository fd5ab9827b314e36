/*
 * Moves the city image to an offset chosen by screen aspect, on start and every frame while the
 * city shows its image. While the image is hidden, the last position stays.
 */
using UnityEngine;
using Maths = Utils.Maths;
using Render = Utils.Render;

namespace GameViews.Globe.Impl {
	public class CityImageAspectOffsetUpdater : MonoBehaviour {
		public City city;

		public float minAspectRatio = 5f / 4f;
		public float maxAspectRatio = 16f / 9f;
		public Vector3 minAspectRatioOffset = Vector3.zero;
		public Vector3 maxAspectRatioOffset = Vector3.zero;

		void Start() {
			DoUpdate();
		}

		void Update() {
			DoUpdate();
		}

		void DoUpdate() {
			if (!city.showCityImage)
				return;

			var aspect = Render.CurrentRenderAspect();
			var t = Maths.ConvertBetweenRanges(aspect, minAspectRatio, maxAspectRatio, 0, 1);
			// Vector3.Lerp clamps its factor, so aspects beyond the range keep the nearer end
			// offset.
			transform.localPosition = Vector3.Lerp(minAspectRatioOffset, maxAspectRatioOffset, t);
		}
	}
}
