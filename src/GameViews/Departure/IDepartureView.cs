/*
 * Departure view for a settable journey, driven by enter and back keys.
 */
namespace GameViews.Departure
{
    using GameResources.MapData;

    public interface IDepartureView : IShowHideView {

        IJourneyInfo journey {get;set;}
        void PressEnterKey();
        void PressBackKey();
    }
}
