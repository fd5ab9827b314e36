/*
 * Holds a journey's extra details read from JSON and works out its departure and arrival hours.
 * The constructor reads most fields once; journeySet and the clue route name fall back to names
 * when absent. TimeForJourney derives hours from the timing words, the day count and the duration.
 * For journeys that are not flexibly timed, it picks an hour within a window using a tweak value
 * keyed on the journey set. Transport category, medium and size are looked up from the shared map
 * data on each access.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameData;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Time = Utils.Time;

namespace GameResources.MapData {
    internal class JourneyExtraInfo : IJourneyExtraInfo {
        private IJourneyInfo _owner;

        // Convenience access so we don't have to spell the entire expression every time.
        private static IMapData mapData {
            get { return Static.mapData; }
        }

        private string _journeySet;
		private string _name;
        private string _transportType;
        private string _initialTransportType;
        private string _finalTransportType;
		private int _distance;
        private int _numberOfDays;
        private MoneyValue _cost;
        private int _departuresPerWeek;
        private int _bannedDepartureDay;
        private List<string> _tags;
        private JourneyLuggageInfo _luggage;
        private string _routeNameForUseInClues;
        private bool _isFlexiblyTimed;
        private Time _duration;
        private string _departureTiming;
        private string _arrivalTiming;


		public JourneyExtraInfo(JourneyInfo owner, JToken infoData) {
            _owner = owner;
            JToken journeySet = infoData["journeySet"];
            // A journey with no journeySet forms a set named after its owner, and that name then
            // feeds the timing key in TimeForJourney.
            _journeySet = journeySet != null ? journeySet.ToObject<string>() : owner.name;
            // name, transport, distance, days, cost and departures are read with no null checks,
            // so the entry must supply them.
            _name = infoData["name"].ToObject<string>();
            _transportType = infoData["transport"].ToObject<string>();
            _initialTransportType = infoData.ChildAsObject<string>("initialTransport");
            _finalTransportType = infoData.ChildAsObject<string>("finalTransport");
            _distance = infoData["distance"].ToObject<int>();
            _numberOfDays = infoData["days"].ToObject<int>();
            // Cost is read in whole pounds, unlike item sale prices, which are read in pence.
            _cost = MoneyValue.ForPounds(infoData["cost"].ToObject<int>());
            _departuresPerWeek = infoData["departures"].ToObject<int>();
            _bannedDepartureDay = infoData.ChildAsObject<int>("neverLeaveOn");
            _tags = infoData.ChildAsObject<List<string>>("tags");
            _luggage = new JourneyLuggageInfo(this, infoData["luggage"]);
            _routeNameForUseInClues = infoData.ChildAsObject<string>("clueRouteName");
            // Clue text uses the journey name unless clueRouteName is given.
            if (_routeNameForUseInClues == null) {
                _routeNameForUseInClues = name;
            }
            _isFlexiblyTimed = infoData.ChildAsObject<bool>("flexiblyTimed");
            // Duration is in hours, with -1 passed as the default. A duration that is not positive
            // makes arrivals use timing windows instead of departure plus duration.
            _duration = Time.ForHours(infoData.ChildAsObject<int>("duration", -1));
            // The timing list gives departure first and arrival second; any further entries are
            // ignored.
            List<string> timingInfo = infoData.ChildAsObject<List<string>>("timing");
            if (timingInfo != null) {
                if (timingInfo.Count > 0) {
                    _departureTiming = timingInfo[0];
                }
                if (timingInfo.Count > 1) {
                    _arrivalTiming = timingInfo[1];
                }
            }
        }


		public string journeySet {
            get { return _journeySet; }
        }

		public string name {
			get { return _name; }
		}

        public string transportType {
            get { return _transportType; }
        }

        public string initialTransportType {
            get { return _initialTransportType; }
        }

        public string finalTransportType {
            get { return _finalTransportType; }
        }

		public int distance {
			get { return _distance; }
		}

		public int numberOfDays {
			get { return _numberOfDays; }
		}

        public MoneyValue cost {
            get { return _cost; }
        }

        public int departuresPerWeek {
            get { return _departuresPerWeek; }
        }
        
        public Time arrivalTime {
            get { return TimeForJourney(false); }
        }

        public Time departureTime {
            get { return TimeForJourney(true); }
        }

        public bool isFlexiblyTimed {
            get { return _isFlexiblyTimed; }
        }

        public Time TimeForJourney(bool onDeparture) {
            // With a positive duration, arrival is always departure plus duration taken through
            // hoursPart, and any arrival timing entry is ignored.
            if (duration > Time.zero && !onDeparture) {
                // Calculate arrival from departure time + duration
                return (TimeForJourney(true) + duration).hoursPart;
            }

            // Otherwise need to calculate a set time
            string departureOrArrivalString = (onDeparture ? _departureTiming : _arrivalTiming);
            // The chosen hour lies between defaultPostHour (low end) and defaultPreHour (high
            // end), which is 7 to 19 unless a timing word or the day count changes it.
            int defaultPreHour = 19;
            int defaultPostHour = 7;
            if (departureOrArrivalString != null) {
                int providedHour = 0;
                // A number above zero is used as the exact hour. Zero, negative or non-numeric
                // text falls through to the named windows.
                if (int.TryParse(departureOrArrivalString, out providedHour)) {
                    if (providedHour > 0) {
                        return Time.ForHours(providedHour);
                    }
                }

                // Each word sets a window; "evening", for instance, gives 16 to 21. "morning"
                // changes only the high end, to 12, and an unknown word keeps 7 to 19.
                if (departureOrArrivalString == "late") {
                    defaultPostHour = 19;
                    defaultPreHour = 22;
                } else if (departureOrArrivalString == "early") {
                    defaultPostHour = 5;
                    defaultPreHour = 9;
                } else if (departureOrArrivalString == "evening") {
                    defaultPostHour = 16;
                    defaultPreHour = 21;
                } else if (departureOrArrivalString == "afternoon") {
                    defaultPostHour = 13;
                    defaultPreHour = 18;
                } else if (departureOrArrivalString == "lateafternoon") {
                    defaultPostHour = 16;
                    defaultPreHour = 18;
                } else if (departureOrArrivalString == "midday") {
                    defaultPostHour = 12;
                    defaultPreHour = 16;
                } else if (departureOrArrivalString == "morning") {
                    defaultPreHour = 12;
                }
            } else {
                // With no timing entry, a one-day journey narrows its window. Departures end at 23
                // minus the duration hours (duration 5 gives 18) or at 14 without a duration, and
                // arrivals start at 17.
                if (this.numberOfDays == 1) {
                    if (onDeparture) {
                        if (duration > Time.zero) {
                            defaultPreHour = 23 - (int)duration.hours;
                        } else {
                        defaultPreHour = 14;
                        }
                    } else {
                        defaultPostHour = 17;
                    }
                }
            }

            if (onDeparture) {
                // Departures never start before 8, so "early" departs between 8 and 9 rather than
                // between 5 and 9.
                defaultPostHour = Mathf.Max(defaultPostHour, 8);
            }

            // Flexibly timed journeys always take the high end of the window.
            if (isFlexiblyTimed) {
                return Time.ForHours(defaultPreHour);
            } else {
                string key = journeySet + (onDeparture ? "depart" : "arrive");
                // Every journey in one set passes the same key here, built from the set name plus
                // "depart" or "arrive". The cast truncates: window 16 to 21 with a tweak of 0.5
                // gives 18.5, which becomes 18.
                int hours = (int)Mathf.Lerp(defaultPostHour, defaultPreHour, GameData.Static.random.TweakValueForString(key));
                return Time.ForHours(hours);
            }
        }

        public Time duration {
            get { return _duration; }
        }
        
        public int bannedDepartureDay {
            get { return _bannedDepartureDay; }
        }

        public ReadOnlyCollection<string> tags {
            get { return _tags.AsReadOnly(); }
        }

        public IJourneyLuggageInfo luggage {
            get { return _luggage; }
        }

        public string routeNameForUseInClues {
            get { return _routeNameForUseInClues; }
        }

        public string transportCategory {
            // Category, medium and size are all resolved from transportType alone.
            get { return mapData.TransportCategoryFromTransportType(transportType); }
        }

        public string transportMedium {
            get { return mapData.TransportMediumFromTransportType(transportType); }
        }

        public TransportSize transportSize {
            get { return mapData.TransportSizeFromTransportType(transportType); }
        }

        private IJourneyInfo owner {
            get { return _owner; }
        }
    }
}
