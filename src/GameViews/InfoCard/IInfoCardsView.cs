/*
 * Titled list of info cards, with a subview count and a settable centre card index.
 */
namespace GameViews.InfoCard
{
    using System.Collections.Generic;

    public interface IInfoCardsView : IShowHideView {
        string title { get; set; }
        IList<InfoCard> infoCards { get; set; }
        int numInfoCardSubviews { get; }
        int centreInfoCardIndex { get; set; }
    }
}
