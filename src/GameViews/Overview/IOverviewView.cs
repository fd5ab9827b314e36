/*
 * Overview view with a mode, a toggle for its button, and entry points into share and
 * game-complete modes.
 */
namespace GameViews.Overview
{
    using GameData.Clues;
    using GameData.Multiplayer;
    using GameResources.MapData;

    public interface IOverviewView : IShowHideView {
        OverviewView.OverviewViewMode mode { get; }
        bool showOverviewButton { get; set; }
        void OpenInShareMode();
        void OpenInGameCompleteMode();
    }
}
