/*
 * Drives a Unity camera orbiting a globe: on each update event from the camera listener it either
 * plays a timed animation toward a target or lets the drift velocity decay, springs the height
 * back inside its limits, eases the roll heading toward a target, wraps the coordinates, and then
 * places the camera relative to the globe view. The look-at state and its speed each pack two
 * coordinates in x and y and a distance from the surface in z, so the speed can be added to the
 * position in one step. The per-frame order in OnCameraUpdate matters, and Awake must run before
 * any update so that Reset has set the damping defaults.
 */
using System;
using UnityEngine;

namespace Game {
  public class GlobeCamera : MonoBehaviour {
    /// <summary>
    /// Besides being the floor, this value is the minimum radius in LookAtPointForCoords and the
    /// spring strength used at both the floor and the ceiling.
    /// </summary>
    public const float kUserCameraFloor = 0.05f;
    private const float kDefaultDriftDamping = 0.98f;
    private const float kDefaultDistanceDriftDamping = 0.7f;
    private const float kUserCameraCeiling = 5.0f;
    private const float kZoomedCameraHeight = 0.04f;
    private const float kZoomedOutCameraHeight = 10.0f;

    /// <summary>
    /// Converts delta seconds into steps of 1/30 s: at 30 fps multipliedT is about 1, so damping
    /// factors such as 0.98 mean "per 30 fps frame".
    /// </summary>
    public const float kDeltaTimeToOrigTimeStepMultiplier = 30.0f;

    public ICameraListenerContainer _cameraListener;
    public ICameraListener cameraListener {
      get { return _cameraListener.Result; }
      set { _cameraListener.Result = value; }
    }

    public GameViews.Globe.IGlobeViewContainer _globeView;
    public GameViews.Globe.IGlobeView globeView {
      get { return _globeView.Result; }
      set { _globeView.Result = value; }
    }

    public Camera targetCamera => cameraListener.camera;

    /// <summary>
    /// x and y are the look-at coordinates and z is the distance from the surface, matching the
    /// layout of _lookAtCoordinates3Speed.
    /// </summary>
    private Vector3 _lookAtCoordinates3;
    public Vector2 lookAtCoordinates {
      get { return _lookAtCoordinates3; }
      set {
        // A value of exactly (0,0) leaves the previous coordinates in place, and the z distance is
        // never changed by this setter.
        if (value == Vector2.zero) {
          /// Without this, sometimes the camera reverts to the origin.
          return;
        }
        _lookAtCoordinates3.x = value.x;
        _lookAtCoordinates3.y = value.y;
      }
    }

    public float distanceFromSurface {
      get { return _lookAtCoordinates3.z; }
      set { _lookAtCoordinates3.z = value; }
    }

    public float distanceBasedMaximumTilt { get; set; }
    public float tiltOffset { get; set; }

    private Vector3 _lookAtCoordinates3Speed;

    private float _animationDuration;
    /// <summary>
    /// Setting the duration also restarts the countdown, so each new animation begins with its full
    /// time remaining.
    /// </summary>
    public float animationDuration {
      get { return _animationDuration; }
      set {
        _animationDuration = value;
        _animationTimeRemaining = value;
      }
    }

    private float _animationTimeRemaining;

    /// <summary>
    /// A tiltOffset of 1 adds π/2 radians on top of the distance-based tilt, and 0.5 adds π/4.
    /// </summary>
    public float totalTiltRadians {
      get {
        float tiltPercentage = tiltOffset * 0.5f;
        float addedTilt = tiltPercentage * Mathf.PI;

        return BaseTiltRadians() + addedTilt;
      }
    }

    public static float ceiling {
      get { return kUserCameraCeiling; }
    }

    public static float floor {
      get { return kUserCameraFloor; }
    }

    public static float defaultDistanceDriftDamping {
      get { return kDefaultDistanceDriftDamping; }
    }

    /// <summary>
    /// Only the x and y speed components are exposed here; the z component is exposed through
    /// distanceDriftSpeed.
    /// </summary>
    public Vector2 driftSpeed {
      get { return _lookAtCoordinates3Speed; }
      set {
        _lookAtCoordinates3Speed.x = value.x;
        _lookAtCoordinates3Speed.y = value.y;
      }
    }
    public float distanceDriftSpeed {
      get { return _lookAtCoordinates3Speed.z; }
      set { _lookAtCoordinates3Speed.z = value; }
    }

    public float driftDamping { get; set; }
    public float distanceDriftDamping { get; set; }

    public bool targetting { get; private set; }

    private Vector3 _target3;
    public Vector2 target {
      get { return _target3; }
      set {
        if (value == Vector2.zero) {
          /// Without this, sometimes the camera reverts to the origin.
          return;
        }
        _target3.x = value.x;
        _target3.y = value.y;
      }
    }

    public float targetDistance {
      get { return _target3.z; }
      set { _target3.z = value; }
    }

    public float turn { get; set; }
    public float localRoll { get; set; }
    private float _rollHeading;
    /// <summary>
    /// Stored wrapped into [-π, π], so adding π in UpdateCoordinateWrapping never makes the value
    /// grow without bound.
    /// </summary>
    public float rollHeading {
      get { return _rollHeading; }
      set { _rollHeading = Utils.Maths.Wrap(value, -Mathf.PI, Mathf.PI); }
    }

    public float targetRollHeading { get; set; }

    private float _rollSpeed;
    private float rollSpeed { get { return _rollSpeed; } set{ _rollSpeed = value; } }

    public float rollSpeedMultiplier { get; set; }
    public float rollAcceleration { get; set; }

    /// <summary>
    /// The current position becomes both the animation start and the target, so a caller must
    /// assign target and targetDistance after this call, or the animation holds still.
    /// </summary>
    public void StartTargettingWithAnimationDuration(float duration) {
      targetting = true;
      animationDuration = duration;

      _animatedInitialCoordinates3 = _lookAtCoordinates3;

      target = lookAtCoordinates;
      targetDistance = distanceFromSurface;
    }

    public void StopTargetting() {
      targetting = false;
    }

    /// <summary>
    /// Only position, targetting, damping and the roll multiplier are restored; speeds, roll
    /// heading and tilt values keep their current values.
    /// </summary>
    public void Reset() {
      _lookAtCoordinates3 = new Vector3(0.5f, 0.25f, 3);
      targetting = false;
      driftDamping = kDefaultDriftDamping;
      distanceDriftDamping = kDefaultDistanceDriftDamping;
      rollSpeedMultiplier = 1;
    }

    /// <summary>
    /// The spread of the points (separation.maxRadius) is measured against the range 0.05 to 0.2
    /// and clamped below at 0; an areaFit of 0 gives a height of 0.1 and an areaFit of 1 gives 0.5,
    /// centred on the points' midpoint.
    /// </summary>
    public Vector3 LookAtPointForCoords(Vector2[] coordinates) {
      // Check how separated the coordinates are!

      GlobeMaths.PointsSeparation separation = GlobeMaths.SeparationOfCoordintes(coordinates);
      float minRadius = kUserCameraFloor;
      float maxRadius = 0.2f;
      float areaFit = Utils.Maths.Norm(separation.maxRadius, minRadius, maxRadius);
      areaFit = Mathf.Max(0f, areaFit);
      float smaller = 0.1f;
      float bigger = 0.5f;

      float heightVal = Utils.Maths.Lerp(smaller, bigger, areaFit);
      Vector3 targetRegion = new Vector3(separation.midPoint.x, separation.midPoint.y, heightVal);
      return targetRegion;
    }

    /// <summary>
    /// Used by CalculateFinalTransform to reject NaN or infinite results before they reach the
    /// camera.
    /// </summary>
    bool IsValid(float value) {
      return !(Single.IsNaN(value) || Single.IsInfinity(value));
    }

    bool IsValid(Vector3 vec) { return IsValid(vec.x) && IsValid(vec.y) && IsValid(vec.z); }
    bool IsValid(Quaternion quat) { return IsValid(quat.x) && IsValid(quat.y) && IsValid(quat.z) && IsValid(quat.w); }

    /// <summary>
    /// When zooming in, an ease-out quad is applied before Ease, for example t = 0.5 becomes 0.75,
    /// so the descent moves fastest at its start.
    /// </summary>
    public static float EaseDistanceAnimation(float t, bool descending) {
      if (descending) {
        // Ease Out Quad!
        t = 1f - Mathf.Pow(1f - t, 2f);
      }

      return Utils.Maths.Ease(t);
    }

    private Vector2 animatedInitialCoordinates {
      get { return _animatedInitialCoordinates3; }
      set {
        _animatedInitialCoordinates3.x = value.x;
        _animatedInitialCoordinates3.y = value.y;
      }
    }
    private float animatedInitialSurfaceDistance {
      get { return _animatedInitialCoordinates3.z; }
      set { _animatedInitialCoordinates3.z = value; }
    }
    private Vector3 _animatedInitialCoordinates3;

    /// <summary>
    /// t is in seconds; while targetting, the speed is zeroed so that no stale drift resumes when
    /// targetting stops.
    /// </summary>
    void UpdateAnimationWithT(float t) {
      if (targetting) {
        _animationTimeRemaining = Mathf.Max(_animationTimeRemaining - t, 0);

        AccelerateCameraToLookAt(target, targetDistance);
        _lookAtCoordinates3Speed = new Vector3(0, 0, 0);
      } else {
        // Needs to accelerate/damp and update latitude and longitude.
        float multipliedT = kDeltaTimeToOrigTimeStepMultiplier * t;

        // Raising the damping to multipliedT keeps the decay independent of frame rate: at 60 fps
        // each frame uses 0.98^0.5 ≈ 0.99, and two such frames equal one 0.98 step at 30 fps.
        float driftDampingFactor = Mathf.Pow(driftDamping, multipliedT);
        float distanceDampingFactor = Mathf.Pow(distanceDriftDamping, multipliedT);

        _lookAtCoordinates3Speed.x *= driftDampingFactor;
        _lookAtCoordinates3Speed.y *= driftDampingFactor;

        _lookAtCoordinates3Speed.z *= distanceDampingFactor;

        _lookAtCoordinates3 += multipliedT * _lookAtCoordinates3Speed;
      }
    }

    /// <summary>
    /// Acts as a spring: at a distance of 6, above the ceiling of 5, the distance speed changes by
    /// -0.05 × 1 = -0.05 per 30 fps step, pulling the camera back.
    /// </summary>
    void UpdateCameraHeightConstraints(float t) {
      float multipliedT = kDeltaTimeToOrigTimeStepMultiplier * t;

      // When the camera reaches beyond the floor or ceiling, impart a huge impulse to it back.
      float wallBounce = kUserCameraFloor;
      float floorBounce = kUserCameraFloor;

      float distance = distanceFromSurface;

      float wallDistance = 0f;
      float enforced = 0f;

      if (distance > ceiling) {
        wallDistance = ceiling;
        enforced = wallBounce;
      } else if (distance < floor) {
        wallDistance = floor;
        enforced = floorBounce;
      }

      // Because floor and ceiling are both nonzero, a wallDistance of zero means the distance is
      // already inside the allowed band.
      if (wallDistance != 0) {
        float wallDisplacement = -enforced * (distance - wallDistance);
        distanceDriftSpeed += wallDisplacement * multipliedT;
      }

      // Both:
      distanceFromSurface = Mathf.Clamp(distance, kZoomedCameraHeight, kZoomedOutCameraHeight);
    }

    void AccelerateCameraToLookAt(Vector2 target, float targetDist) {
      if (target == Vector2.zero) {
        return;
      }

      // timeRatio is the elapsed fraction of the animation, from 0 at the start to 1 once
      // _animationTimeRemaining reaches zero.
      float timeRatio = Mathf.Clamp01(Utils.Maths.Norm(animationDuration - _animationTimeRemaining, 0, _animationDuration));

      timeRatio = EaseDistanceAnimation(timeRatio, targetDist < animatedInitialSurfaceDistance);

      // If the interpolated result is exactly (0,0), the lookAtCoordinates setter ignores it for
      // this frame.
      lookAtCoordinates = GlobeMaths.LerpCoordinates(animatedInitialCoordinates, target, timeRatio);

      // Could clamp this one but the above clamping should be enough for now...
      distanceFromSurface = Utils.Maths.Lerp(animatedInitialSurfaceDistance, targetDist, timeRatio);
    }

    /// <summary>
    /// Crossing a pole reflects y back into the range 0 to 1, so y = -0.1 becomes 0.1 and 1.2
    /// becomes 0.8; x then moves half a turn, the y drift reverses and the roll turns by π, so the
    /// view continues over the pole instead of bouncing.
    /// </summary>
    void UpdateCoordinateWrapping() {
      // Wrap Latitude
      bool flippedTheCameraHorizontally = false;

      if (lookAtCoordinates.y < 0) {
        lookAtCoordinates = new Vector2(lookAtCoordinates.x, -1 * lookAtCoordinates.y);
        flippedTheCameraHorizontally = true;
      } else if (lookAtCoordinates.y > 1) {
        lookAtCoordinates = new Vector2(lookAtCoordinates.x, 2 - lookAtCoordinates.y);
        flippedTheCameraHorizontally = true;
      }

      if (flippedTheCameraHorizontally) {
        driftSpeed = new Vector2(driftSpeed.x, -1 * driftSpeed.y);
        lookAtCoordinates = new Vector2(lookAtCoordinates.x + 0.5f, lookAtCoordinates.y);
        rollHeading += Mathf.PI;        // 180...
      }

      // And wrap Longitude
      lookAtCoordinates = new Vector2(Utils.Maths.Wrap(lookAtCoordinates.x, 0, 1), lookAtCoordinates.y);
    }

    /// <summary>
    /// The height spring is skipped while targetting so it does not fight the interpolated
    /// distance, and wrapping runs after every movement so the transform always sees coordinates in
    /// range.
    /// </summary>
    void OnCameraUpdate(Camera camera) {
      float t = Time.deltaTime;

      UpdateAnimationWithT(t);

      if (!targetting) {
        UpdateCameraHeightConstraints(t);
      }

      UpdateRollAndHeading(t);
      UpdateCoordinateWrapping();

      Transform3 localTransform = CalculateFinalTransform();
      // The local transform is composed with the globe view's transform, so the camera follows the
      // globe when it moves; the identity is used when there is no globe view.
      Transform3 globeTransform = globeView != null ? globeView.transform.ToTransform3() : Transform3.identity;
      Transform3 t3 = globeTransform * localTransform;

      Transform cameraTransform = camera.transform;

      cameraTransform.position = t3.translation;
      cameraTransform.rotation = t3.rotation;
    }

    /// <summary>
    /// The roll delta is wrapped so the roll takes the short way round: with a target of 3 and a
    /// heading of -3, the delta of 6 wraps to about -0.28.
    /// </summary>
    void UpdateRollAndHeading(float t) {
      float multipliedT = kDeltaTimeToOrigTimeStepMultiplier * t;

      float rollDelta = targetRollHeading - rollHeading;
      rollDelta = Utils.Maths.Wrap(rollDelta, -Mathf.PI, Mathf.PI);

      float multipliedRollSpeed = rollSpeedMultiplier * rollDelta;
      rollSpeed = Utils.Maths.MoveTowards(rollSpeed, multipliedRollSpeed, rollAcceleration * multipliedT);

      rollHeading += rollSpeed * multipliedT;
    }

    /// <summary>
    /// The tilt fades with distance: at distance 0 it is distanceBasedMaximumTilt × π/2, at 1.5 it
    /// is a quarter of that, and at 3 or more it is zero.
    /// </summary>
    float BaseTiltRadians() {
      float basicTilt = distanceBasedMaximumTilt * 0.5f * Mathf.PI;
      float distance = 1f - Mathf.Clamp01(distanceFromSurface / 3f);
      float clampedTilt = Mathf.Pow(distance, 2f) * basicTilt;

      return clampedTilt;
    }

    /// <summary>
    /// The camera faces the globe centre with world up, rolls about its forward axis, and is tilted
    /// about an axis perpendicular to both; its position is the look-at point plus the tilted
    /// look-at vector scaled by distanceFromSurface.
    /// </summary>
    Transform3 CalculateFinalTransform() {
      Vector3 lookAtPosition = GlobeMaths.CoordinatesToWorld(lookAtCoordinates);

      Vector3 cameraToSphereCenter = -lookAtPosition;
      Vector3 up = Vector3.up;

      Quaternion rot = Quaternion.LookRotation(cameraToSphereCenter, up);

      Quaternion rollQuat = Quaternion.AngleAxis(Mathf.Rad2Deg * rollHeading, Vector3.forward);
      rot = rot * rollQuat;

      float baseTilt = BaseTiltRadians();

      Vector3 axisOfRotation = rot * Vector3.up;

      Vector3 axis2 = Vector3.Cross(cameraToSphereCenter, axisOfRotation);
      axis2.Normalize();

      Quaternion doubleAxisQuat = Quaternion.AngleAxis(Mathf.Rad2Deg * baseTilt, axis2);

      Vector3 directionToBasePoint = doubleAxisQuat * lookAtPosition;

      // Height constraint!
      Vector3 newPosition = directionToBasePoint * distanceFromSurface;

      // Now account for variable tilts due to keyboard scolling.
      Quaternion tiltQuat = Quaternion.AngleAxis(Mathf.Rad2Deg * totalTiltRadians, axis2);
      Quaternion rot2 = tiltQuat * rot;

      Vector3 newUp = rot2 * Vector3.up;
      Vector3 newForward = rot2 * Vector3.forward;

      Quaternion turnQuat = Quaternion.AngleAxis(Mathf.Rad2Deg * turn, -newUp);
      Quaternion localRollQuat = Quaternion.AngleAxis(Mathf.Rad2Deg * localRoll, newForward);

      rot2 = localRollQuat * turnQuat * rot2;

      Vector3 finalPosition = lookAtPosition;
      Vector3 finalPosition2 = finalPosition + newPosition;

      // If any component is NaN or infinite, the identity is returned, which places the camera at
      // the globe transform itself.
      if (IsValid(finalPosition2) && IsValid(rot2)) {
        return Transform3.TR(finalPosition2, rot2);
      }

      return Transform3.identity;
    }

    /// <summary>
    /// Awake requires _cameraListener to be assigned already, because the handler is subscribed
    /// through it before Reset sets the starting state.
    /// </summary>
    private void Awake() {
      cameraListener.onUpdateEvent += OnCameraUpdate;
      Reset();
    }
  }
}
