/*
 * Holds one route as an ordered list of stages. The first stage is the start city on the departure
 * day, with no incoming journey; each later stage records a city reached, its arrival day and the
 * journey taken. The constructors are private, so routes are made through the two static
 * factories. Extending a route builds a new route from the old one's stages plus one stage,
 * carrying the approximated and meridian flags forward with OR. The properties read start and end
 * data from the first and last stages.
 */
using System.Collections.Generic;
using System.Linq;


namespace GameResources.MapData.RouteFinder
{
	///
	/// Represents how the player struck on a particular route to a city. Responsible for keeping lots
	/// of info in the form of ComputedRouteElement structures, to allow arrival times to be
	/// considered.
	///
	public class ComputedRoute
	{
		private bool _approximated;
		/// <summary>
		/// Index 0 is the start city with a null incoming journey, and each later entry adds one
		/// leg, so a route of n legs has n + 1 stages.
		/// </summary>
		private List<ComputedRouteElement> _routeStages;
		private bool _crossesMeridianLine;


		private ComputedRoute (ICityInfo startCity, int dayNumber)
		{
			_routeStages = new List<ComputedRouteElement>();
			_routeStages.Add( new ComputedRouteElement(startCity, dayNumber, null) );
		}


		private ComputedRoute (ComputedRoute existingRoute, ICityInfo newCity, int newCityDayNumber, IJourneyInfo journey, bool isThisLegApproximated)
		{
			_routeStages = existingRoute._routeStages.CopyShallow();
			_approximated = existingRoute.approximated || isThisLegApproximated;
            // A leg counts as crossing when it starts more than 0.75 east of London and ends less
            // than 0.25 east, for example 0.8 to 0.1; once set, the flag carries to every
            // extension.
            _crossesMeridianLine = (existingRoute.crossesMeridianLine)
                       || ((journey.startCity.distanceEastOfLondon > 0.75f) && (journey.destinationCity.distanceEastOfLondon < 0.25f));
			_routeStages.Add( new ComputedRouteElement(newCity, newCityDayNumber, journey) );
		}


		public bool approximated { get {return _approximated;} }

		public IList<IJourneyInfo> journeys
		{ get {
			IList<IJourneyInfo> list = new List<IJourneyInfo>();
			foreach ( ComputedRouteElement elem in _routeStages )
			{
				IJourneyInfo j = elem.incomingJourney;
				if ( j != null ) list.Add( j );
			}
			return list.AsReadOnly();
		}}

		/// <summary>
		/// Lists the start city, then for each leg its via cities followed by its destination.
		/// </summary>
		public IList<ICityInfo> citiesOnRoute
		{ get {
			IList<ICityInfo> list = new List<ICityInfo>();
			foreach ( ComputedRouteElement elem in _routeStages )
			{
				IJourneyInfo j = elem.incomingJourney;
				if ( j != null )
				{
					foreach ( IViaCityInfo city in j.viaCities ) list.Add( city.viaCity );
				}
				list.Add( elem.city );
			}
			return list.AsReadOnly();
		}}

		/// <summary>
		/// Null for a route holding only its start city, since that stage has no incoming journey.
		/// </summary>
		public IJourneyInfo lastJourney { get {return _routeStages.Last().incomingJourney;} }

		/// <summary>
		/// Example: departing on day 3 and arriving on day 10 gives 7.
		/// </summary>
		public int durationOfRouteInDays { get { return arrivalDayNumber - departDayNumber; } }

		public int departDayNumber { get {return _routeStages[0].arrivalDayNumber;} }
		public ICityInfo startCity { get {return _routeStages[0].city;} }

		public int arrivalDayNumber { get {return _routeStages.Last().arrivalDayNumber;} }
		public ICityInfo endCity { get {return _routeStages.Last().city;} }

		public bool crossesMeridianLine {get { return _crossesMeridianLine; }}



		//-----------------------------------------------//
		//         INTERNAL STATIC FACTORY METHODS       //
		//-----------------------------------------------//


        ///
        /// Create a new route
        ///
		public static ComputedRoute CreateWithStartingCityOnDay (ICityInfo city, int dayNumber)
		{
			return new ComputedRoute( city, dayNumber );
		}

        ///
        /// Create a route based on extending an exisiting route (adding a new city to it).
        ///

		public static ComputedRoute CreateByExtendingRoute (ComputedRoute existingRoute,
		                                                    ICityInfo newCity,
		                                                    int newCityDayNumber,
		                                                    IJourneyInfo journey,
		                                                    bool isThisLegApproximated)
		{
			return new ComputedRoute( existingRoute, newCity, newCityDayNumber, journey, isThisLegApproximated );
		}
	}
}
