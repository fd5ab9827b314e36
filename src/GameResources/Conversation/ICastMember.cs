namespace GameResources.Conversation
{
    using System.Collections.ObjectModel;
    using global::GameResources.MapData;

    /// <summary>
    /// A person Fogg can talk to, with the journeys, days and variable that decide whether they can
    /// be met.
    /// </summary>
    public interface ICastMember {
		string name { get; }
		ConversationCharacterData characterImage { get; }
		string address { get; }
		string salute { get; }
		ReadOnlyCollection<string> journeyNames { get; } // Journeys on which this person is to be found
		ICityInfo departsAtCity { get; } // The city where they prefer to start a conversation.
		string lockVariable { get; } // The variable name which has to equal true in order for Fogg to converse with this person (only works on waypoints)
		/// <summary>
		/// With untilDay, bounds the meeting window; -1 on either end leaves that side open.
		/// </summary>
		int fromDay {get; } // The day of the world they can be met on. Specify -1 for 'any time'.
		int untilDay {get; } // The last day of the world they can be met on. Specify -1 for 'for ever'.
		bool isFogg { get; }
		bool IsOnJourney(IJourneyInfo journey);
		ReadOnlyCollection<string> characterManner { get; } // Tags
		/// <summary>
		/// Each inner list holds knot names read two at a time, so its length should be even.
		/// </summary>
		ReadOnlyCollection<ReadOnlyCollection<string>> questionsAndAnswers { get; } // Knot names, to be accessed in pairs
    }

}
