/*
 * Places a sprite as a sun or moon behind the globe and turns it to face the main camera. It fades
 * in when the globe camera comes close to the surface and fades out when the camera moves away.
 * Each frame, Update steps a show proportion toward 1 or 0. UpdateSunTransform uses that
 * proportion to slide the sprite from a point straight behind the earth out to its orbit position.
 * The same proportion, remapped and optionally scaled by a time-of-day factor, becomes the
 * sprite's alpha. The clock, camera controls and globe view are read through static properties
 * that fall back to defaults when they are null.
 */
using Game;
using GameResources.MapData;
using UnityEngine;
using Maths = Utils.Maths;

namespace GameViews.Globe
{
	public interface IGlobeSunMoonController
	{
		float sunProportion { get; }
	}
	
	public class SunOrMoon
		: MonoBehaviour
	{
		/// <summary>
		/// Distance from the earth centre to the orbit centre, measured along the camera's forward
		/// direction.
		/// </summary>
		public float distanceBehindEarth = 10f;
		public Vector2 orbitOffset = Vector2.zero;
		public float orbitRadius = 10f;
		public float timeOfDayProportionOffset;
		public float maxGlobeCameraDistanceFromSurfaceToShow = 1f;
		public float showHideSpeed = 1f;
		/// <summary>
		/// Show proportion at which the sprite becomes fully opaque. With the default of 1, alpha
		/// follows the show proportion directly.
		/// </summary>
		public float opacityBlendStartRadius = 1f;
		public bool applyMoonAlpha;
		private SpriteRenderer _spriteRenderer;
		private float _currentShowProportion;
		
		
		private void Awake()
		{
			_spriteRenderer = GetComponent<SpriteRenderer>();
		}
		
		
		private void Update()
		{
			var shouldBeVisible = this.shouldBeVisible;
			var targetShowProportion = shouldBeVisible ? 1f : 0f;
			// Moves at showHideSpeed per second, so with the default of 1 a full fade in or out
			// takes one second.
			_currentShowProportion = Maths.MoveTowards(_currentShowProportion, targetShowProportion, showHideSpeed*Time.deltaTime);
			UpdateSunTransform();

			// Remaps the show proportion from 0..opacityBlendStartRadius onto 0..1 and clamps it,
			// so a smaller radius reaches full opacity earlier in the fade.
			var proportion = Mathf.Clamp01(Maths.ConvertBetweenRanges(_currentShowProportion, 0f, opacityBlendStartRadius, 0f, 1f));

			if (applyMoonAlpha)
			{
				// Wraps the time of day into -0.5..0.5 and takes its size. For example, time 0.9
				// wraps to -0.1, normalises to 0.1/0.25 = 0.4 and gives a multiplier of 0.6. From
				// 0.25 onward the multiplier is 0.
				var absWrappedCurTimeOfDayProportion = Mathf.Abs(Maths.Wrap(currTimeOfDayProportion, -0.5f, 0.5f));
				const float kAlphaThresholdTimeOfDayProportionDif = 0.25f;
				var moonVisibilityMultiplier = 1f - Maths.NormClamp(absWrappedCurTimeOfDayProportion, 0f, kAlphaThresholdTimeOfDayProportionDif);
				proportion *= moonVisibilityMultiplier;
			}

			var color = _spriteRenderer.color;
			color.a = proportion;
			_spriteRenderer.color = color;

			// The renderer is disabled once the sprite is fully transparent, and enabled again as
			// soon as alpha rises above 0.
			_spriteRenderer.enabled = (proportion > 0f);
		}
		
		
		private void UpdateSunTransform()
		{
			var cameraTransform = Camera.main.transform;
			var cameraPosition = cameraTransform.position;
			var cameraForward = cameraTransform.forward;
			var cameraUp = cameraTransform.up;
			var cameraRight = cameraTransform.right;
			// Without a globe view, the world origin stands in as the earth centre.
			var earthPosition = (globeView != null) ? globeView.earthSphere.transform.position : Vector3.zero;
			
			// The camera's forward is used as the sun-to-earth direction, so the orbit always lies
			// directly behind the earth as seen from the camera.
			var sunToEarthDirection = cameraForward;
			var positionOnEarthLine = earthPosition + (distanceBehindEarth*sunToEarthDirection);
			var orbitPositionOffset = (orbitOffset.x*cameraRight) + (orbitOffset.y*cameraUp);
			var currTimeOfDayProportion = SunOrMoon.currTimeOfDayProportion;
			// Rotates the camera's up vector around the view axis by one full turn per day. For
			// example, time 0.25 with no offset turns it 90 degrees.
			var orbitDir = (Quaternion.AngleAxis((currTimeOfDayProportion + timeOfDayProportionOffset)*360f, sunToEarthDirection)*cameraUp);
			var orbitPosition = orbitRadius*orbitDir;
			var targetPosition = positionOnEarthLine + orbitPositionOffset + orbitPosition;
			// At show proportion 0 the sprite sits on the earth line, and it moves out to its full
			// orbit position as the proportion reaches 1.
			var usePosition = Vector3.Lerp(positionOnEarthLine, targetPosition, _currentShowProportion);
			transform.position = usePosition;
			// Turns the sprite toward the camera, using the camera's up so the sprite doesn't roll
			// against the view.
			transform.LookAt(cameraPosition, cameraUp);
		}
		
		
		private bool shouldBeVisible => (globeCameraDistanceFromSurface < maxGlobeCameraDistanceFromSurfaceToShow);
		
		private static GlobeCameraControls globeCameraControls => Game.Static.globeCameraControls;
		/// <summary>
		/// With no camera controls the distance reads as float.MaxValue, so the sprite is never
		/// asked to show.
		/// </summary>
		private static float globeCameraDistanceFromSurface => (globeCameraControls != null) ? globeCameraControls.distanceFromSurface : float.MaxValue;
		
		private static GameData.IClock clock => GameData.Static.clock;
		/// <summary>
		/// Without a clock, the time of day reads 0.
		/// </summary>
		private static float currTimeOfDayProportion => (clock != null) ? clock.currentTimeOfDay.daysFloat : 0;
		
		private static IGlobeView globeView => Static.globeView;
	}
}
