/*
 * Event names for cloud menu choices: city-menu options (market, bank, hotel, travel, explore),
 * travel-menu options (newspaper, converse, attend to Fogg, restart after death) and a transport
 * animation step. Each value is the constant's name without its kEvent_ prefix.
 */
namespace GameViews.Cloud
{
	public static class Constants {
		public const string kEvent_CityMenuMarketChosen = "CityMenuMarketChosen";
		public const string kEvent_CityMenuBankChosen = "CityMenuBankChosen";
		public const string kEvent_CityMenuHotelChosen = "CityMenuHotelChosen";
		public const string kEvent_CityMenuTravelChosen = "CityMenuTravelChosen";
		public const string kEvent_CityMenuExploreChosen = "CityMenuExploreChosen";
		public const string kEvent_TravelMenuNewspaperChosen = "TravelMenuNewspaperChosen";
		public const string kEvent_TravelMenuConverseChosen = "TravelMenuConverseChosen";
		public const string kEvent_TravelMenuAttendToFoggChosen = "TravelMenuAttendToFoggChosen";
		public const string kEvent_TravelMenuRequestedPostDeathRestart = "TravelMenuRequestedPostDeathRestart";
		public const string kEvent_TransportAnimationDidStep = "TransportAnimationDidStep";
	}
}
