using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using GameData.Multiplayer;
using GameData.Multiplayer.Parse;
using GameResources.Items;
using GameResources.MapData;
using Game.Player;

namespace Game
{
	/// <summary>
	/// An incident that can publish itself to the cloud.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class Incident : IncidentBase
	{
		public Incident()
		{
		}

		#region DynamicEvent - To Incident

		/// <summary>
		/// Returns all the game events that are supported by this class to
		/// create incidents from.
		/// </summary>
		/// <value>The supported game event names.</value>
		public static ICollection<string> supportedGameEventNames
		{
			get
			{
				// This returns a read-only view over the static handler table, so callers cannot
				// add or remove event names.
				return _gameEventTextHandlers.Keys.AsReadOnly();
			}
		}

		/// <summary>
		/// Returns a new incident for the given game event and its args.  If the
		/// specified game event is unknown, this method will return null
		/// </summary>
		/// <param name="eventArgs">Event arguments.</param>
		public static Incident IncidentWithGameEvent(DynamicEvent.Args eventArgs)
		{
			string incidentText = IncidentTextForGameEvent(eventArgs);
			if(incidentText != null)
			{
				// Time, position, money, health and day are all read from the current game state
				// when the incident is created, not from the event's data.
				Incident incident = IncidentWithText(incidentText, GameData.Static.clock.currentTime, player.coordinates);
				incident.transportType = player.mostRecentTransportType;
				incident.gameEvent = eventArgs.name;
				incident.money = player.money;
				incident.health = player.health;
				incident.dayAdjustedForDateLine = player.dayNumberAdjustedForDateLine;

				return incident;
			} else
			{
				return null;
			}

		}

		/// <summary>
		/// Returns the incident text for a given game event and its args if that
		/// game event is known to this class.  Otherwise, returns null.
		/// </summary>
		/// <returns>The text for a known game event.</returns>
		/// <param name="eventArgs">Event arguments.</param>
		private static string IncidentTextForGameEvent(DynamicEvent.Args eventArgs)
		{
			// Event names with no handler produce null, and callers treat null as "no incident".
			Func<DynamicEvent.Args, string> handler = _gameEventTextHandlers.GetOrDefault(eventArgs.name);
			if (handler != null) {
				return handler(eventArgs);
			}

			return null;
		}

		/// <summary>
		/// Creates a dictionary of game event name to a closure that takes a DynamicEvent Args object and returns incident text describing the incident.
		/// </summary>
		/// <returns>The game event text handlers dictionary.</returns>
		private static Dictionary<string, Func<DynamicEvent.Args, string>> CreateGameEventTextHandlers()
		{
			return new Dictionary<string, Func<DynamicEvent.Args, string>>
			{
				{
					"PlayerArrivedAtCity", 
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						// A direct cast throws if the key is missing or holds the wrong type.
						// Handlers assume each event's data dictionary carries the listed keys.
						var city = (ICityInfo)data ["city"];
						var clockTime = (Utils.Time)data ["time"];
						string timeInWords = TextGen.Calendar.TimeInWordsForHours((int)clockTime.hoursPart.hours, 0);

						// About half of arrivals omit the time, which varies the wording of the
						// log.
						if(Utils.Random.RandomFloat() < 0.5f)
						{
							return "Arrived in " + city.displayName;
						} else
						{
							return "Arrived in " + city.displayName + " at " + timeInWords;
						}
					}
				},
				{
					"PlayerBeganTravellingTo",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						// An "as" cast yields null on a type mismatch, and that null then throws
						// at the displayName access below.
						var city = data ["city"] as ICityInfo;
						return "Departed for " + city.displayName;
					}
				},
				{
					"PlayerDidBribe",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						var journey = data["journey"] as IJourneyInfo;
						string depart = new List<string>
						{
							"Departed",
							"Left"
						}.GetRandomItem();
						return depart + " early on the " + journey.routeName;
					}
				},
				{
					"PlayerBoughtPreciousItem",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						var item = data["item"] as IItem;
						var price = (GameData.MoneyValue)data["price"];
						return string.Format("{0}, bought for {1}!", item.displayName, price.ToString());
					}
				},
				{
					"PlayerDidSellForProfit",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						var item = data["item"] as IItem;
						var price = (GameData.MoneyValue)data["price"];
						return string.Format("{0}, sold for {1}!", item.displayName, price.ToString());
					}
				},
				{
					"PlayerChangedCourse", 
					_ =>
					{
						// This reads the player's active journey rather than the event data, so an
						// active journey must exist when the event fires.
						var destination = player.activeJourney.destinationCity;
						// A null name or a waypoint destination falls back to a generic line.
						if((destination.displayName != null) && !destination.isWaypoint)
						{
							var phrases = new List<string>
							{
								"Changed destination to",
								"Changed course for",
								"Altered direction to",
								"Re-routed to"
							};
							return phrases.GetRandomItem() + " " + destination.displayName;
						} else
						{
							return "Changed course!";
						}
					}
				},
				{
					"PlayerDidLoseSuitcase",
					_ => "Lost a suitcase!"
				},
				{
					"PlayerDidLoseAllSuitcases",
					_ => "Lost all my luggage!"
				},
				{
					"IncidentWorthyFoggPresenceChanged",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						var foggIsMissing = (bool)data["withoutFogg"];
						if(foggIsMissing)
						{
							return "Separated from Monsieur Fogg!";
						} else
						{
							return "Reunited with Monsieur Fogg!";
						}
					}
				},
				{
					"PlayerSleptRough",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						var city = (ICityInfo)data ["city"];
						return "Slept rough in " + city.displayName;
					}
				},
				{
					"PlayerGotFundsFromBank",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						var amount = (int)data["amount"];
						// The amount is an int of whole pounds, converted to a MoneyValue before
						// formatting.
						var moneyString = TextGen.Money.PriceInPounds(GameData.MoneyValue.ForPounds(amount));
						var city = (ICityInfo)data ["city"];
						return "Collected " + moneyString + " from the bank in " + city.displayName;
					}
				},
				{
					"PlayerWentBegging",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						var city = (ICityInfo)data ["city"];
						return "Begged for aid on the streets of " + city.displayName;
					}
				}, 
				{
					"StoryReportedIncident",
					eventArgs =>
					{
						var data = eventArgs.data as IDictionary<string, object>;
						// The story supplies its own text, so it is returned verbatim.
						var text = (string)data ["text"];
						return text;
					}
				}
			};
		}

		#endregion - To Incident

		#region Factory Methods

		/// <summary>
		/// Returns a new incident with the given text and the given
		/// supplementary metadata.
		/// </summary>
		/// <returns>The incident.</returns>
		public static Incident IncidentWithText(string incidentText, Utils.Time clockTime, UnityEngine.Vector2 coordinates)
		{
			return new Incident
			{
				_text = incidentText,
				_clockTime = clockTime,
				_coordinates = coordinates
			};
		}

		#endregion - Factory Methods

		#region IncidentBase Abstract Members

		/// <summary>
		/// Text of the incident.
		/// </summary>
		/// <value>The text of the incident.</value>
		public override string text
		{
			get { return _text; }
			set { _text = value; }
		}

		/// <summary>
		/// Latitude and Longitude of the incident.
		/// </summary>
		/// <value>The coordinates of the incident.</value>
		public override Vector2 coordinates
		{
			get { return _coordinates; }
			set { _coordinates = value; }
		}

		/// <summary>
		/// Gets the game days and minutes at which the incident occurred.
		/// </summary>
		/// <value>The game days and minutes at which the incident occurred.</value>
		public override Utils.Time clockTime
		{
			get { return _clockTime; }
			set { _clockTime = value; }
		}

		/// <summary>
		/// Gets the method of transport by which the incident occurred.
		/// </summary>
		/// <value>The method of transport by which the incident occurred.</value>
		public override string transportType
		{
			get { return _transportType; }
			set { _transportType = value; }
		}

		/// <summary>
		/// The game event that generated the incident.
		/// </summary>
		/// <value>The game event that generated the incident.</value>
		public override string gameEvent
		{
			get { return _gameEvent; }
			set { _gameEvent = value; }
		}

		/// <summary>
		/// The player's balance of cash at the time of the incident.
		/// </summary>
		/// <value>The player's balance of cash at the time of the incident.</value>
		public override GameData.MoneyValue money
		{
			get { return _money; }
			set { _money = value; }
		}

		/// <summary>
		/// The player's health at the time of the incident.
		/// </summary>
		/// <value>The player's health at the time of the incident.</value>
		public override int health
		{
			get { return _health; }
			set { _health = value; }
		}

		/// <summary>
		/// The player's number of days on route at the time of the incident.  When crossing the date line (when travelling East to West) this day number decreases by 1 upon day switchover.
		/// </summary>
		/// <value>The player's number of days on route at the time of the incident.</value>
		public override int dayAdjustedForDateLine
		{
			get { return _dayAdjustedForDateLine; }
			set { _dayAdjustedForDateLine = value; }
		}

		/// <summary>
		/// Represents the incident as a Parse object ready for uploading to the cloud.
		/// May be null if the object could not be created for whatever reason.
		/// </summary>
		/// <value>The parse object.</value>
		public override Parse.ParseObject parseObject
		{
			get
			{
				Parse.ParseObject parseObject = null;

				// Any failure while building the object, such as an exception from a property,
				// yields null instead of propagating.
				try
				{
					parseObject = new Parse.ParseObject("Incident");
					parseObject.ACL = ParseHelpers.defaultACL;
					parseObject["text"] = text;
					if(transportType != null)
					{
						parseObject["transportType"] = transportType;
					}
					// The coordinates are stored as a "{x, y}" string rather than a geo type.
					// Formatting uses the invariant culture, as Vector2FromiOSString parses it.
					parseObject["coordinates"] = "{" + coordinates.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + coordinates.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}";
					parseObject["clockTime"] = clockTime.minutes;

					if(gameEvent != null)
					{
						parseObject["gameEvent"] = ConvertEventNameToParseName(gameEvent);
					}

					parseObject["moneyInPence"] = money.pence;
					parseObject["health"] = health;
					parseObject["dayAdjustedForDateLine"] = dayAdjustedForDateLine;
				} catch (Exception)
				{
					parseObject = null;
				}

				return parseObject;
			}
		}

		#endregion - IncidentBase Abstract Members

		#region Helper Methods

		/// <summary>
		/// Returns the given event name converted to a form that can be stored by parse.
		/// </summary>
		/// <returns>The name of the event, converted for parse storage.</returns>
		/// <param name="gameEvent">The event based name.</param>
		private static string ConvertEventNameToParseName(string gameEvent)
		{
			// Event names are stored with a "k" prefix. For example, "PlayerSleptRough" is stored
			// as "kPlayerSleptRough".
			return "k" + gameEvent;
		}

		#endregion - Helper Methods

		#region Properties

		private static IPlayer player { get { return Static.player; } }

		#endregion - Properties

		#region Fields

		#region DynamicEvent->IncidentBase Handlers

		/// <summary>
		/// Built once when the type initializes. supportedGameEventNames reflects exactly these
		/// keys.
		/// </summary>
		private static Dictionary<string, Func<DynamicEvent.Args, string>> _gameEventTextHandlers = CreateGameEventTextHandlers();

		#endregion - DynamicEvent->IncidentBase Handlers

		#region Incident Members

		/// <summary>
		/// MemberSerialization.OptIn means only the fields marked with JsonProperty are serialized.
		/// </summary>
		[JsonProperty]
		private string _text;
		[JsonProperty]
		private UnityEngine.Vector2 _coordinates;
		[JsonProperty]
		private Utils.Time _clockTime;
		[JsonProperty]
		private string _transportType;
		[JsonProperty]
		private string _gameEvent;
		[JsonProperty]
		private GameData.MoneyValue _money;
		[JsonProperty]
		private int _health;
		[JsonProperty]
		private int _dayAdjustedForDateLine;

		#endregion - Incident Members

		#endregion - Fields
	}
}
