/*
 * Drives a child particle system of stars each frame, setting the stars' alpha from the time of
 * day and camera zoom and spinning the field with the game clock. Alpha is written into each live
 * particle only when the target value changes, using a buffer sized to the system's maximum
 * particle count. The spin turns 360 degrees per game day. Its axis blends from the camera's view
 * direction when zoomed in to the earth's up axis when zoomed out. The spin pivot shifts by
 * zoomedSpinPivotOffset as the camera nears the surface.
 */
using Game;
using GameData;
using UnityEngine;
using Maths = Utils.Maths;
using Time = Utils.Time;
using Vector3 = UnityEngine.Vector3;

namespace GameViews.Globe
{
	public class StarField : MonoBehaviour
	{
        /// <summary>
        /// Measured along the camera's right and up axes. It applies fully at the camera floor and
        /// not at all at distance 1 from the surface.
        /// </summary>
        public Vector2 zoomedSpinPivotOffset;

        private float _currParticleAlpha = 1.0f;
		private ParticleSystem _particleSystem;
		private ParticleSystem.Particle[] _particleBuffer;
		/// <summary>
		/// Game-clock time of the last spin update, so the spin rate follows the game clock rather
		/// than frame time.
		/// </summary>
		private Time _prevSpinUpdateTime;

        private void Awake()
        {
            _particleSystem = gameObject.FindChildWithName("Particle System").GetComponent<ParticleSystem>();
            // Sized to the system's maximum particle count so GetParticles can fill it with every
            // live particle.
            _particleBuffer = new ParticleSystem.Particle[_particleSystem.main.maxParticles];
            _prevSpinUpdateTime = clock != null ? clock.currentTime : Time.zero;
        }

		private void Update()
		{
		    UpdateStarOpacity();
            UpdateSpin();
		}

		private void UpdateStarOpacity()
		{
			// Start visible if zoomed in:
			float cameraAlpha = Maths.NormClamp(globeCameraDistanceFromSurface, 0.05f, 0.5f);

            // The stars' peak is set at 1/24 of a day past the clock's zero. tof is the wrapped
            // distance from that point, 0 at the peak and up to 0.5 twelve hours away. With
            // maxClampProportion at 0.5, the fade spans the first 0.25 days of that distance.
            float timeOfDayProportionForMidnight = 1f/24f;
            var maxClampProportion = 0.5f;
            float tof = UnityEngine.Mathf.Abs(Maths.Wrap(currTimeOfDayProportion - timeOfDayProportionForMidnight, -0.5f, 0.5f));
            float tofAlpha = Maths.NormClamp(tof, 0, 0.5f * maxClampProportion);
            float tofStarOpacity = 1 - tofAlpha;

            // Clamp alpha to camera distance, otherwise stars do not blend well with the sky box as you zoom in and out.
            var newAlpha = UnityEngine.Mathf.Max(tofStarOpacity, cameraAlpha);
            SetParticlesAlpha(newAlpha);
        }

        private void UpdateSpin()
        {
            Time currTime = clock.currentTime; 
            var deltaTime = currTime - _prevSpinUpdateTime;
            _prevSpinUpdateTime = currTime;
            var cameraTransform = UnityEngine.Camera.main.transform;
            var shiftAxis = cameraTransform.right;
            var depthAxis = cameraTransform.up;
            // u is the zoom factor between the camera floor and distance 1 from the surface, and
            // it sets both the spin axis and the pivot offset.
            float u = Maths.NormClamp(globeCameraDistanceFromSurface, globeCameraUserCameraFloor, 1f);
            Vector3 spinAxis = globeView != null ? globeView.earthSphere.transform.up : Vector3.up;
            Vector3 cameraDir = Camera.main.transform.forward;
            // At u 0 the stars spin around the camera's view direction; at u 1 they spin around
            // the earth's up axis.
            Vector3 spinAxis2 = Utils.Vector3.SphericalLerp(cameraDir, spinAxis, u);
            Vector3 pivotOffsetZoomedOut = Vector3.zero;
            Vector3 pivotOffsetZoomedIn = zoomedSpinPivotOffset.x * shiftAxis + zoomedSpinPivotOffset.y * depthAxis;
            Vector3 pivotOffset = Vector3.Lerp(pivotOffsetZoomedIn, pivotOffsetZoomedOut, u);
            _particleSystem.transform.position = pivotOffset;
            // 360 degrees times the elapsed game time in days, so half a game day turns the field
            // 180 degrees.
            float spinAmount = (360f * deltaTime).daysFloat;
            _particleSystem.transform.Rotate(spinAxis2, spinAmount);
        }

        private void SetParticlesAlpha(float newAlpha)
        {
            // Skips the particle read and write when alpha is unchanged, so a steady alpha costs
            // no per-particle work.
            if (newAlpha != _currParticleAlpha)
            {
                _currParticleAlpha = newAlpha;

                var particles = _particleBuffer;
                // GetParticles fills the buffer with the live particles and returns their count;
                // only those are edited and written back.
                int num = _particleSystem.GetParticles(particles);
                for (int i = 0; i < num; i++)
                {
                    Color newColor = particles[i].startColor;
                    newColor.a = newAlpha;
                    particles[i].startColor = newColor;
                }
                _particleSystem.SetParticles(particles, num);
            }
        }

        private static GlobeCameraControls globeCameraControls
	    {
	        get { return Game.Static.globeCameraControls; }
        }

        /// <summary>
        /// With no camera controls the distance is float.MaxValue, which counts as fully zoomed
        /// out.
        /// </summary>
        private static float globeCameraDistanceFromSurface
        {
            get { return globeCameraControls != null ? globeCameraControls.distanceFromSurface : float.MaxValue; }
        }

        private static float globeCameraUserCameraFloor
        {
            get { return globeCameraControls != null ? globeCameraControls.userCameraFloor : 0f; }
        }

        private static IClock clock
        {
            get { return GameData.Static.clock; }
        }

        private static float currTimeOfDayProportion
        {
            get { return clock != null ? clock.currentTimeOfDay.daysFloat : 0f; }
        }

	    private static IGlobeView globeView
	    {
	        get { return Static.globeView; }
	    }
	}
}
