namespace GameResources.MapData.RouteFinder
{

	///
	/// Represents a single point on the route to a particular destination. Basically records which route we took,
	/// when we arrived at each city and what the incoming journey was.
	///
	public class ComputedRouteElement
	{
		public int _arrivalDayNumber;
		public IJourneyInfo _incomingJourney;

		public ICityInfo _city;


		public ComputedRouteElement (ICityInfo arrivesAtCity, int onDay, IJourneyInfo viaJourney)
		{
			_city = arrivesAtCity;
			_arrivalDayNumber = onDay;
			_incomingJourney = viaJourney;
		}


		public int arrivalDayNumber { get{return _arrivalDayNumber;} }

		public ICityInfo city { get {return _city;} }

		public IJourneyInfo incomingJourney { get { return _incomingJourney; } }

        //Just for temporary debugging
		public string description { get{return city.name + " (on day " + arrivalDayNumber + ") (arriving via " + _incomingJourney.name; } }
	}
}
