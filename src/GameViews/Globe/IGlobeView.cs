/*
 * Globe view contract: access to the city, journey and multiplayer managers, gradient map, player
 * dot and earth collider; toggles for the 2D, multiplayer, ghost and breadcrumb layers; and
 * conversions between globe normals, world, screen, viewport and UI canvas positions. Two tests
 * take an earth normal and decide whether an overlay should show and whether it is on this side of
 * the world.
 */
namespace GameViews.Globe
{
    using UnityEngine;

    public interface IGlobeView {
		Transform transform { get; }
		ICityManager cityManager { get; }
		IJourneyManager journeyManager { get; }
        IMultiplayerManager multiplayerManager { get; }
		IGradientMap gradientMap { get; }
		PlayerDot player { get; }
		SphereCollider earthSphere { get; }
		
		bool show2DLayer { get; set; }
		bool showMultiplayerLayer { get; set; }
		bool showMultiplayerGhosts { get; set; }
		bool showLocalPlayerIncidentBreadcrumbTrail { get; set; }

		Vector3 GlobeNormalToWorldPosition(Vector3 globePosition);
		Vector3 WorldPositionToGlobeNormal(Vector3 worldPosition);
		Vector3 WorldPositionToUIPosition(Vector3 worldPosition);
		Vector3 ScreenPositionToUIPosition(Vector3 screenPosition);
		Vector3 ViewportPositionToUIPosition(Vector3 viewportPosition);
		Canvas uiCanvas { get; }
        
        bool ShouldShowOverlayWithEarthNormal(Vector3 earthNormal);
        bool IsNormalOnThisSideOfWorld(Vector3 testNormal);
    }
}
