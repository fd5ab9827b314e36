/*
 * Read-only description of one map city: index, names, story knots for context, daytime,
 * overnight, bank and sleeping rough, which facilities it has, its market, audio, continent,
 * gradient and map location. It also answers east-of and distance queries against another city.
 * Outbound journeys are exposed as a flat list and grouped by destination city, with lookups for
 * one journey or all journeys to a given destination.
 */
namespace GameResources.MapData
{
    using UnityEngine;
	using System.Collections.ObjectModel;

    public interface ICityInfo {
		int index { get; }
		string name { get; }
		string displayName { get; }
		string allContextKnot { get; }
		string daytimeContentKnot { get; }
		string overnightContentKnot { get; }
		string genericOvernightKnot { get; }
		string sleepingRoughKnot { get; } // for cities with no hotel field
		bool contextFreeStory {get; }
		Vector2 location { get; }
		bool hasMarket { get; }
		bool hasHotel { get; }
		bool hasBank { get; }
		bool cantBeg { get; } // no beg option on your cloud menu
		bool isLondon { get; }
		bool isWaypoint { get; }
		bool isFakeCity { get; }
		string bankKnot { get; }
		MarketData market { get; }
		string audioRegion { get; }
		string continent { get; }
		string gradientName { get; }
		IAudioscape audioscape { get; }
        bool IsEastOf(ICityInfo otherCity);
        float DistanceFrom(ICityInfo otherCity);
		float distanceEastOfLondon { get; }
        Utils.ReadOnlyDictionary<ICityInfo, ReadOnlyCollection<IJourneyInfo>> journeysByDestinationCity { get; }
        IJourneyInfo GetOutboundJourneyTo(ICityInfo destination);
        ReadOnlyCollection<IJourneyInfo> GetOutboundJourneysTo(ICityInfo destination);
		ReadOnlyCollection<IJourneyInfo> outboundJourneys { get; }
    }

}
