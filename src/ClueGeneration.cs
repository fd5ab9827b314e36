/*
 * Builds hint clues that a named speaker can give the player about a city or a journey.
 * ClueAboutCity and ClueAboutJourney gather candidates from ClueForCityOfType and the two private
 * journey builders, then pick one at random and stamp the speaker's name on it. Most builders skip
 * a candidate when the supplied list of existing clues already covers it, through the
 * DoExistingClues checks. Reachability comes from DoesRouteExistFrom, which builds a
 * generous-information RouteFinder from the player's next scheduled city for the current day. The
 * class holds no state of its own and reads game, game data and player afresh through static
 * accessors on each use.
 */
using System.Collections.Generic;
using UnityEngine;

using Clue = GameData.Clues.Clue;
using IMarket = GameData.IMarket;
using IFact = GameResources.Facts.IFact;
using ItemType = GameResources.Items.ItemType;
using IItem = GameResources.Items.IItem;
using ICityInfo = GameResources.MapData.ICityInfo;
using IJourneyInfo = GameResources.MapData.IJourneyInfo;
using RouteFinder = GameResources.MapData.RouteFinder.RouteFinder;
using ComputedRoute = GameResources.MapData.RouteFinder.ComputedRoute;
using GenerousCriteria = Game.Player.GenerousCriteria;


public class ClueGeneration : MonoBehaviour, IClueGeneration
{
	/// <summary>
	/// These accessors look up the shared static objects on every use, so a change to
	/// Game.Static.game or GameData.Static.gameData is seen at once.
	/// </summary>
	private static Game.IGame game { get { return Game.Static.game; } }
	private GameData.IGameData gameData { get { return GameData.Static.gameData; } }
	private Game.Player.IPlayer player { get { return game.player; } }


	public Clue ClueAboutCity(ICityInfo city, IList<Clue> preExistingClues, string speakerName)
	{
		// London goes straight to the best-route clue, so it skips the reachability test and the
		// speaker-name stamping below.
		if (city.isLondon) {
			return ClueAboutBestRouteTo(city);
		}

		if (!CanPlayerReach(city)) {
			return null;
		}

		List<Clue> eligibleClues = new List<Clue>();

		Clue.ClueType clueTypeToUse;
		if (city == player.nextScheduledCity) {
			clueTypeToUse = Clue.ClueType.CityFact;
		}
		else {
			clueTypeToUse = Clue.ClueType.DataCityUnavailableFeatures;
		}
		// Relies on the ClueType enum order: every type from the starting value up to FinalClueType is
		// tried. Starting at CityFact includes city facts only for the next scheduled city. Other
		// cities start at DataCityUnavailableFeatures, so reordering the enum changes which clue
		// types are offered.
		for (Clue.ClueType clueType = clueTypeToUse; clueType < Clue.ClueType.FinalClueType; clueType++) {

			IList<Clue> cluesAboutCity = ClueForCityOfType(city, clueType, preExistingClues);
			if (cluesAboutCity.Count > 0) {
				eligibleClues.AddRange(cluesAboutCity);
			}
		}

		// The picked clue is null-checked because the picker can yield no clue.
		Clue clue = gameData.random.PickViableElementFromArray(eligibleClues, 0.9f);

		if (clue != null) {
			clue.sourcePersonName = speakerName;
		}

		return clue;
	}


	public Clue ClueAboutJourney(IJourneyInfo journey, IList<Clue> preExistingClues, string speakerName)
	{
		// The null start city is tested first so that CanPlayerReach never receives null.
		if (journey.startCity == null || !CanPlayerReach(journey.startCity)) {
			return null;
		}

		List<Clue> eligibleClues = new List<Clue>();

		// At most two candidates are collected, one of each journey kind, and one of them is
		// chosen at random.
		Clue journeyClue = ClueForJourneyWithExistingClues(journey, preExistingClues);
		if (journeyClue != null) {
			eligibleClues.Add(journeyClue);
		}

		Clue journeyConnectionClue = ClueForJourneyConnectionForWithExistingClues(journey, preExistingClues);
		if (journeyConnectionClue != null) {
			eligibleClues.Add(journeyConnectionClue);
		}

		Clue clue = null;

		if (eligibleClues.Count > 0) {
			clue = eligibleClues.GetRandomItem();
			if (clue != null) {
				clue.sourcePersonName = speakerName;
			}
		}

		return clue;
	}


	/// <summary>
	/// Handles one clue type per call and returns a fresh list, which is empty when that type has
	/// nothing new to say about the city.
	/// </summary>
	public IList<Clue> ClueForCityOfType(ICityInfo city, Clue.ClueType clueType, IList<Clue> existingClues)
	{
		List<Clue> eligibleClues = new List<Clue>();

		if (clueType == Clue.ClueType.CityFact) {

			IFact fact = GameResources.Static.factData.FactForCity(city);
			if (fact != null)
				eligibleClues.AddRange(fact.CluesBasedOnFact(existingClues));
		}
		else if (
			(clueType == Clue.ClueType.DataCityUnavailableFeatures) && (! city.hasMarket || ! city.hasBank || ! city.hasHotel) &&
			! DoExistingCluesIncludeOneOfType(existingClues, clueType)
			) {
			// This branch is taken only when the city lacks a market, a bank or a hotel and no
			// clue of this type exists in the list for any city; otherwise the later branches
			// don't match this type and the list comes back empty.
			eligibleClues.Add(Clue.CreateClueWithType(Clue.ClueType.DataCityUnavailableFeatures, city));
		}
		else if (clueType == Clue.ClueType.DataCityMarketPreciousItemAvailable) {
			IMarket market = gameData.markets.MarketForCity(city);
			// make a copy to ensure we aren't changing the underlying object
			List<GameData.MarketItem> marketItems = new List<GameData.MarketItem>(market.items);
			foreach (GameData.MarketItem marketItem in marketItems) {
				IItem item = marketItem.item;
				// Only Precious and Trading items are considered, and an item the player already
				// carries is skipped.
				if (item.type != ItemType.Precious && item.type != ItemType.Trading)
					continue;

				bool playerHasItem = player.CarriedQuantityOfItem(item) > 0;

				if (playerHasItem)
					continue;

				ICityInfo premiumMarketCity = gameData.markets.PremiumMarketForItemFromCity(item, city);
				// The item qualifies only if some premium market city exists for it, a route leads
				// there from this city, and no clue of this type already names the same item.
				if (premiumMarketCity != null &&
					DoesRouteExistFrom(city, gameData.markets.PremiumMarketForItemFromCity(item, city)) &&
					!DoExistingCluesIncludeOneOfTypeAboutItem(existingClues, clueType, item)) {
					Clue clue = Clue.CreateClueForPreciousItemAvailableItemAtCity(item, city);
					eligibleClues.Add(clue);
				}
			}
		}
		else if (clueType == Clue.ClueType.DataCityMarketCanSellForGoodMoney) {
			// The Strict criteria decide which carried items count as worth selling here; Precious
			// and Story items are then excluded along with items already clued.
			ICollection<IItem> items = player.ItemsWorthSellingIn(city, GenerousCriteria.Strict);

			foreach (IItem item in items) {
				if (item.type != ItemType.Precious & item.type != ItemType.Story &&
					!DoExistingCluesIncludeOneOfTypeAboutItem(existingClues, clueType, item)) {
					Clue clue = Clue.CreateClueForItemSellingForGoodMoneyAtCity(item, city);
					eligibleClues.Add(clue);
				}
			}
		}
		else if (clueType == Clue.ClueType.DataBestRouteToYIsViaX) {
			// Only one best-route clue may exist in the list, whatever city it concerns.
			if (!DoExistingCluesIncludeOneOfType(existingClues, clueType)) {
				Clue clue = ClueAboutBestRouteTo(city);

				if (clue != null) {
					eligibleClues.Add(clue);
				}
			}
		}
		else if (clueType == Clue.ClueType.DataJourney || clueType == Clue.ClueType.DataJourneyConnectsWithJourney) {

			// Each outbound journey from the city contributes at most one candidate of the
			// requested kind.
			IList<IJourneyInfo> outboundJourneys = city.outboundJourneys;

			foreach (IJourneyInfo journey in outboundJourneys) {

				Clue clue = null;
				if (clueType == Clue.ClueType.DataJourney) {
					clue = ClueForJourneyWithExistingClues(journey, existingClues);
				}
				else {
					clue = ClueForJourneyConnectionForWithExistingClues(journey, existingClues);
				}
				if (clue != null) {
					eligibleClues.Add(clue);
				}
			}

		}

		return eligibleClues;
	}




	/// Get hints about specific journeys

	private Clue ClueForJourneyWithExistingClues(IJourneyInfo journey, IList<Clue> existingClues)
	{
		// The true flag is passed to JourneySuitableForCluingGivenState here, while the connection
		// builder passes false; a journey that some existing clue already applies to is never
		// offered again.
		if (player.JourneySuitableForCluingGivenState(journey, true) && !DoExistingCluesAboutJourney(existingClues, journey)) {
			Clue clue = Clue.CreateClueForJourney(journey);
			return clue;
		}

		return null;
	}


	private Clue ClueForJourneyConnectionForWithExistingClues(IJourneyInfo outboundJourney, IList<Clue> existingClues)
	{
		if (player.JourneySuitableForCluingGivenState(outboundJourney, false)) {
			// player already knows about this journey for the required state, so no point giving information about how to get there
			return null;
		}

		if (outboundJourney.info.departuresPerWeek >= 6)
			return null;		// don't provide this type of clue for journeys that link widely; there are too many to meaningfully say and it feels cheap.

		// The first visible inbound journey that passes every test wins. For example, an inbound
		// journey reaching town A at 10:00 fits an outbound journey leaving A at 11:30, provided
		// it belongs to a different journey set, doesn't start at the outbound's destination, and
		// its own start is reachable from the player's next scheduled city.
		foreach (IJourneyInfo inboundJourney in player.visibleJourneysWorldwide) {

			if (inboundJourney.destinationCity == outboundJourney.startCity &&
				inboundJourney.info.arrivalTime < outboundJourney.info.departureTime &&
				inboundJourney.info.journeySet != outboundJourney.info.journeySet &&
				inboundJourney.startCity != outboundJourney.destinationCity &&				// don't suggest connections that simply involve a round trip
				! DoExistingCluesAboutJourneyConnectionsFor(existingClues, outboundJourney) &&
				DoesRouteExistFrom(player.nextScheduledCity, inboundJourney.startCity)
				) {
				return Clue.CreateClueForJourneyConnectingWellWithPreviousJourney(outboundJourney, inboundJourney);
			}
		}

		return null;
	}


	/// Dedup Methods, to reduce the interestingness of repeated clues.

	private bool DoExistingCluesIncludeOneOfType(IList<Clue> existingClues, Clue.ClueType clueType)
	{
		// A null list is treated as empty, so every check returns false for it.
		if (existingClues != null) {
			foreach (Clue existingClue in existingClues) {
				if (existingClue.clueType == clueType)
					return true;
			}
		}

		return false;
	}


	public bool DoExistingCluesIncludeFact(IList<Clue> existingClues, string fact)
	{
		if (existingClues != null) {
			foreach (Clue existingClue in existingClues) {
				// Facts are matched by their full text with ordinal string equality and only
				// against CityFact clues.
				if (existingClue.clueType == Clue.ClueType.CityFact && fact == existingClue.text)
					return true;
			}
		}

		return false;
	}


	private bool DoExistingCluesAboutJourney(IList<Clue> existingClues, IJourneyInfo journey)
	{
		if (existingClues != null) {
			foreach (Clue existingClue in existingClues) {
				if (existingClue.AppliesToJourney(journey))
					return true;
			}
		}

		return false;
	}


	private bool DoExistingCluesAboutJourneyConnectionsFor(IList<Clue> existingClues, IJourneyInfo journey)
	{
		if (existingClues != null) {
			foreach (Clue existingClue in existingClues) {
				if (existingClue.clueType == Clue.ClueType.DataJourneyConnectsWithJourney && existingClue.AppliesToJourney(journey))
					return true;
			}
		}

		return false;
	}


	private bool DoExistingCluesIncludeOneOfTypeAboutItem(IList<Clue> existingClues, Clue.ClueType clueType, IItem itemName)
	{
		if (existingClues != null) {
			foreach (Clue existingClue in existingClues) {
				// Because IItem is an interface, == here compares references, so two distinct
				// objects describing the same item don't match.
				if (existingClue.clueType == clueType && existingClue.item == itemName)
					return true;
			}
		}

		return false;
	}


	/// Other methods

	private Clue ClueAboutBestRouteTo(ICityInfo endCity)
	{
		ICityInfo startCity = player.nextScheduledCity;
		// Gives up when the destination lies more than 0.5 east of the start, measured in
		// distanceEastOfLondon. With the start at 0.5 and the end at 1.2, the difference is 0.7,
		// so no clue is given.
		if (endCity.distanceEastOfLondon - startCity.distanceEastOfLondon > 0.5f) {
			// e.g. Hull, Edinburgh - there are no long-distance trips in the data from this.
			return null;
		}
		int day = player.dayNumber;
		RouteFinder bestRouteGenerousInfo = RouteFinder.CreateUsingGenerousInformation(startCity, endCity, day);

		ComputedRoute bestRoute = bestRouteGenerousInfo.bestRoute;

		if (bestRoute == null)
			return null;

		// Three or more cities are needed so that at least one city lies strictly between the
		// start and the end.
		if (bestRoute.citiesOnRoute.Count < 3) {
			return null;
		}

		if (bestRoute.crossesMeridianLine) {
			// my code knows how to handle computing the route, but not in a good way, so we'll avoid this one.
			return null;
		}

		// Index 0, the start city, is never chosen. With three cities, Count - 2 is 1, so index 1
		// is used directly rather than asking RandomInt for a range whose bounds are equal.
		int midCityIndex = bestRoute.citiesOnRoute.Count - 2 == 1 ? 1 : Utils.Random.RandomInt(1, bestRoute.citiesOnRoute.Count - 2);
		ICityInfo routeThroughCity = bestRoute.citiesOnRoute[midCityIndex];

		Clue clue = Clue.CreateClueForCityReachableViaCity(endCity, routeThroughCity);

		return clue;
	}




	private static GameResources.MapData.IMapData mapData { get { return GameResources.Static.mapData; } }



	private bool CanPlayerReach(ICityInfo city)
	{
		// Reachability is always judged from the next scheduled city, not from wherever the player
		// is now.
		return DoesRouteExistFrom(player.nextScheduledCity, city);
	}

	public bool DoesRouteExistFrom(ICityInfo startCity, ICityInfo endCity)
	{
		// A full best route is computed only to test whether one exists, so each call pays the
		// whole route search cost.
		RouteFinder map = RouteFinder.CreateUsingGenerousInformation(startCity, endCity, player.dayNumber);

		if (map.bestRoute == null) {
			return false;
		}

		return true;
	}
}
