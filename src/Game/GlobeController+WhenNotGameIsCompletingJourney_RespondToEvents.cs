/*
 * Connects the user input events to the globe's mouse handling and to redraws of journey
 * appearance. Awake_EventResponses registers all listeners on one helper, and
 * OnDestroy_EventResponses removes them together. Mouse events flagged as over UI are dropped. The
 * rest are turned into globe surface points by a raycast against the globe collider and passed to
 * the move, click and double-click handlers. Ghost selection, route history and multiplayer player
 * updates only mark journeys dirty.
 */
using UnityEngine;

using UserInputConstants = Game.UserInput.Constants;

namespace Game
{
    public partial class GlobeController
    {
        private DynamicEventHelper _eventHelper = new DynamicEventHelper();

        internal void Awake_EventResponses()
        {
            _eventHelper.AddListener(UserInputConstants.kEvent_UserMovedMouse,
                (object source, DynamicEvent.Args args) =>
                {
                    var data = args.data;

                    // Events raised while the pointer is over UI are ignored, so UI clicks never
                    // reach the globe; each payload must carry a bool "isUI" and a Vector2
                    // "screenPos".
                    if ((bool) data["isUI"] == false)
                    {
                        OnPlayerMovedMouse((Vector2) data["screenPos"]);
                    }
                });

            _eventHelper.AddListener(UserInputConstants.kEvent_UserClickedMouse,
                (object source, DynamicEvent.Args args) =>
                {
                    var data = args.data;

                    if ((bool) data["isUI"] == false)
                    {
                        OnPlayerClicked((Vector2) data["screenPos"]);
                    }
                });

            _eventHelper.AddListener(UserInputConstants.kEvent_UserDoubleClickedMouse,
                (object source, DynamicEvent.Args args) =>
                {
                    var data = args.data;

                    if ((bool) data["isUI"] == false)
                    {
                        OnPlayerDoubleClicked((Vector2) data["screenPos"]);
                    }
                });

            // Both event names share one handler that only marks journey appearance dirty.
            _eventHelper.AddListeners(new[]
                {
                    "GlobeMultiplayerGhostSelectionChanged",
                    "PlayerRouteHistoryChanged",
                },
                (object source, DynamicEvent.Args args) => MarkJourneyAppearanceDirty());

            _eventHelper.AddListener("MultiplayerCollectionPlayersUpdated",
                (object source, DynamicEvent.Args data) => OnMultiplayerCollectionUpdated());
        }

        internal void OnDestroy_EventResponses()
        {
            _eventHelper.RemoveAllListeners();
        }
        
        /// <summary>
        /// Casts a ray from the main camera through the screen point against the globe collider
        /// only. On a hit the surface point is rebuilt as origin plus hit distance along the
        /// direction; on a miss it returns false and a zero vector.
        /// </summary>
        private bool ScreenPosToGlobePos(Vector2 screenPos, out Vector3 globePos)
        {
            var ray = Camera.main.ScreenPointToRay(screenPos);
            RaycastHit hit;
            
            if (globeCollider.Raycast(ray, out hit, float.MaxValue))
            {
                globePos = ray.origin + hit.distance * ray.direction;
                return true;
            }

            globePos = Vector3.zero;
            return false;
        }

        private void OnPlayerMovedMouse(Vector2 mouseScreenPos)
        {
            // The move handler runs even when the ray misses, so moving off the globe clears the
            // hovered city.
            if (globeInteractionEnabled)
            {
                Vector3 mouseWorldPos;
                bool isOnGlobe = ScreenPosToGlobePos(mouseScreenPos, out mouseWorldPos);
                OnPlayerMovedMouse(isOnGlobe, mouseWorldPos);
            }
        }

        private void OnPlayerClicked(Vector2 clickScreenPos)
        {
            Vector3 worldPos;
            // Clicks that miss the globe, or arrive while interaction is disabled, do nothing at
            // all.
            if (globeInteractionEnabled && ScreenPosToGlobePos(clickScreenPos, out worldPos))
            {
                OnPlayerClickedOnGlobe(worldPos);
            }
        }

        private void OnPlayerDoubleClicked(Vector2 clickScreenPos)
        {
            Vector3 worldPos;
            if (globeInteractionEnabled && ScreenPosToGlobePos(clickScreenPos, out worldPos))
            {
                OnPlayerDoubleClickedOnGlobe(worldPos);
            }
        }

        private void OnMultiplayerCollectionUpdated()
        {
            this.MarkJourneyAppearanceDirty();
        }
    }
}
