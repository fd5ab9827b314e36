/*
 * Exposes the multiplayer ghost selections as properties of this controller, storing them on the
 * globe view's multiplayer manager rather than here. The journey appearance pass reads these
 * ghosts to build its ghost sets. RefreshRouteHistory only marks journeys dirty, so the next
 * Update recomputes them.
 */
using GameData.Multiplayer;
using GameViews.Globe;
using GameViews.Story;

namespace Game
{
    public partial class GlobeController
    {
        public void RefreshRouteHistory()
        {
            MarkJourneyAppearanceDirty();
        }

        private static IStoryView storyView => GameViews.Static.storyView;

        /// <summary>
        /// Reads and writes go straight to globeView.multiplayerManager, so globeView must be set
        /// before any of these properties is used.
        /// </summary>
        public Ghost selectedGhost
        {
            get => globeView.multiplayerManager.selectedGhost;
            set => globeView.multiplayerManager.selectedGhost = value;
        }

        public IGhostGroup selectedGhostGroup
        {
            get => globeView.multiplayerManager.selectedGhostGroup;
            set => globeView.multiplayerManager.selectedGhostGroup = value;
        }

        public Ghost previousRouteGhost
        {
            get => globeView.multiplayerManager.previousRouteGhost;
            set => globeView.multiplayerManager.previousRouteGhost = value;
        }

        public void DeselectGhost()
        {
            this.selectedGhostGroup = null;
        }
    }
}
