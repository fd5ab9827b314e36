/*
 * Runs one dialogue between the player and a cast member, who is either an ordinary NPC or Fogg.
 * It exposes the latest player line, character line and subheading, plus the topics, links and
 * items the UI may offer next. The UI reads topicsForUI, linksForUI and itemButtonsForUI, then
 * calls ContinueWithTopic, ContinueWithLink or UseItemInConversation. Those calls advance an
 * exchange counter, reorder the list of mentioned cities, draw clues from gameData.clueGeneration
 * and record them on the player. NPC talk may append a side remark whose shuffled replies become
 * the only topics until one is chosen, while Fogg talk reads its lines from game.TextFromInkAt and
 * can raise Fogg's health through items. A static reference to the newest conversation lets each
 * new one remove the previous one's game-event listeners.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;
using GameResources.Items;
using GameResources.Conversation;
using GameData;
using GameData.Clues;
using Game.Player;
using Game;
using Game.Conversation;

public class Conversation : IConversation
{
	/// <summary>
	/// Cap on items offered to an ordinary NPC over the whole conversation; availableItems
	/// subtracts _numberOfItemsUsed from it to size the offered combination.
	/// </summary>
	const int kMaxNumberOfNPCItems = 2;
	/// <summary>
	/// Same cap as above, used instead when the partner is Fogg.
	/// </summary>
	const int kMaxNumberOfFoggingItems = 3;
	/// <summary>
	/// Per-exchange weight in characterPutsInRemark: the aside threshold is exchanges times this,
	/// so it is 0.8 at two exchanges and 1.2 at three.
	/// </summary>
	const float kProbabilityOfAside = 0.4f;
	/// <summary>
	/// A side remark is appended only when the current character line is shorter than this many
	/// characters, so the combined line stays bounded.
	/// </summary>
	const int kMaxNumberOfCharactersInDialogueWhenWeAppendMoreDialogue = 120;

	// Constructor and basic properties
	//////////////////////////////////////////////////
	// 

	public ICastMember _character;
	/// <summary>
	/// Taken from the active journey; it is the first mentioned city and the first city open to
	/// discussion.
	/// </summary>
	GameResources.MapData.ICityInfo _destinationCity;
	IJourneyInfo _journey;
	string _latestPlayerDialogue;
	string _latestCharacterDialogue;
	string _latestSubheading;
	/// <summary>
	/// Counts items used in this conversation; never reset here, so the item slots only shrink.
	/// </summary>
	int _numberOfItemsUsed;
	/// <summary>
	/// When true, availableTopics lists every mentioned city and items and links are hidden; set
	/// after an NPC item or a stat-boost reply, cleared by TickOverConversation.
	/// </summary>
	bool _allowPlayerToPickAnyCity;
	/// <summary>
	/// Wind-down flag: set by game events or when an NPC runs out of things to say at the exchange
	/// limit; it blocks Fogg items and topics and suppresses NPC side remarks.
	/// </summary>
	bool _characterWillAimToFinishSpeaking;
	/// <summary>
	/// Ordered mentioned cities: ReferenceCity moves a city to the end, which cityLastMentioned
	/// reads as the start point for links, while AsideReferenceCity inserts at the front so an
	/// aside never becomes that start point.
	/// </summary>
	List<ICityInfo> _citiesMentioned;
	/// <summary>
	/// Whether the player's latest line was a question; EnunciateClue and
	/// NPCHasNothingToSayAboutCityOrLink choose their wording from it.
	/// </summary>
	bool _playerAskedQuestion;
	/// <summary>
	/// Set once a side remark has been answered, which limits each conversation to a single aside.
	/// </summary>
	bool _sideChatDone;
	/// <summary>
	/// Links already asked about, or covered by an aside from a clue; availableLinks never offers
	/// them again.
	/// </summary>
	List<ConverseLink> _linksTried;
	/// <summary>
	/// The single city offered as a topic; TickOverConversation clears it every player turn and
	/// AsideReferenceCity sets it again.
	/// </summary>
	ICityInfo _cityOpenToDiscussion;
	/// <summary>
	/// Compared with lengthOfConversationAllowed (3); items and remark replies reset it, which
	/// lengthens the conversation.
	/// </summary>
	int _numberOfExchanges;
	/// <summary>
	/// While not null, these shuffled replies to the NPC's remark are the only topics shown and
	/// links and items are hidden; ReplyToNPC clears it.
	/// </summary>
	IList<ConversationTopic> _NPCDialogueResponses;
	/// <summary>
	/// Holds this conversation's event subscriptions so OnDestroy can remove them together.
	/// </summary>
	DynamicEventHelper _eventHelper = new DynamicEventHelper();
	/// <summary>
	/// The most recently constructed conversation, shared across instances so the constructor can
	/// detach the previous one's listeners.
	/// </summary>
	static Conversation _currentConversation;

	/// <summary>
	/// Builds the conversation for the character and the journey under way; the greeting lines are
	/// ready to read as soon as it returns.
	/// </summary>
	public Conversation(ICastMember character, ActiveJourney activeJourney)
	{
		_character = character;
		// The greeting getters read talkingToFogg and politeName, which read _character, so
		// _character must be assigned before these two lines.
		_latestPlayerDialogue = playerGreeting;
		_latestCharacterDialogue = characterGreeting;
		_latestSubheading = "Begin conversation...";
		_destinationCity = activeJourney.destinationCity;
		_journey = activeJourney.journey;
		_characterWillAimToFinishSpeaking = false;

		_numberOfItemsUsed = 0;
		_allowPlayerToPickAnyCity = false;

		// Recorded at construction, whether or not the player goes on to say anything further.
		_player.RecordHaveSpokenToCharacter(_character);

		// Detaches the previous conversation's listeners before registering new ones, otherwise
		// the old instance would keep setting its own wind-down flag on game events.
		if (_currentConversation != null) {
			_currentConversation.OnDestroy();
		}
		_currentConversation = this;
		SetUpGameEvents();

		// Seeding with the destination means cityLastMentioned has a value from the start, and the
		// destination counts toward the more-than-two-cities test that gates NPC items.
		_citiesMentioned = new List<ICityInfo> { _destinationCity };
		_linksTried = new List<ConverseLink>();
		_playerAskedQuestion = false;
		_sideChatDone = false;
		_numberOfExchanges = 0;
		_cityOpenToDiscussion = _destinationCity;
		_NPCDialogueResponses = null;
	}

	/// <summary>
	/// Accessors that read the shared game, data and player singletons on each use rather than
	/// caching them.
	/// </summary>
	static IGame game {
		get {
			return Game.Static.game;
		}
	}

	IGameData gameData {
		get {
			return GameData.Static.gameData;
		}
	}

	IPlayer _player {
		get {
			return Game.Static.player;
		}
	}

	/// <summary>
	/// Unity only calls OnDestroy on components. This class implements no Unity base, so listener
	/// removal happens when the next conversation is opened, or if something calls this method explicitly.
	/// </summary>
	void OnDestroy()
	{
		// Removes both listeners added in SetUpGameEvents.
		_eventHelper.RemoveAllListeners ();
	}

	/// <summary>
	/// Both listeners only set the wind-down flag; the conversation still ends through
	/// conversationIsDone and the UI, not here.
	/// </summary>
	void SetUpGameEvents()
	{
		//
		// If the game wants the conversation to wrap up
		//
		_eventHelper.AddListener ( "PlayerJourneyStoryPoint", (source, args) => {
			
			GameRequestedConversationFinish ();
		
		});

		//
		// If the game wants the conversation to wrap up
		//
		_eventHelper.AddListener ( "ClockHourChanged", (source, args) => {

			// The event data is expected to carry a "time" entry of type Utils.Time; the cast
			// fails if it holds anything else.
			ClockHourChangedTo( (Utils.Time) args.data["time"]);
		
		});
	}

	void ClockHourChangedTo( Utils.Time time ) {

		// Winds down when the new hour is at or after the forced rough-sleeping time and before
		// the morning time.
		if ( time >= Game.Player.Constants.kTimeToForceRoughSleeping &&
			time < Game.Player.Constants.kPlayerMorningTime ) {
			
			GameRequestedConversationFinish ();
		}
	}
		
	void GameRequestedConversationFinish()
	{
		_characterWillAimToFinishSpeaking = true;
	}

	// Player actions
    //////////////////////////////////////////////////
	//

	IList<IItem> availableItems {
        // Returns null to mean no item buttons; otherwise the carried items that suit this
        // partner, trimmed to the remaining item slots.
        get {
            if (talkingToFogg) {
                // Fogg gets no items once winding down after the first exchange, when his health
                // is 95 or more, or at the exchange limit.
                if (_characterWillAimToFinishSpeaking == true && _numberOfExchanges > 0) {
                    return null;
                }

                if (_player.health >= 95) {
                    return null;
                }

                if (_numberOfExchanges >= lengthOfConversationAllowed) {
                    return null;
                }
            } else {
                // An NPC gets no items before the first exchange or while at most two cities have
                // been mentioned (the destination plus one other).
                if (_numberOfExchanges == 0 || _citiesMentioned.Count <= 2) {
                    return null;
                }
            }

            int itemsRequired = talkingToFogg ? kMaxNumberOfFoggingItems : kMaxNumberOfNPCItems;

            List<IItem> viableItems = new List<IItem>();

            foreach (IItem item in gameData.items.allItems) {
                // NPC items must be Social and work on the character's manner; Fogg items only
                // need a positive health boost in conversation with him.
                bool usableWithFoggOrCharacter = (!talkingToFogg && item.type == ItemType.Social && item.DoesItemWorkOnCharacterWithCharacteristics(_character.characterManner)) ||
                                                (talkingToFogg && item.healthBoostInConversationWithFogg > 0);
                
                // Every candidate must also be usable on this journey, be carried in a positive
                // quantity, and be available for this character.
                if (item.IsUseableOnJourney(_journey) &&
                    usableWithFoggOrCharacter &&
                    _player.CarriedQuantityOfItem(item) > 0 &&
                    _player.ItemIsAvailableForUseByNPC(item, _character) 
                  ) {
                    viableItems.Add(item);
                }
            }

            // Combination size is the cap minus items used, e.g. an NPC after one item gets 2 - 1
            // = 1; the character's name is passed as the seed.
            return gameData.random.CreateBooleanCombinationFromArrayWithSeed(viableItems, itemsRequired - _numberOfItemsUsed, _character.name);
        }
    }

    /// <summary>
    /// Applies the item and writes the exchange; items consumed by NPCs leave the inventory first.
    /// </summary>
    public void UseItemInConversation(IItem item)
    {
        if (item.isConsumedByNPC) {
            _player.DropItem(item);
        }

        // Counted before dispatch, so the next read of availableItems already asks for one fewer
        // item.
        _numberOfItemsUsed++;
        _player.ItemUsedByNPC(item, _character);

        if (talkingToFogg) {
            UseItemOnFogg(item);
        } else {
            UseItemOnNPC(item);
        }
    }

    /// <summary>
    /// Returns the first city topic, in array order, not yet used with this character, or null when
    /// every one has been used or the array is empty.
    /// </summary>
    ConversationTopic UnusedCityTopicFrom(ICityInfo[] array) {
        foreach (ICityInfo city in array) {
            ConversationTopic topicAboutCity = ConversationTopic.MakeCityTopicAboutCity(city);
            if (!(_player.ConversationTopicsUsedWithCharacter(_character).Contains(topicAboutCity))) {
                return topicAboutCity;
            }
        }
        return null;
    }

    /// <summary>
    /// Prefers the destination while it has not been discussed; otherwise picks among visible
    /// cities ordered east of the destination, skipping discussed ones, and falls back to the
    /// destination with a warning.
    /// </summary>
    ICityInfo cityToDiscuss {
        get {
            ICityInfo retVal;
            if (!_player.ConversationTopicsUsedWithCharacter(_character).Contains(ConversationTopic.MakeCityTopicAboutCity(_destinationCity))) {
                retVal = _destinationCity;
            } else {
                List<ICityInfo> arr = MapUtils.OrderedCitiesFromListEastOfStartCity(gameData.cities.visibleCities, _destinationCity);

				// Returning null marks a city as not viable for PickViableElementFromArray.
				Func<ICityInfo, ICityInfo> filter = delegate(ICityInfo city) {

					if ( !_player.ConversationTopicsUsedWithCharacter( _character ).Contains( ConversationTopic.MakeCityTopicAboutCity( city ) ) ) {
						return city;
					}
					return null;
				};
                
				ICityInfo viableElementFromArray = gameData.random.PickViableElementFromArray<ICityInfo,ICityInfo>(arr, filter, 1.5f);

                if (viableElementFromArray == null) {
                    Debug.LogWarning("Warning! nothing found to talk about!");
                    retVal = _destinationCity;
                } else {
                    retVal = viableElementFromArray;
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// Fogg is done when winding down, at the limit, or when no topics and no items remain; an NPC
    /// is done only at the limit with no pending remark replies and no remark about to be added.
    /// </summary>
    public bool conversationIsDone {
        get {
            if (talkingToFogg) {
                return _characterWillAimToFinishSpeaking || _numberOfExchanges >= lengthOfConversationAllowed || (availableTopicsForFogg.IsNullOrEmpty() && availableItems.IsNullOrEmpty());
            }
            return _numberOfExchanges >= lengthOfConversationAllowed && _NPCDialogueResponses == null && !characterPutsInRemark;
        }
    }

    int lengthOfConversationAllowed {
        get {
            // Fixed limit of three exchanges; ReplyToNPC uses half of it, which integer division
            // makes 1.
            return 3;
        }
    }

    /// <summary>
    /// True only for an NPC not winding down, without an earlier aside, after two or more
    /// exchanges, with an unplayed remark available, a short current line, and a tweak value of
    /// that line below exchanges times 0.4.
    /// </summary>
    bool characterPutsInRemark {
        get {
            bool sideChatAlreadyDone = _sideChatDone;
            return (!_characterWillAimToFinishSpeaking &&
                    !sideChatAlreadyDone &&
                    !talkingToFogg &&
                    _numberOfExchanges > 1 &&
                    gameData.random.TweakValueForString(_latestCharacterDialogue) < (((float)_numberOfExchanges) * kProbabilityOfAside) &&
                    NPCRemarkToUse != null &&
                    _latestCharacterDialogue.Length < kMaxNumberOfCharactersInDialogueWhenWeAppendMoreDialogue);
        }
    }

    public IList<IItem> itemButtonsForUI {
        get {
            // Items are hidden while any city may be picked, while remark replies are pending, or
            // when a remark is about to be offered.
            if (_allowPlayerToPickAnyCity || _NPCDialogueResponses != null || characterPutsInRemark) {
                return null;
            }
            return availableItems;
        }
    }

    public IList<ConversationTopic> topicsForUI {
        get {
            // Priority: pending remark replies, then Fogg's topics, then ordinary NPC topics.
            if (_NPCDialogueResponses != null) {
                return _NPCDialogueResponses;
            }
            if (talkingToFogg) {
                return availableTopicsForFogg;
            }
            return availableTopics;
        }
    }

    public IList<ConverseLink> linksForUI {
        get {
            // Links exist only in NPC talk and are hidden while remark replies are pending.
            if (_NPCDialogueResponses != null || talkingToFogg) {
                return null;
            }
            return availableLinks;
        }
    }

    public string goodbyeForUI {
        get {
            return talkingToFogg ? "Very good!" : "Goodbye!";
        }
    }

    /// <summary>
    /// The topic is recorded before dispatch so Fogg's topic list drops it on the next read; NPC
    /// talk may then append a remark.
    /// </summary>
    public void ContinueWithTopic(ConversationTopic playersTopic)
	{
		_player.ConversationPlayedTopicWithCharacter(playersTopic, _character);

        if (talkingToFogg) {
            TalkToFoggAbout(playersTopic);
        } else {
            TalkToNPCAbout(playersTopic);
            AppendRemark();
        }
    }

    /// <summary>
    /// Unlike a topic, a link is not recorded with the player here; TalkToNPCAboutLink adds it to
    /// _linksTried instead.
    /// </summary>
    public void ContinueWithLink(ConverseLink playersLink)
    {
        TalkToNPCAboutLink(playersLink);
        AppendRemark();
    }

    // NPC Conversation
    //////////////////////////////////////////////////
    //

    ICityInfo cityLastMentioned {
        get {
            // The list always holds the destination or later cities, and ReferenceCity removes
            // only to re-add, so Last has an element.
            return _citiesMentioned.Last();
        }
    }

    /// <summary>
    /// Inserting at the front makes the city pickable in any-city mode without changing
    /// cityLastMentioned; the city also becomes the open topic.
    /// </summary>
    void AsideReferenceCity(ICityInfo city) {
        if (!_citiesMentioned.Contains(city)) {
            _citiesMentioned.Insert(0, city);
        }
        _cityOpenToDiscussion = city;
    }

    /// <summary>
    /// Moving a repeated city to the end keeps one entry per city and makes it the new link start.
    /// </summary>
    void ReferenceCity(ICityInfo city) {
        // bring the city to the front of the queue
        if (_citiesMentioned.Contains(city)) {
            _citiesMentioned.Remove(city);
        }
        _citiesMentioned.Add(city);
    }

    /// <summary>
    /// Any-city mode lists every mentioned city; otherwise a pending remark is offered alone, then
    /// the one open city while not done, else null.
    /// </summary>
    IList<ConversationTopic> availableTopics {
        get {
            if (_allowPlayerToPickAnyCity) {
                List<ConversationTopic> retVal = new List<ConversationTopic>();

                foreach (ICityInfo city in _citiesMentioned) {
                    retVal.Add(ConversationTopic.MakeCityTopicAboutCity(city));
                }
                return retVal;
            } else if (characterPutsInRemark) {
                // Reading this getter clears the subheading as a side effect whenever a remark is
                // offered.
                _latestSubheading = string.Empty;
                return new ConversationTopic[] { NPCRemarkToUse };
            } else if (_cityOpenToDiscussion != null && !conversationIsDone) {
                return new ConversationTopic[] {
                    ConversationTopic.MakeCityTopicAboutCity(_cityOpenToDiscussion)
                };
            } else {
                return null;
            }
        }
    }

    /// <summary>
    /// Builds up to five links from the last mentioned city: first real visible journeys, then,
    /// after the first exchange, nearby cities in directions not yet covered, all sorted by
    /// distance.
    /// </summary>
    ConverseLink[] availableLinks {
        get {
            if (_allowPlayerToPickAnyCity || conversationIsDone || characterPutsInRemark) {
                return null;
            }

            List<ConverseLink> allAvailableLinks = new List<ConverseLink>();
            List<float> anglesOfExistingBranches = new List<float>();

            ICityInfo startCity = cityLastMentioned;

            // add journeys from current city as additional links
            ICollection<IJourneyInfo> cityLinks = _player.VisibleJourneysFromCity(startCity);

            if (cityLinks != null && cityLinks.Count > 0) {
                foreach (IJourneyInfo journey in cityLinks) {
                    ICityInfo destinationCity = journey.destinationCity;
                    // Skips destinations already mentioned or already visited.
                    if (!_citiesMentioned.Contains(destinationCity) && !_player.HaveVisitedCity(destinationCity)) {
                        ConverseLink linkWithQuestion = ConverseLink.CreateLinkBetweenConversationTopics(
                                                            ConversationTopic.MakeCityTopicAboutCity(startCity),
                                                            ConversationTopic.MakeCityTopicAboutCity(destinationCity),
                                                            true
                                                        );

						// Real-journey links pass true as the third argument, phase-two links pass
						// false; either way a link already tried, already listed, or whose journey
						// is used up is skipped.
						if ( !_linksTried.Contains( linkWithQuestion ) && 
                           !allAvailableLinks.Contains(linkWithQuestion) &&
                           !_player.JourneyHasBeenUsedUp(journey))
                        {
                            allAvailableLinks.Add(linkWithQuestion);
                            // The angle is kept so phase two will not add a second link pointing
                            // the same way.
                            anglesOfExistingBranches.Add(AngleFromTo(startCity, journey.destinationCity));
                        }
                    }
                }
            }

            // Phase two runs only after the first exchange, so the opening turn offers just real
            // journeys.
            if (_numberOfExchanges > 0) {
                Dictionary<string, float> anglesForDebugging = new Dictionary<string, float>();
                Dictionary<string, ConverseLink> allPossibleLinksAtThisPoint = new Dictionary<string, ConverseLink>();

                // Clears the subheading as a side effect of reading the links.
                _latestSubheading = string.Empty;

                // Nearest first, so a nearer city claims a direction before farther cities in that
                // direction.
                ICityInfo[] destinationsInOrder = (from city in gameData.cities.visibleCities orderby city.DistanceFrom(startCity) select city).ToArray();

                List<ICityInfo> branchesInOrder = new List<ICityInfo>();

                foreach (ICityInfo destination in destinationsInOrder) {
                    // Fake cities and the start city itself never become links.
                    if (!destination.isFakeCity && destination != startCity) {
                        float angle = AngleFromTo(startCity, destination);
                        anglesForDebugging[destination.name] = angle;
                        // AngleFromTo gives radians with 0 east and positive north, so this drops
                        // the quarter between south and west.
                        if (angle > -Mathf.PI / 2f) {
                            // Also drops the quarter between north and west unless the city is
                            // near, e.g. angle 2.0 at distance 0.3 is kept but at 0.6 dropped.
                            if (!(angle > Mathf.PI / 2f && startCity.DistanceFrom(destination) > 0.5f)) {
                                bool alreadyUseThisBranch = false;
                                foreach (float useBranch in anglesOfExistingBranches) {
                                    // A direction counts as taken within plus or minus pi/10
                                    // (about 18 degrees), e.g. with a branch at 0.3 an angle of
                                    // 0.4 is taken and 0.7 is free.
                                    if (angle < useBranch + Mathf.PI / 10f && angle > useBranch - Mathf.PI / 10f) {
                                        alreadyUseThisBranch = true;
                                        break;
                                    }
                                }
                                if (!alreadyUseThisBranch) {
                                    if (!_citiesMentioned.Contains(destination) && !_player.HaveVisitedCity(destination)) {
                                        ConverseLink link = ConverseLink.CreateLinkBetweenConversationTopics(
                                                                ConversationTopic.MakeCityTopicAboutCity(startCity),
                                                                ConversationTopic.MakeCityTopicAboutCity(destination), false
                                                                );
                                        allPossibleLinksAtThisPoint[destination.name] = link;
                                        // The link is offered only if not tried, not already
                                        // listed from phase one, and not in the player's list of
                                        // links not to use.
                                        if (!_linksTried.Contains(link) && !allAvailableLinks.Contains(link) && !_player.ConversationLinksNotToUse().Contains(link)) {
                                            branchesInOrder.Add(destination);
                                        }
                                    }
                                    // Recorded even when the city itself was not offered, so a
                                    // mentioned or visited city still blocks farther cities in its
                                    // direction.
                                    anglesOfExistingBranches.Add(angle);
                                }
                            }
                        }
                    }
                }

                foreach (ICityInfo destination in branchesInOrder) {
                    // The cap of five counts phase-one links too, so five real journeys leave no
                    // room for phase two.
                    if (allAvailableLinks.Count >= 5) {
                        break;
                    }
                    allAvailableLinks.Add(allPossibleLinksAtThisPoint[destination.name]);
                }
            }
            
            // Final order is by distance from the start city, mixing both phases.
            return allAvailableLinks.OrderBy(link => link.targetConversationTopic.city.DistanceFrom(startCity)).ToArray();
        }
    }

    /// <summary>
    /// East uses the difference in distanceEastOfLondon and north the difference in location.y;
    /// acos of the unit vector's dot with east gives 0 to pi, negated when south, e.g. east 1 and
    /// north 1 give pi/4, north -2 alone gives -pi/2.
    /// </summary>
    float AngleFromTo(ICityInfo startCity, ICityInfo endCity) {
        Vector2 xAxisUnit = new Vector2(1f, 0f);
        float distanceEast = endCity.distanceEastOfLondon - startCity.distanceEastOfLondon;
        float distanceNorth = endCity.location.y - startCity.location.y;
        Vector2 adjustedDistanceVector = new Vector2(distanceEast, distanceNorth);
        float angle = Mathf.Acos(Vector2.Dot(adjustedDistanceVector.normalized, xAxisUnit));
        if (distanceNorth < 0f) {
            angle = -angle;
        }
        return angle;
    }

    /// <summary>
    /// Turns the item's line into a format string by swapping its "%@" marker for a slot, then
    /// fills in the polite name; the reply is a random thanks.
    /// </summary>
    void UseItemOnNPC(IItem item)
	{
        string startDialogue = item.dialogueToUseWithNPC.Replace("%@", "{0}");
		
		_latestPlayerDialogue = string.Format( startDialogue, politeName );
		
		string[] phrases = new [] {
						"Why, yes!",
						"Thank you!",
						"Don't mind if I do.",
						"Sounds wonderful.",
						"What a marvellous idea!",
						"You are too kind.",
						"Most generous." };

        _latestCharacterDialogue = phrases.GetRandomItem();

        // Any-city mode plus a zeroed counter gives the player a free pick of mentioned cities and
        // three more exchanges.
        _allowPlayerToPickAnyCity = true;
        _numberOfExchanges = 0;
    }

    /// <summary>
    /// Closes the open city each player turn; a non-counting turn still counts when the counter is
    /// 0, so the first exchange always lifts the counter past zero, which gates items and phase-two
    /// links.
    /// </summary>
    void TickOverConversation(bool countAsExchange)
    {
        _cityOpenToDiscussion = null;
        if (countAsExchange || _numberOfExchanges == 0) {
            _numberOfExchanges++;
        }
        _allowPlayerToPickAnyCity = false;
    }

    /// <summary>
    /// Returns the Passepartout wording of a CityFact clue not yet played with this character,
    /// otherwise null.
    /// </summary>
    string ConvertClueToFact(Clue clue) {
        string retVal = null;
        if (clue.clueType == Clue.ClueType.CityFact) {
            retVal = clue.StatementInContext(Clue.ClueContextType.SpeechFromPassepartout);
        }
        if (retVal != null && !_player.ConversationHasPlayedFactWithCharacter(retVal, _character)) {
            return retVal;
        }
        return null;
    }

    void TalkToNPCAbout(ConversationTopic playersTopic)
    {
        // Counts as an exchange before anything else, including replies to a remark.
        TickOverConversation(true);

        // Replies to the NPC's remark arrive as topics; ReplyToNPC writes both lines, so no player
        // phrasing is built.
        if (playersTopic.categoryType == ConversationTopic.CategoryType.NPCResponse) {
            ReplyToNPC(playersTopic);
            return;
        }

        // Choosing a city already mentioned, once more than one is on the list, switches to the
        // tell-me-more phrasings.
        bool touchingOnPreviousCity = _citiesMentioned.Count > 1 && _citiesMentioned.Contains(playersTopic.city);

        string[] phrases1 = new [] {
						"Pray, tell me about",
						"I'm very interested in",
						"I need to know about" };
        string[] phrases2 = new [] {
						"Now, what do you know about",
						"I am sure you know all about",
						"What can you tell me of" };
        string[] phrases3 = new [] {
						"Tell me more about",
						"Do tell me more about" };
        string[] phrases4 = new [] {
						"What else do you know about",
						"What more can you tell me about" };

        IList<Clue> clues = _player.CluesForCity(playersTopic.city);
        string factToMention = null;
        // Looks for an unplayed city fact the player knows, using weight 0.7 in
        // PickViableElementFromArray.
        if (!clues.IsNullOrEmpty()) {
            Func<Clue, bool> filter = delegate (Clue clue) { 
                string fact = null;
                if (clue.clueType == Clue.ClueType.CityFact) {
                    fact = clue.StatementInContext(Clue.ClueContextType.SpeechFromPassepartout);
                }
                return fact != null && !_player.ConversationHasPlayedFactWithCharacter(fact, _character);
            };
            Clue randomClue = gameData.random.PickViableElementFromArray<Clue>(clues, filter, 0.7f);
            if (randomClue != null) {
                factToMention = ConvertClueToFact(randomClue);
            }
        }

        string output;
        // With a fact, 90% of the time it is spoken and recorded; otherwise a fresh roll picks a
        // statement (under 0.5) or a question.
        if (factToMention != null && Utils.Random.RandomFloat() < 0.9f) {
            output = factToMention;
            _player.ConversationPlayedFactWithCharacter(factToMention, _character);
        } else if (Utils.Random.RandomFloat() < 0.5f) {
            string[] routePhrases = touchingOnPreviousCity ? phrases3 : phrases1;
            output =  routePhrases.GetRandomItem() + " " + playersTopic.displayName + ".";
        } else {
            string[] routePhrases = touchingOnPreviousCity ? phrases4 : phrases2;
            output =  routePhrases.GetRandomItem() + " " + playersTopic.displayName + "?";
        }

        _latestPlayerDialogue = output.ToUpperFirstCharacter();
        // Cleared for all three forms here, so EnunciateClue uses the let-me-say lead-ins for the
        // reply.
        _playerAskedQuestion = false;

        // No journey is passed, so the reply cannot wander into a transport clue.
        CharacterRespondsAboutCityAfterJourney(playersTopic.city, null);
    }

    /// <summary>
    /// Either states what the player knows about a real, clued, visible journey without counting an
    /// exchange, or asks about the route and counts one.
    /// </summary>
    void TalkToNPCAboutLink(ConverseLink playersLink) {

        // Added first so availableLinks never offers this link again.
        _linksTried.Add(playersLink);

        ICityInfo startCity = playersLink.sourceConversationTopic.city;
        ICityInfo endCity = playersLink.targetConversationTopic.city;
        IJourneyInfo realWorldJourney = startCity.GetOutboundJourneyTo(endCity);
        // Journeys marked notClued are handled as if no journey existed.
        if (realWorldJourney != null && realWorldJourney.notClued) {
            realWorldJourney = null;
        }

        if (realWorldJourney != null && _player.visibleJourneysWorldwide.Contains(realWorldJourney)) {
            TickOverConversation(false);

            Clue clue = _player.ClueAboutJourney(realWorldJourney);

            // Wording priority: the current journey, then a journey in the same journey set, then
            // a known clue, then a timetable entry, else a question.
            if (realWorldJourney == _journey) {
                _latestPlayerDialogue = string.Format("We are making good time for {0}.",endCity.displayName);
                _playerAskedQuestion = false;
            } else if (realWorldJourney.info.journeySet == _journey.info.journeySet) {
                _latestPlayerDialogue = string.Format("One can also travel this way to {0}, I understand.", endCity.displayName);
                _playerAskedQuestion = false;
            } else if ( clue != null ) {
                // The clue is spoken only when its journey ends at this link's target; otherwise a
                // generic reachability line is used.
                if ( clue.journey != null && clue.journey.destinationCity == endCity ) {
                    _latestPlayerDialogue = EnunciateClue(clue, Clue.ClueContextType.SpeechFromPassepartout, true);
                } else {
                    _latestPlayerDialogue = string.Format("{0} you can reach {1} from {2}.",
                                                          (new string[] {"I understand", "I'm told", "I've learned", "I've discovered", "I hear"} ).GetRandomItem(),
                                                          endCity.displayName,
                                                          startCity.displayName);
                }
                _playerAskedQuestion = false;
           } else if ( _player.JourneyIsInTimetable(realWorldJourney) ) {
                _playerAskedQuestion = false;
                string[] intros = new string[] {
                    "It says in my timetable that one can travel from {0} to {1}.",
                    "According to my timetable, {0} is connected to {1}.",
                    "I have the times for a journey from {0} to {1} in this pamphlet.",
                    "We have a timetable for routes from {0} to {1}.",
                    "The route from {0} to {1} is timetabled."
                };
                _latestPlayerDialogue = string.Format( intros.GetRandomItem(), startCity.displayName, endCity.displayName);
            } else {
                _playerAskedQuestion = true;
                string[] phrases = { "I understand it's possible to travel from {0} to {1}?",
                                     "I'm told that {0} is connected to {1}?",
                                     "Apparently {0} is connected to {1}, is that right?" };
                _latestPlayerDialogue = string.Format(phrases.GetRandomItem(), startCity.displayName, endCity.displayName);
            }

            CharacterRespondsAboutCityAfterJourney(endCity, realWorldJourney);
        } else {
            // Unknown or missing journeys cost a full exchange; realWorldJourney may be null here.
            TickOverConversation(true);
            string[] phrases = new [] {"Can you travel", "Is it possible to travel", "Is there a route", "Is it possible to go"};
            _latestPlayerDialogue = string.Format("{0} from {1} to {2}?", phrases.GetRandomItem(), startCity.displayName, endCity.displayName);
            _playerAskedQuestion = true;

            CharacterRespondsAboutLinkWithActualJourney(playersLink, realWorldJourney);
        }
    }

    /// <summary>
    /// Makes the city the latest mention, then picks a reply: a transport digression, a city clue,
    /// or filler.
    /// </summary>
    void CharacterRespondsAboutCityAfterJourney(ICityInfo city, IJourneyInfo journey)
    {
        ReferenceCity(city);

        Clue cityClue = null;
        Clue.ClueContextType context = Clue.ClueContextType.InGame;

        // A wandering NPC with a journey may talk about another journey by the same transport; a
        // clue that applies to the given journey is discarded.
        if (DoesNPCChangeTopicWildlyFromCity(city) && journey != null) {
            cityClue = ClueAboutJourneyWithSameTransportAsJourney(journey);
            if (cityClue != null) {
                if (cityClue.AppliesToJourney(journey)) {
                    cityClue = null;
                } else {
                    context = Clue.ClueContextType.SpeechAboutTransport;
                }
            }
        }

        // Falls back to a city clue only when the NPC knows the city, which is a separate random
        // roll.
        if (cityClue == null && DoesNPCKnowAboutCity(city)) {
            cityClue = ClueAboutCity(city);
            context = Clue.ClueContextType.SpeechAboutCity;
        }
        if (cityClue != null) {
            if (cityClue.citiesOfClue != null) {
                // The clue's second city becomes an aside: pickable, open to discussion, and its
                // link from this city marked tried so it is not offered.
                ICityInfo aside = cityClue.citiesOfClue[1];
                AsideReferenceCity(aside);
                _linksTried.Add( ConverseLink.CreateLinkBetweenConversationTopics(ConversationTopic.MakeCityTopicAboutCity(city), ConversationTopic.MakeCityTopicAboutCity(aside), false) );
            }
            
            if ( context == Clue.ClueContextType.SpeechAboutTransport ) {

                string[] phrases = new [] {"Speaking of {0}, I understand {1}", "On the subject of {0}, I've heard {1}", "You mentioned {0}; I've been told {1}"};
                // The journey's transport category fills the first slot and the transport-context
                // statement the second.
                _latestCharacterDialogue = string.Format(phrases.GetRandomItem(), journey.info.transportCategory, cityClue.StatementInContext(Clue.ClueContextType.SpeechAboutTransport));

            } else {
                // City facts are recorded so the player will not later repeat them to this
                // character.
                NoteFactInClue(cityClue);
                _latestCharacterDialogue = EnunciateClue(cityClue, Clue.ClueContextType.SpeechAboutCity, true);
            }

            // The player keeps the clue whichever way it was phrased.
            _player.AddClue(cityClue);
        } else {
            NPCHasNothingToSayAboutCity(city);
        }
    }

    /// <summary>
    /// Answers a question about a link: a journey clue when the NPC knows and the journey exists,
    /// else a city clue that is not about a journey, else no answer.
    /// </summary>
    void CharacterRespondsAboutLinkWithActualJourney(ConverseLink link, IJourneyInfo journey)
    {
        ICityInfo city = link.targetConversationTopic.city;
        Clue cityClue = null;
        // Each DoesNPCKnowAboutCity call rolls again, so the else branch may succeed after this
        // one failed.
        if (DoesNPCKnowAboutCity(city) && journey != null ) {
            cityClue = ClueAboutJourney(journey);
        }
        if (cityClue != null) {
            string[] phrases = new [] {"Indeed,", "Yes,", "Absolutely,", "I believe so:"};
            _latestCharacterDialogue = string.Format("{0} {1}", phrases.GetRandomItem(), cityClue.StatementInContext(Clue.ClueContextType.SpeechAboutCity));
            _player.AddClue(cityClue);
            // AsideReferenceCity opens the city for discussion and ReferenceCity then moves it to
            // the end, so it is both the open topic and the link start.
            AsideReferenceCity(city);
            ReferenceCity(city);
        } else {
            if (DoesNPCKnowAboutCity(city)) {
                cityClue = ClueAboutCity(city);
                if (cityClue != null && cityClue.journey != null) {
                    cityClue = null;
                }
            }
            if (cityClue != null) {
                AsideReferenceCity(city);
                NoteFactInClue(cityClue);
                _latestCharacterDialogue = EnunciateClue(cityClue, Clue.ClueContextType.SpeechAboutCity, true);
                _player.AddClue(cityClue);
            } else {
                NPCHasNothingToSayAboutLink(link);
            }
        }
    }

    /// <summary>
    /// Only CityFact clues are recorded, in the Passepartout wording that ConvertClueToFact and
    /// TalkToNPCAbout check against.
    /// </summary>
    void NoteFactInClue(Clue clue) {
        if (clue.clueType == Clue.ClueType.CityFact) {
            _player.ConversationPlayedFactWithCharacter(
                clue.StatementInContext(Clue.ClueContextType.SpeechFromPassepartout),
                _character
            );
        }
    }

    void NPCHasNothingToSayAboutLink(ConverseLink link) {
        NPCHasNothingToSayAboutCityOrLink(null, link);
    }

    void NPCHasNothingToSayAboutCity(ICityInfo city) {
        NPCHasNothingToSayAboutCityOrLink(city, null);
    }

    /// <summary>
    /// At the limit the NPC winds down with a leaving line; after a question about a link it
    /// answers by whether a clued journey really exists; otherwise filler.
    /// </summary>
    void NPCHasNothingToSayAboutCityOrLink(ICityInfo city, ConverseLink link) {
        if (_numberOfExchanges >= lengthOfConversationAllowed) {
            _characterWillAimToFinishSpeaking = true;
            _latestCharacterDialogue = isThatTheTimeDialogue;
        } else if (_playerAskedQuestion && link != null) {
            IJourneyInfo journeyInSameTransportSet = link.sourceConversationTopic.city.GetOutboundJourneyTo(link.targetConversationTopic.city);
            if (journeyInSameTransportSet != null && journeyInSameTransportSet.notClued) {
                journeyInSameTransportSet = null;
            }
            if (journeyInSameTransportSet != null) {
                _latestCharacterDialogue = DontKnowDialogueButHonestly(true);
            } else {
                // A link with no real journey is recorded on the player before the denial line is
                // picked.
                _player.RecordConversationLinkDoesNotHaveJourney(link);
                _latestCharacterDialogue = DontKnowDialogueButHonestly(false);
            }
        } else {
            _latestCharacterDialogue = fillDialogue;
        }
    }

    /// <summary>
    /// Wanders when the adjusted roll is below 1 minus the square root of the distance from the
    /// destination, e.g. distance 0.25 gives 0.5, and distance 1 or more never wanders.
    /// </summary>
    bool DoesNPCChangeTopicWildlyFromCity(ICityInfo city) {
        float distanceBetweenCities = _destinationCity.DistanceFrom(city);
        float rand = randomFloatAdjustedForCharacter;
        return rand < 1f - Mathf.Sqrt(distanceBetweenCities);
    }

    /// <summary>
    /// Knows the city when the adjusted roll is under 0.8, e.g. a sour, prim character scales the
    /// roll by 1.21, so a base roll under about 0.66 passes.
    /// </summary>
    bool DoesNPCKnowAboutCity(ICityInfo city) {
        float rand = randomFloatAdjustedForCharacter;
        return rand < 0.8f;
    }

    /// <summary>
    /// Each entry is read as seven strings: the question, then two replies of three strings, the
    /// first built with true and the second with false.
    /// </summary>
    ConversationTopic NPCRemarkToUse {
        get {
            ConversationTopic selectedConversationTopic = null;

			foreach (IList<string> pq in _character.questionsAndAnswers) {
				string pp_question = pq[0];

				ConversationTopic[] npc_responses = new [] {
		            ConversationTopic.ResponseToNPC( pq[1], pq[2], pq[3], true),
					ConversationTopic.ResponseToNPC( pq[4], pq[5], pq[6], false)
				};

                ConversationTopic topic = ConversationTopic.ConversationCategoryNPCRemark(pp_question, npc_responses);
				// Keeps the latest unplayed remark; each unplayed one has a 30% chance to stop the
				// scan, so later entries win more often and null means all have been played.
				if (!_player.ConversationHasPlayedTopicWithCharacter(topic, _character)) {
					selectedConversationTopic = topic;
					if (Utils.Random.RandomFloat() < 0.3f) {
						break;
					}
				}
			}
			return selectedConversationTopic;
        }
    }

    void AppendRemark()
    {
        // NPCRemarkToUse is read again here, so the remark appended is chosen afresh rather than
        // the one characterPutsInRemark found.
        if (characterPutsInRemark) {
            ConversationTopic remarkTopic = NPCRemarkToUse;
            string[] phrases = { "But now listen.", "But now.", "But tell me.", "Now tell me.", "But answer me this.", "Now, anyway." };

            string appendage = phrases.GetRandomItem();
            _latestCharacterDialogue = string.Format("{0} {1} {2}", _latestCharacterDialogue, appendage, remarkTopic.NPCreply);

            // The replies are copied before shuffling, and storing them switches the UI into reply
            // mode.
            IList<ConversationTopic> shuffledTopics = new List<ConversationTopic>(remarkTopic.responses);
            shuffledTopics.Shuffle();
            _NPCDialogueResponses = shuffledTopics;
        }
    }

    /// <summary>
    /// Ends the side chat; a stat-boost reply zeroes the counter and opens any-city mode, any other
    /// reply sets the counter to 1.
    /// </summary>
    void ReplyToNPC(ConversationTopic replyChosen)
    {
        _NPCDialogueResponses = null;
        _sideChatDone = true;
        if (replyChosen.statBoost) {
            _numberOfExchanges = 0;
            _allowPlayerToPickAnyCity = true;
        } else {
            _numberOfExchanges = lengthOfConversationAllowed / 2;
        }
        _latestPlayerDialogue = replyChosen.PPline;
        _latestCharacterDialogue = replyChosen.NPCreply;
    }

    // Conversations with Fogg
    //////////////////////////////////////////////////
    //

    public bool talkingToFogg {
        get {
            // Fogg is recognised only by an exact match of the character's name.
            return _character.name == "Monsieur Fogg";
        }
    }

    /// <summary>
    /// Offers at most two unused topics from the fixed subjects plus, after more than one
    /// completion or more than two cities visited, a city topic; returns an empty list, never null,
    /// when winding down or at the limit.
    /// </summary>
    IList<ConversationTopic> availableTopicsForFogg
    {
        get {
            List<ConversationTopic> possibleTopics = new List<ConversationTopic>();

            if ( game.numberOfCompletions > 1 || _player.numberOfCitiesVisited > 2 ) {
                possibleTopics.Add( ConversationTopic.MakeCityTopicAboutCity( cityToDiscuss ) );                
            }

            string[] subjects = new [] { "journey", "money", "health" };
            foreach (string subject in subjects) {
                possibleTopics.Add(ConversationTopic.FoggTopicWithSubject(subject));
            }

            // Two of the candidates are chosen with the journey name passed as the seed, and used
            // ones are filtered afterwards, so fewer than two may remain.
            IList<ConversationTopic> topics = gameData.random.CreateBooleanCombinationFromArrayWithSeed(possibleTopics, 2, _journey.name);

            List<ConversationTopic> retVal = new List<ConversationTopic>();

            if (!_characterWillAimToFinishSpeaking && _numberOfExchanges < lengthOfConversationAllowed) {
                foreach (ConversationTopic topic in topics) {
                    if (!_player.ConversationTopicsUsedWithCharacter(_character).Contains(topic)) {
                        retVal.Add(topic);
                    }
                }
            }
            return retVal;
        }
    }

    void TalkToFoggAbout(ConversationTopic playersTopic)
    {
        // Fogg talk counts every turn directly and does not go through TickOverConversation.
        _numberOfExchanges++;
        _latestSubheading = string.Empty;
        if (playersTopic.categoryType == ConversationTopic.CategoryType.FoggConversation) {
            // Fogg subjects read paired ink entries, "fogg_<subject>:you" for the player and
            // ":fogg" for Fogg.
            _latestPlayerDialogue = game.TextFromInkAt( "fogg_" + playersTopic.subject + ":you");
            _latestCharacterDialogue = game.TextFromInkAt( "fogg_" + playersTopic.subject + ":fogg");
        } else {
            _latestPlayerDialogue = game.TextFromInkAt( "fogg_city_question") + " " + playersTopic.displayName + "?";
            Clue clue = ClueAboutCity(playersTopic.city);
            if (clue != null) {
                _latestCharacterDialogue = EnunciateClue(clue, Clue.ClueContextType.SpeechAboutCity, true);
                _player.AddClue(clue);
            } else {
                _latestCharacterDialogue = fillDialogue;
            }
        }
    }

    void UseItemOnFogg(IItem item)
    {
        // Using an item on Fogg also counts as an exchange, unlike items given to NPCs.
        _numberOfExchanges++;
        int healthBoost = item.healthBoostInConversationWithFogg;
        float tension = _player.tensionAsFraction;
        // Boost scales with 1.2 minus tension and truncates, e.g. boost 50 at tension 0.4 gives
        // 40, at tension 0 gives 60, at tension 1 gives 10.
        int actualHealthBoost = (int) ( healthBoost * (1.2f - tension) );
        _player.AlterHealthBy(actualHealthBoost);

        _latestPlayerDialogue = game.TextFromInkAt( ":use_" + item.name + ":you" );
        // Missing ink entries fall back to fixed lines.
        if (_latestPlayerDialogue == null) {
            _latestPlayerDialogue = "Something for you, Monsieur.";
        }

        _latestCharacterDialogue = game.TextFromInkAt( ":use_" + item.name + ":fogg" );
        if (_latestCharacterDialogue == null) {
            _latestCharacterDialogue = "Thank you.";
        }

        string[] amounts = new [] { "a smidgeon", "a touch", "somewhat", "greatly", "significantly" , "dramatically" };
        if (_player.health < 100) {
            // The actual boost and a scale of 300 are passed to PickFromList to choose the
            // wording; the subheading is empty once health reaches 100.
            _latestSubheading = string.Format("Fogg's well-being improved {0}", TextGen.Lists.PickFromList(amounts, actualHealthBoost, 300f));
        } else {
            _latestSubheading = string.Empty;
        }
    }

    /// <summary>
    /// Generates a city clue from the player's known clues for that city and the character's name,
    /// then drops it if it applies to the current journey.
    /// </summary>
    Clue ClueAboutCity(ICityInfo city) {
        Clue clue = gameData.clueGeneration.ClueAboutCity(city, _player.CluesForCity(city), _character.name);
        return ClueUnlessClueIsDopeyInContext(clue);
    }

    Clue ClueAboutJourney(IJourneyInfo journey) {
        // Journey clues are generated against the clues known for the journey's start city.
        Clue clue = gameData.clueGeneration.ClueAboutJourney(journey, _player.CluesForCity(journey.startCity), _character.name);
        return ClueUnlessClueIsDopeyInContext(clue);
    }

    Clue ClueAboutJourneyWithSameTransportAsJourney(IJourneyInfo journey) {
        Clue clue = null;
        ReadOnlyCollection<IJourneyInfo> allJourneysWithSameTransport = gameData.journeyData.AllJourneysWithSameTransportTypeAs(journey);
        // The pick weight grows with the number of matching journeys, e.g. four journeys give 1.2.
        float probabilityOfTransportClue = allJourneysWithSameTransport.Count * 0.3f;
        if (allJourneysWithSameTransport.Count > 0) {
            List<IJourneyInfo> orderedJourneys = gameData.cities.JourneyNamesFromListOrderedAndEastOf(allJourneysWithSameTransport, journey.startCity);
            // Journeys whose destination the player has visited yield null and are skipped.
            Func<IJourneyInfo, Clue> filter = delegate (IJourneyInfo _journey) {
                Clue viableClue = null;
                if (!_player.HaveVisitedCity(_journey.destinationCity)) {
                    viableClue = gameData.clueGeneration.ClueAboutJourney(_journey, _player.CluesForCity(_journey.startCity), _character.name);
                }
                return viableClue;
            };
            clue = gameData.random.PickViableElementFromArray(orderedJourneys, filter, probabilityOfTransportClue);
        }

        return ClueUnlessClueIsDopeyInContext(clue);
    }

    /// <summary>
    /// Returns null for a null clue or for one about the journey currently being travelled.
    /// </summary>
    Clue ClueUnlessClueIsDopeyInContext(Clue clue) {
        if (clue == null) {
            return null;
        }

        if (clue.AppliesToJourney(_journey)) {
            return null;
        }

        return clue;
    }

    // Conversations boxes, subhead
    //////////////////////////////////////////////////
    //

    public string playerDialog {
        get {
            return _latestPlayerDialogue;
        }
    }

    public string characterDialog {
        get {
            return _latestCharacterDialogue;
        }
    }

    public string subHeading {
        get {
            return _latestSubheading;
        }
    }

    // Conversation strings, sentiments, etc.
    //////////////////////////////////////////////////
    //

    string EnunciateClue(Clue clue, Clue.ClueContextType context, bool capitals) {
        string text = clue.StatementInContext(context);
        string retVal;
        if (clue.useSelfIntroingAnecdotalClue) {
            if (context == Clue.ClueContextType.SpeechFromPassepartout) {
                retVal = text;
            } else if (_playerAskedQuestion) {
                string[] phrases = { "All I know is this", "Here's something I do know", "I don't know, but listen", "No idea. But, now"};
                retVal = string.Format("{0}. {1}", phrases.GetRandomItem(), text);
            } else {
                retVal = text;
            }
        } else if (context == Clue.ClueContextType.SpeechFromPassepartout) {
            string[] heard = new string[] { "I've heard", "I've gathered", "I've been told", "I understand" };
            string beginning = heard.GetRandomItem();
            retVal = string.Format("{0} {1}", beginning, text);
        } else if (Utils.Random.RandomFloat() < 0.8f) {
            if (_playerAskedQuestion) {
                retVal = string.Format("{0} {1}", this.dontKnowButDialogue, text);
            } else {
                retVal = string.Format("{0} {1}", this.letMeSayDialogue, text);
            }
        } else {
            retVal = string.Format("{0} {1}?", this.letMeAskDialogue, text.Substring(0, text.Length - 1));
        }
        // Capitalising here lets the lower-case lead-ins start the sentence.
        if (capitals) {
            retVal = retVal.ToUpperFirstCharacter();
        }
        return retVal;
    }

    string politeName {
        get {
            // Falls back to the character's name when no form of address is set.
            return _character.address ?? _character.name;
        }
    }

    string playerGreeting {
        get {
            string retVal;
            if (talkingToFogg) {
                retVal = game.TextFromInkAt(":fogg_greeting:you");
            } else {
                retVal = string.Format("Greetings, {0}!", politeName);
            }
            return retVal;
        }
    }

    string characterGreeting {
        get {
            string retVal;
            if (talkingToFogg) {
                retVal = game.TextFromInkAt(":fogg_greeting:fogg");
            } else {
                retVal = _character.salute;
            }
            // A null ink line or salute is replaced by a fixed greeting.
            return retVal ?? "Greetings, Passepartout!";
        }
    }

    /// <summary>
    /// A random float scaled by manner; factors stack across groups, e.g. sour plus suspicious
    /// gives 1.21 and wistful plus wild 0.81; larger values make the under-threshold tests in
    /// callers fail more often.
    /// </summary>
    float randomFloatAdjustedForCharacter {
        get {
            float rand = Utils.Random.RandomFloat();
            if (characterIs("sour") || characterIs("stubborn")) {
                rand *= 1.1f;
            }
            if (characterIs("prim") || characterIs("official")) {
                rand *= 1.1f;
            }
            if (characterIs("wistful") || characterIs("earnest") || characterIs("feminine")) {
                rand *= 0.9f;
            }
            if (characterIs("wild") || characterIs("humorous") || characterIs("luxurious")) {
                rand *= 0.9f;
            }
            if (characterIs("suspicious")) {
                rand *= 1.1f;
            }
            return rand;
        }
    }

    bool characterIs(string mood) {
        // Exact string match against the character's manner list.
        return _character.characterManner.Contains(mood);
    }

    /// <summary>
    /// Pools an ink line "fill_&lt;manner&gt;" for every manner that has one and picks one; the
    /// fixed list is used only when none exist.
    /// </summary>
    string fillDialogue {
        get {
            var arr = new List<string>();
            foreach (string cat in _character.characterManner) {
                string theDialogue = game.TextFromInkAt("fill_" + cat);
                if (theDialogue != null) {
                    arr.Add(theDialogue);
                }
            }
            if (arr.Count > 0) {
                return arr.GetRandomItem();
            } else {
                return new [] { "I don't find the topic interesting.",
                    "I don't have much to say.",
                    "Well, I never.",
                    "Goodness!",
                    "Are you sure that's what you want to talk about?",
                    "Really, Passepartout.",
                    "I see.",
                    "Remarkable.",
                    "That seems terribly unlikely." }.GetRandomItem();
            }
        }
    }

    /// <summary>
    /// Manner-specific leaving lines used by isThatTheTimeDialogue.
    /// </summary>
    string[] isThatTheTime_SeaDog = new [] { "My belly's rumbling, time for me to head.", 
        "It's been a pleasure, young man.", "That's enough jawing for me, I think.", "Enjoy the sea, Monsieur."};
    string[] isThatTheTime_Feminine_Wistful = new [] { "Oh, my, is that the time?", "I'm sorry, I have to run!", "Oh, no, I've forgotten... I'm so sorry...",
        "Please, Monsieur, I must go, but I hope we will talk again!"};
    string[] isThatTheTime_Suspicious = new [] { "You ask a lot of questions, Monsieur.", "I think I've said enough to you.", "We've talked for too long."};
    string[] isThatTheTime_Stubborn = new [] { "Enough talking.", "Talk a lot, don't you?"};
    string[] isThatTheTime_Soldier = new [] { "Time for my watch.", "Excuse me. I am needed elsewhere.", "We have talked enough, I think."};
    string[] isThatTheTime_Humorous = new [] { "I could spend all day talking, but I must be off.", "Thank you, I have enjoyed our chat!", "Time for me to be off, I think!"};
    string[] isThatTheTime_Default = new [] { "Goodness, but is that the time?", "I must go, it is late.",
        "Excuse me, I must go now.", "I have to go.", "I'm afraid I have to go now."};

    /// <summary>
    /// The first matching manner in this order wins, e.g. a sea-dog who is also suspicious gets the
    /// sea-dog lines.
    /// </summary>
    string isThatTheTimeDialogue {
        get {
            string[] arr;
            if (characterIs("sea-dog")) {
                arr = isThatTheTime_SeaDog;
            } else if (characterIs("feminine") || characterIs("wistful")) {
                arr = isThatTheTime_Feminine_Wistful;
            } else if (characterIs("suspicious")) {
                arr = isThatTheTime_Suspicious;
            } else if (characterIs("stubborn")) {
                arr = isThatTheTime_Stubborn;
            } else if (characterIs("soldier")) {
                arr = isThatTheTime_Soldier;
            } else if (characterIs("humorous")) {
                arr = isThatTheTime_Humorous;
            } else {
                arr = isThatTheTime_Default;
            }
            return arr.GetRandomItem();
        }
    }


    /// <summary>
    /// Unlike isThatTheTimeDialogue, pools lines from every matching manner; the default lines are
    /// used only when none match.
    /// </summary>
    string DontKnowDialogueButHonestly(bool doesJourneyExistReally) {
        List<string> arr = new List<string>();
        if (characterIs("sea-dog")) {
            if (doesJourneyExistReally) {
                arr.AddRange(new [] { "Ah, now there's a question and a half.",
                    "I haven't the faintest notion, I'm afraid.",
                    "Who can say, lad, who can say?" });

            } else {
                arr.AddRange(new [] { "I fear most likely not.",
                    "I think you're barking up the wrong tree, as they say.",
                    "I doubt you'll be travelling that way.",
                    "I've never heard of such a thing, never once at all."});
            }
        }
        if (characterIs("feminine") || characterIs("wistful")) {
            if (doesJourneyExistReally) {
                arr.AddRange(new [] { "Perhaps: such a wonderful age we live in!",
                    "I would not be surprised, certainly!",
                    "Maybe. I hope so!",
                    "I would love to travel that way!" });
            } else {
                arr.AddRange(new [] { "I've never heard of such a thing.",
                    "Surely that would not be possible!",
                    "I would not hold out too much hope, Monsieur!",
                    "That seems quite impossible to me!" });
            }
        }
        if (characterIs("suspicious")) {
            if (doesJourneyExistReally) {
                arr.AddRange(new [] { "What's your reason for asking?",
                    "What makes you think I'd know?",
                    "Why are you asking me?",
                    "You're after something.",
                    "I don't like all these questions." });
            } else {
                arr.AddRange(new [] { "I think you've gone the wrong way.",
                    "Seems unlikely to me.",
                    "I've never heard of one.",
                    "I think not.",
                    "I don't like all these questions." });
            }
        }
        if (characterIs("stubborn")) {
            if (doesJourneyExistReally) {
                arr.AddRange(new [] { "Oh, I don't know.",
                    "Who can say?",
                    "Do you ever stop asking questions?",
                    "Enough of your chatter.",
                    "Do be quiet." });
            } else {
                arr.AddRange(new [] { "Surely not.",
                    "I wouldn't believe it.",
                    "Sounds unlikely." });
            }
        }
        if (characterIs("soldier")) {
            if (doesJourneyExistReally) {
                arr.AddRange(new [] { "I couldn't tell you even if I knew.",
                    "There are something things I can't discuss.",
                    "You'll have to find that out for your" });
            } else {
                arr.AddRange(new [] { "I fear not.",
                    "That'd be useful, certainly.",
                    "I've never heard of it.",
                    "I think you'll be disappointed.",
                    "Sadly, no.",
                    "I don't believe so." });
            }
        }
        if (characterIs("humorous") || characterIs("wild")) {
            if (doesJourneyExistReally) {
                arr.AddRange(new [] { "Wouldn't you like to know, eh?",
                    "Now there's a question!",
                    "Ah, if only you knew!",
                    "Maybe, maybe not, who can say?" });
            } else {
                arr.AddRange(new [] { "You'd do better looking for El Dorado itself, I think.",
                    "I don't think so, friend.",
                    "Ah, sounds unlikely to me.",
                    "I think someone's been telling tall tales.",
                    "No such route, I'd wager." });
            }
        }
        if (arr.Count == 0) {
            if (doesJourneyExistReally) {
                arr.AddRange(new [] { "I don't know.",
                    "My apologies, I could not say.",
                    "Perhaps!"});

            } else {
                arr.AddRange(new [] { "Most likely not.",
                    "I doubt it.",
                    "I think you're out of luck there.",
                    "Seems unlikely to me."});
            }
        }

        return arr.GetRandomItem();
    }

    /// <summary>
    /// Lead-ins are written lower-case because EnunciateClue capitalises the whole line afterwards.
    /// </summary>
    string[] letMeSayDialogue_Humorous = new [] { "now here's a thing:", "well, listen to this:", "let me tell you - ",
        "now they say that", "I wouldn't be surprised if"};
    string[] letMeSayDialogue_Excitable = new [] { "yes, but,", "also, did you know,", "can I just say,", "what about this:", "also,", "not just that, but" };
    string[] letMeSayDialogue_Prim_Sour = new [] { "well,", "I know that", "you might be interested that", "for instance,"};
    string[] letMeSayDialogue_Seadog = new [] { "ah, now, here's a thing:", "let me tell you a tale:", "here's what I heard:","here's the scuttlebutt",
        "the gossip between decks is", "I've heard it said that"};
    string[] letMeSayDialogue_Stubborn = new [] { "yes, well,", "hear this:", "so:"};
    string[] letMeSayDialogue_Wistful = new [] { "oh, but now,","I've heard that","And they say that", "I think it's true that"};
    string[] letMeSayDialogue_Soldier = new [] { "you should know that", "you had best remember that", "let me tell you something:", "remember this:",
        "now listen to me;", "more importantly,", "Look here;" };
    string[] letMeSayDialogue_Default = new [] { "let me tell you that", "here's something:", "I hear that", "I'm told",
        "I've heard that", "apparently", "the rumour is", "they say", "some people say"};
    
    /// <summary>
    /// The first matching manner in this order decides the lead-in list.
    /// </summary>
    string letMeSayDialogue {
        get {
            string[] arr;
            if (characterIs("humorous")) {
                arr = letMeSayDialogue_Humorous;
            } else if (characterIs("excitable")) {
                arr = letMeSayDialogue_Excitable;
            } else if (characterIs("prim") || characterIs("sour")) {
                arr = letMeSayDialogue_Prim_Sour;
            } else if (characterIs("sea-dog")) {
                arr = letMeSayDialogue_Seadog;
            } else if (characterIs("stubborn")) {
                arr = letMeSayDialogue_Stubborn;
            } else if (characterIs("wistful")) {
                arr = letMeSayDialogue_Wistful;
            } else if (characterIs("soldier")) {
                arr = letMeSayDialogue_Soldier;
            } else {
                arr = letMeSayDialogue_Default;
            }
            return arr.GetRandomItem();
        }
    }

    string[] letMeAskStrings = new [] { "did you realise that", "did you know", "have you heard that"};
    /// <summary>
    /// One random question opener, used by EnunciateClue when it turns a clue into a question.
    /// </summary>
    string letMeAskDialogue {
        get {
            return letMeAskStrings.GetRandomItem();
        }
    }

    string[] dontKnowBut_Excitable_Feminine = new [] { "I wish I knew! But", "I don't know, but", "Probably! But" };
    string[] dontKnowBut_Sour_Stubborn = new [] { "Who cares? But", "Maybe. But", "No idea, but I do know" };
    string[] dontKnowBut_Soldier_Stalwart = new [] { "Look here:", "Never mind that:", "Now you listen to me:", "Let's just say that" };
    string[] dontKnowBut_Seadog = new [] { "Here's a thing I can tell you:", "I'll say only this:", "Here's the scuttlebutt:", "All I'll say is this:"};
    string[] dontKnowBut_Prim = new [] { "I'm sure I have no idea, but", "How would I know? Only", "What a question! Still,", "Monsieur, really. But"};
    string[] dontKnowBut_Posh = new [] { "My good man,", "No idea! But", "You'd have to ask my secretary, but"};
    string[] dontKnowBut_Default = new [] { "I don't know, but", "Look:", "Maybe, but", "I don't know, but" };
   
    /// <summary>
    /// Pools the lead-ins of every matching manner, falling back to the default list only when none
    /// match.
    /// </summary>
    string dontKnowButDialogue {
        get {
            List<string> arr = new List<string>();
            if (characterIs("excitable") || characterIs("feminine")) {
                arr.AddRange(dontKnowBut_Excitable_Feminine);
            }
            if (characterIs("sour") || characterIs("stubborn")) {
                arr.AddRange(dontKnowBut_Sour_Stubborn);
            }
            if (characterIs("soldier") || characterIs("stalwart")) {
                arr.AddRange(dontKnowBut_Soldier_Stalwart);
            }
            if (characterIs("seadog")) {
                arr.AddRange(dontKnowBut_Seadog);
            }
            if (characterIs("prim")) {
                arr.AddRange(dontKnowBut_Prim);
            }
            if (characterIs("posh")) {
                arr.AddRange(dontKnowBut_Posh);
            }
            if (arr.Count == 0) {
                arr.AddRange(dontKnowBut_Default);
            }
            return arr.GetRandomItem();
        }
    }
}
