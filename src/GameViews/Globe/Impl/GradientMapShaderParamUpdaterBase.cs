/*
 * Pushes globe lighting values into this object's material: the composite gradient texture, a
 * mid-day direction and the globe's centre and horizon in world and screen space. The mid-day
 * direction comes from the game clock, the player's longitude and the camera zoom. Awake finds the
 * material once, trying the Renderer first and then the Skybox; subclasses only decide when
 * UpdateShaderParameters runs. Screen positions come from the camera that is currently rendering,
 * or Camera.main, minus that camera's pixel-rect origin. Game objects are read through static
 * accessors on each call, and most fall back to defaults when absent.
 */
using Game;
using UnityEngine;

namespace GameViews.Globe.Impl
{
    public class GradientMapShaderParamUpdaterBase : MonoBehaviour
    {

        /// <summary>
        /// Null when there is neither a Renderer nor a Skybox with a material, and then
        /// UpdateShaderParameters does nothing.
        /// </summary>
        Material material;
        
        protected void UpdateShaderParameters()
        {
            if (material != null)
            {
                Texture gradientTex = gradientMap != null ? gradientMap.currentGradient : null;
                Vector2 gradientTexSize = gradientTex != null ? new Vector2(gradientTex.width, gradientTex.height) : Vector2.zero;
                
                // Keeps the fraction of the day count: 3.25 days gives 0.25.
                float localDateTime = gameClock != null ? gameClock.currentTime.daysFloat % 1f : 0f; // 0 = midnight
                float playerLon = player != null ? player.coordinates.x : 0.5f; // player lon ranges from [0, 1] where 0 = midnight
                float distance = globeCameraControls != null ? globeCameraControls.distanceFromSurface : 1f;
                float cameraFloor = globeCameraControls != null ? globeCameraControls.userCameraFloor : 0.001f;
                float maxPitch = 3f;
                // Converts the camera distance from the span 3× to 50× the camera floor into a
                // pitch of 0 to 3 degrees, clamped at both ends.
                float globeCamera45dPitch = Utils.Maths.Clamp(Utils.Maths.ConvertBetweenRanges(distance, 3f * cameraFloor, 50f * cameraFloor, 0f, maxPitch), 0f, maxPitch); // values for original scale camera (full size globe, zoomed in from afar)
                // Shifts the clock by the player's longitude and wraps the result back into the 0
                // to 1 range.
                float localDateTimeRelativeToPlayerLon = Utils.Maths.Wrap(localDateTime - playerLon, 0f, 1f); // The time of day at player lon
                
                Vector3 globeNorth = earthSphere != null ? earthSphere.transform.up : Vector3.up;
                // One full day is one full turn of 360 degrees around the globe's up axis.
                Quaternion playerNorthSpinQuat = Quaternion.AngleAxis(localDateTimeRelativeToPlayerLon * 360f, globeNorth);
                
                // Starts from Vector3.back, tilts it by the pitch around world X, then spins it by
                // the time of day. The result is sent as _MidDayNormal.
                Vector3 rotationFacingGlobe = playerNorthSpinQuat * (Quaternion.AngleAxis(globeCamera45dPitch, Vector3.right) * Vector3.back);
                
                Vector3 earthCentre = earthSphere.transform.position;
                
                Vector2 currScreenSize = new Vector2(currCamera.pixelWidth, currCamera.pixelHeight);
                Vector2 screenEarthCentre = earthCentreScreenSpace;
                Vector2 screenEarthHorizon = earthHorizonScreenSpace;
                
                float earthRadiusInPixels = ( screenEarthHorizon - screenEarthCentre ).magnitude;
                // Uses the smaller of the pixel radius and the horizon point's height above the
                // viewport bottom.
                float effectiveEarthRadius = Mathf.Min(earthRadiusInPixels, screenEarthHorizon.y);

                Vector2 offsetEarthCentre = screenEarthCentre;
                
                // Only applies when the globe's pixel radius is less than the screen width.
                // Example: width 1000 and radius 400 give min(300, 600) = 300, an offset of 4.5,
                // then x +2.7 and y −4.5.
                if (earthRadiusInPixels < currScreenSize.x)
                {
                    float orthogonalDistanceToBottom = 0.3f * currScreenSize.x;
                    float effectiveOrthogonalDistance = Mathf.Min(orthogonalDistanceToBottom, currScreenSize.x - earthRadiusInPixels);
                    float offsetAmount = 0.015f * effectiveOrthogonalDistance;
                    offsetEarthCentre.x += 0.6f * offsetAmount;
                    offsetEarthCentre.y -= offsetAmount;
                }
                
                // These names must match the material's shader property names; a mismatch has no
                // effect in Unity.
                material.SetTexture("_GradientMap", gradientTex);
                material.SetVector("_GradientMapSize", gradientTexSize);
                material.SetVector("_MidDayNormal", rotationFacingGlobe);
                material.SetVector("_ScreenSize", currScreenSize);
                material.SetFloat("_GradientPixelLength", effectiveEarthRadius);
                material.SetVector("_EarthCentreWorldSpace", earthCentre);
                material.SetVector("_EarthCentreScreenSpace", screenEarthCentre);
                material.SetVector("_EarthHorizonScreenSpace", screenEarthHorizon);
                material.SetFloat("_EarthRadiusScreenSpace", earthRadiusInPixels);
                material.SetVector("_OffsetEarthCentreScreenSpace", offsetEarthCentre);
            }
        }

        #region Lifecycle

        void Awake()
        {
            material = FindMaterial();
        }
    
        #endregion

        #region Calculations

        float earthRadius
        {
            get
            {
                // World radius is the collider radius times the x part of the lossy scale only; it
                // is 0 with no sphere.
                return earthSphere != null ? earthSphere.radius * earthSphere.transform.lossyScale.x : 0f;
            }
        }

        Vector3 earthCentre
        {
            get
            {
                return earthSphere.transform.position;
            }
        }

        Vector3 earthCentreScreenSpace
        {
            get
            {
                Vector3 camForward = currCamera.transform.forward;
                Vector3 earthCentre = this.earthCentre;
                Vector3 earthHorizon = this.earthHorizon;

                // get the centre projected on to the near plane
                float nearPlaneDot = Vector3.Dot(earthHorizon - earthCentre, camForward);
                Vector3 nearPlaneDisplacement = nearPlaneDot * camForward;
                Vector3 earthCentreOnNearPlane = earthCentre + nearPlaneDisplacement;

                // unfortunately I couldn't find a way to map the near plane co-ordinates to screen space with
                // out perspective extrapolation
                Vector3 earthCenterScreenSpace = currCamera.WorldToScreenPoint(earthCentreOnNearPlane);

                // Subtracting the viewport origin makes the result relative to this camera's pixel
                // rect.
                return earthCenterScreenSpace - cameraViewportOffset;
            }
        }

        Vector3 earthHorizon
        {
            get
            {
                // get points on sphere, tangent to a sphere whose centre is at the origin
                float radius = earthRadius;
                Vector3 earthCentre = this.earthCentre;
                Transform cameraTransform = currCamera.transform;
                Vector3 cameraPosition = cameraTransform.position;

                Vector3 rayFromSphereTangentPoint;
                Vector3 globeToCam = earthCentre - cameraPosition;
                float globeToCamMagnitude = globeToCam.magnitude;
                if (globeToCamMagnitude > 0f)
                {
                    // rotate vector that's tangent to sphere surface to effectively shift to 2d space
                    float angleOfElevationFromHorizon = (Mathf.PI / 2f) - Mathf.Acos(radius / globeToCamMagnitude);
                    Quaternion shiftToHorizon = Quaternion.AngleAxis(-angleOfElevationFromHorizon * Mathf.Rad2Deg, cameraTransform.right);
                    // The cross product with the camera's right gives a direction perpendicular to
                    // both. Rotating it about the right axis aims it at the tangent point, and
                    // scaling by the radius puts the point on the sphere.
                    Vector3 toPlaneProjectedGlobeToCam = Vector3.Cross(globeToCam, cameraTransform.right).normalized;
                    rayFromSphereTangentPoint = shiftToHorizon * toPlaneProjectedGlobeToCam;
                }
                else
                {
                    // With the camera exactly at the centre there is no direction to use, so world
                    // up is taken instead.
                    rayFromSphereTangentPoint = Vector3.up;
                }

                return earthCentre + (rayFromSphereTangentPoint * radius);
            }
        }

        Material FindMaterial()
        {
            Renderer renderer = GetComponent<Renderer> ();
            if (renderer != null && renderer.sharedMaterial != null)
            {
                // In edit mode the shared material is copied and assigned, so parameter writes
                // don't change the shared asset.
                if ( Application.isEditor && !Application.isPlaying )
                {
                    return renderer.material = new Material(renderer.sharedMaterial);  // Causes duplicate material warning.
                }
                
                // In play mode Unity's Renderer.material gives this renderer its own instance, so
                // changes stay local.
                return renderer.material;
            }
            
            Skybox skybox = GetComponent<Skybox>();
            if (skybox != null && skybox.material != null) 
            {
                // The skybox material is copied for the same reason: writes affect only this
                // component.
                skybox.material = new Material (skybox.material);
                return skybox.material;
            }

            return null;
        }


        Vector3 earthHorizonScreenSpace
        {
            get
            {
                return currCamera.WorldToScreenPoint(earthHorizon) - cameraViewportOffset;
            }
        }

        Camera currCamera
        {
            get
            {
                Camera rendercam = Camera.current;
                // Camera.current is set only during render callbacks, so the Update-driven path
                // falls back to Camera.main.
                return rendercam != null ? rendercam : Camera.main;
            }
        }

        Vector3 cameraViewportOffset
        {
            get
            {
                return new Vector3(currCamera.pixelRect.x, currCamera.pixelRect.y, 0f);
            }
        }

        static IGame game
        {
            get
            {
                return Game.Static.game;
            }
        }
        
        static Game.Player.IPlayer player
        {
            get
            {
                return game != null ? game.player : null;
            }
        }
        
        static GlobeCameraControls globeCameraControls
        {
            get
            {
                return game != null ? game.globeCameraControls : null;
            }
        }
        
        static IGradientMap gradientMap
        {
            get
            {
                return global::GameViews.Static.globeView != null ? global::GameViews.Static.globeView.gradientMap : null;
            }
        }
        
        static GameData.IClock gameClock
        {
            get
            {
                return GameData.Static.clock;
            }
        }
        
        static SphereCollider earthSphere
        {
            get
            {
                return global::GameViews.Static.globeView != null ? global::GameViews.Static.globeView.earthSphere : null;
            }
        }

        #endregion
    }
}
