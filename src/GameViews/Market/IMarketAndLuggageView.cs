/*
 * Market view that shows either market and luggage together or luggage only, with enter and back
 * key handling.
 */
namespace GameViews.Market
{
	public enum MarketAndLuggageViewMode {
		MarketAndLuggage,
		Luggage
	}

	public interface IMarketAndLuggageView : IShowHideView {		
		void PressEnterKey();
		void PressBackKey();
        void ShowMarketAndLuggageViews();
		void ShowLuggageView();
		MarketAndLuggageViewMode mode { get; }
	}
}
