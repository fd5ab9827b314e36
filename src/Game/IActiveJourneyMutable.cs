/*
 * Extends the read-only view of the player's journey with setters, story-section counters and
 * content flags, the cast met on a given day, and methods that change the journey's arrival time,
 * length or destination. A class that implements it serves both views through one object.
 */
using System.Collections.Generic;
using GameResources.Conversation;
using GameResources.MapData;
using GameData.Journeys;

namespace Game {

	/// <summary>
	/// The journey the player is on, with its progress and story bookkeeping open to change.
	/// </summary>
	public interface IActiveJourneyMutable : IActiveJourney {
		/// <summary>
		/// These two redeclare base properties with setters; through an IActiveJourney reference
		/// only their getters are reachable.
		/// </summary>
		new string transportTitle {get; set;}
		new double overallProgress {get; set;}
		int numberOfStorySections {get;}
		bool seenDepartureContent {get; set;}
		int journeyStorySectionsTold {get; set;}
		bool haveTalkedToFogg {get; set;}
		int dayOfContentLastSeen {get;}
		bool departureContentPending {get;}
		bool firstContentShown {get;}
		bool lastContentShown {get;}
		bool performedPassDayActivity {get;}
		Utils.Time timeOfNextStoryChunk {get;}
		JourneyWithTimeScale journeyWithTiming {get;}
		double nextStorySectionProgress {get;}
		void ChangeArrivalTimeBy(Utils.Time timeDelta, Utils.Time currentTime);
		void ChangeJourneyTo(ICityInfo newDestinationCity, int daysOfStory, Utils.Time currentTime, IJourneyInfo journeyToCopy);
		void ChangeJourneyLengthBy(int daysToTravel);
		void ChangeJourneyLengthRemainingTo(int daysToTravel);
		IDictionary<string, ICastMember> ConverseCharacterDataOnDay(int dayNumber);
		void DisableTravelMenu(bool disable);
	}
}
