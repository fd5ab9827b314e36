using System.Collections.Generic;
using System.Linq;
using GameResources.MapData;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Journey reveal set data.
	/// An immutable value type that contains a list of journeys and a dictionary of collections from a city to the journeys starting at that city that should be revealed as a result of revealing the collection of journeys stored in the instance.
	/// </summary>
	public class JourneyRevealSetData
	{
		/// <summary>
		/// Creates a list of journey reveal data sets for the given journeys.
		/// Returns a list where each element contains a collection of journeys which form a connected graph and a dictionary that gives the relationship between the cities in the journeys and the journeys that can be revealed as a result of revealing all the journeys in the graph.
		/// </summary>
		/// <returns>The journey reveal data.</returns>
		/// <param name="revealJourneys">The journeys to be revealed.</param>
		public static IList<JourneyRevealSetData> CreateJourneyRevealData(ICollection<IJourneyInfo> revealJourneys)
		{
			IList<JourneyRevealSetData> retVal = new List<JourneyRevealSetData>();

			// Sorting by distance east of London makes each new set begin at the westernmost
			// journey still unclaimed. The original collection is copied, so removals below leave
			// the caller's collection untouched.
			IList<IJourneyInfo> remainingJourneys = revealJourneys.ToList().OrderBy(journey => journey.startCity.distanceEastOfLondon).ToList();

			//Generate journey sets.  A journey set is a set of journeys where all the journeys in the set form a connected graph, and have a given start city;
			IList<JourneySetProtoData> journeySets = new List<JourneySetProtoData>();
			// This list is shared across every set and cleared on each scan pass. It holds only
			// the journeys claimed in the current pass.
			IList<IJourneyInfo> journeysFound = new List<IJourneyInfo>();
			while(remainingJourneys.Count > 0)
			{
				var journey = new JourneySetProtoData();
				IList<IJourneyInfo> journeysInSet = new List<IJourneyInfo>();
				ISet<ICityInfo> citiesOnRoute = new HashSet<ICityInfo>();
				journey.journeysInSet = journeysInSet;
				journey.citiesOnRoute = citiesOnRoute;
				// The seed is the westernmost remaining journey's start city. It is added to the
				// route directly, so the first scan pass always claims at least that journey and
				// the outer loop always terminates.
				ICityInfo startCity = remainingJourneys.First().startCity;
				citiesOnRoute.Add(startCity);
				journeysInSet.Clear();

				//While we find at least 1 journey starting at the cities on route, keep scanning:
				do
				{
					// Journeys are removed only after the foreach ends, because changing
					// remainingJourneys while enumerating it would throw.
					journeysFound.Clear();
					foreach(IJourneyInfo journey2 in remainingJourneys)
					{
						if(citiesOnRoute.Contains(journey2.startCity))
						{
							journeysInSet.Add(journey2);
							journeysFound.Add(journey2);
							// Via cities and the destination join the route, so later passes pick
							// up journeys that branch off mid-route as well as at the end.
							citiesOnRoute.UnionWith(journey2.viaCities.Select(viaCityInfo => viaCityInfo.viaCity));
							citiesOnRoute.Add(journey2.destinationCity);
						}
					}

					//All the journeys we found to start at cities on route are themselves part of the journey, so they're now on the route:
					foreach(var journey2 in journeysFound)
					{
						remainingJourneys.Remove(journey2);
					}
				} while(journeysFound.Count > 0);

				journeySets.Add(journey);
			}

			//Having generated all our journey sets, now we combine those journeys starting at a given city into a single group.  This is an expensive merging step, but it does guarantee correctness.  This could be expensive for very complex journey sets with many journeys, but those are much less common than simple journeysets with 1 journey, and that group of single journeys will dominate for our usage, so we're safe.
			while(true)
			{
				// The count is captured once per sweep. Every removal breaks out of both loops, so
				// a stale count is never used after a RemoveAt.
				int count = journeySets.Count;
				bool mergedJourneys = false;
				for(int groupsIndex = 0; groupsIndex < count; groupsIndex ++)
				{
					for(int mergeIntoIndex = 0; mergeIntoIndex < count; mergeIntoIndex ++)
					{
						if(mergeIntoIndex != groupsIndex)
						{
							JourneySetProtoData mergeIntoGroup = journeySets[mergeIntoIndex];
							JourneySetProtoData mergedGroup = journeySets[groupsIndex];
							// A set that starts at a city lying on another set's route is folded
							// into that set. This links a western set that reaches the start of a
							// set seeded later, which the scan phase cannot do because the later
							// set's journeys were already claimed.
							if(mergeIntoGroup.citiesOnRoute.Contains(mergedGroup.startCity))
							{
								// JourneySetProtoData is a struct, but its fields are references.
								// Merging through this copy therefore updates the list and set
								// still held in journeySets.
								mergeIntoGroup.Merge(mergedGroup);
								journeySets.RemoveAt(groupsIndex);
								mergedJourneys = true;
								// After any removal the indices are stale, so the sweep restarts
								// from the beginning. Worst case is roughly cubic in the number of
								// sets.
								break;
							}
						}
					}

					if(mergedJourneys)
					{
						break;
					}
				}

				//If we didn't combine any journeys, we're done:
				if(!mergedJourneys)
				{
					break;
				}
			}

			//We now have all our journey sets.  Now we iterate over them, and create a dictionary by start city of all the journeys starting at that city:
			foreach(JourneySetProtoData journeySet in journeySets)
			{
				IDictionary<ICityInfo, ICollection<IJourneyInfo>> journeysToRevealByCity = new Dictionary<ICityInfo, ICollection<IJourneyInfo>>();
				foreach(IJourneyInfo journeyInSet in journeySet.journeysInSet)
				{
					ICityInfo cityInfo = journeyInSet.startCity;
					if(!journeysToRevealByCity.ContainsKey(cityInfo))
					{
						journeysToRevealByCity[cityInfo] = new List<IJourneyInfo>();
					}
					journeysToRevealByCity[cityInfo].Add(journeyInSet);
				}

				// The set's start city is its first journey's start city, which is the seed city
				// of the set that absorbed the others.
				retVal.Add(new JourneyRevealSetData(journeySet.startCity, journeysToRevealByCity));
			}

			//Finally, we reorder the journeys so we always reveal the leftmost ones first:
			retVal = retVal.ToList().OrderBy(journeySetData => journeySetData, new Utils.ComparisonComparer<JourneyRevealSetData>((JourneyRevealSetData lhs, JourneyRevealSetData rhs) => 
				{
					// Sets are ordered west to east by start city. On a tie, the set with the
					// larger total surface distance comes first, because rhs minus lhs gives a
					// descending order.
					float startCityDiff = lhs.startCity.distanceEastOfLondon - rhs.startCity.distanceEastOfLondon;
					if (startCityDiff != 0f) {
						// Mathf.Sign returns 1 for zero. Ties on distance are caught by the check
						// above, but equal surface totals compare as 1, never 0.
						return (int)Mathf.Sign (startCityDiff);
					}

					float lhsSurfaceDistance = lhs.journeysToReveal.Sum (journeyInfo => journeyInfo.surfaceDistance);
					float rhsSurfaceDistance = rhs.journeysToReveal.Sum (journeyInfo => journeyInfo.surfaceDistance);
					float surfaceDistanceDiff = rhsSurfaceDistance - lhsSurfaceDistance;
					return (int)Mathf.Sign (surfaceDistanceDiff);
				})).ToList();

			return retVal;
		}

		private JourneyRevealSetData(ICityInfo startCity, IDictionary<ICityInfo, ICollection<IJourneyInfo>> journeysToRevealByCity)
		{
			_startCity = startCity;
			_journeysToRevealByCity = journeysToRevealByCity;
		}

		/// <summary>
		/// The start city.
		/// This is typically the city you should reveal when first arriving in that city.
		/// </summary>
		public ICityInfo startCity { get { return _startCity; } }
		/// <summary>
		/// The journeys to reveal dictionary.
		/// Returns a dictionary by city of the journeys starting at that city that should be revealed. Given startCity, you can reveal all the additional journeys by iterating the values of this collection, and enumerating the collections in each entry retrieved.
		/// </summary>
		/// <value>The journeys to reveal.</value>
		public IDictionary<ICityInfo, ICollection<IJourneyInfo>> journeysToRevealByCity { get { return _journeysToRevealByCity; } }
		/// <summary>
		/// Every journey in the journeyset data.
		/// </summary>
		/// <value>The journeys to reveal.</value>
		public IEnumerable<IJourneyInfo> journeysToReveal 
		{
			get
			{
				// A new list is built on every access. Callers that enumerate this repeatedly pay
				// for the copy each time.
				IList<IJourneyInfo> retVal = new List<IJourneyInfo>();
				foreach(var journeyList in journeysToRevealByCity.Values)
				{
					foreach(var journey in journeyList)
					{
						retVal.Add(journey);
					}
				}
				return retVal;
			}
		}

		/// <summary>
		/// The internal data structure for building a journey set, that represents a graph of cities that lead between each other.
		/// </summary>
		private struct JourneySetProtoData
		{
			public ICityInfo startCity
			{
				get
				{
					// This throws if journeysInSet is empty. Sets built above always hold at least
					// their seed journey.
					return journeysInSet[0].startCity;
				}
			}

			public void Merge(JourneySetProtoData mergeData)
			{
				journeysInSet.AddRange(mergeData.journeysInSet);
				citiesOnRoute.UnionWith(mergeData.citiesOnRoute);
			}

			public IList<IJourneyInfo> journeysInSet;
			public ISet<ICityInfo> citiesOnRoute;
		}

		private bool GetIsValid()
		{
			//Basic object is valid:
			bool isValid = startCity != null;
			isValid = isValid && journeysToRevealByCity != null;
			isValid = isValid && journeysToRevealByCity.Count > 0;
			// A valid object must have its start city among the dictionary keys.
			isValid = isValid && journeysToRevealByCity.ContainsKey(startCity);

			if(isValid)
			{
				//At this point, we know we've got an object that is viably constructed, now do some validation on the data contained therein.

				//Validate all journeys in the journey set lead to each other, and record all the cities on route for it:
				ISet<ICityInfo> citiesOnRoute = new HashSet<ICityInfo>();
				citiesOnRoute.Add(startCity);
				foreach(KeyValuePair<ICityInfo, ICollection<IJourneyInfo>> entry in journeysToRevealByCity)
				{
					ICityInfo cityInfo = entry.Key;
					ICollection<IJourneyInfo> journeys = entry.Value;
					isValid = isValid && (cityInfo != null);
					isValid = isValid && (journeys != null);
					if(isValid)
					{
						foreach(IJourneyInfo journey in journeys)
						{
							isValid = isValid && journey != null;
							isValid = isValid && journey.startCity == cityInfo;
							if(isValid)
							{
								citiesOnRoute.UnionWith(journey.viaCities.Select(viaCityInfo => viaCityInfo.viaCity));
								citiesOnRoute.Add(journey.destinationCity);
							}
							else
							{
								break;
							}
						}
					}
					else
					{
						break;
					}
				}

				//Validate the result of all this hard work:
				if(isValid)
				{
					//The dictionary validates if for each city, there is a route to that city from start.  That will be true if the loop below succeeds:
					foreach(KeyValuePair<ICityInfo, ICollection<IJourneyInfo>> entry in journeysToRevealByCity)
					{
						ICityInfo cityInfo = entry.Key;
						// Every key city must be the start city or lie on some journey's route,
						// otherwise its journeys are unreachable from the start.
						isValid &= cityInfo == startCity || citiesOnRoute.Contains(cityInfo);
						if(!isValid)
						{
							break;
						}
					}
				}
			}

			return isValid;
		}

		ICityInfo _startCity;
		IDictionary<ICityInfo, ICollection<IJourneyInfo>> _journeysToRevealByCity;
	}
}
