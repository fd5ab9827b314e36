/*
 * Builds an incident from a Parse object. Text, coordinates and clock time are read with Get,
 * while the other fields are read with TryGetValue and keep their default values when absent. The
 * source object stays reachable through parseObject.
 */
using Parse;
using Maths = Utils.Maths;
using UnityEngine;

namespace GameData
{
	namespace Multiplayer
	{
		namespace Parse
		{
			// Description of a journey run by some other player which we are updating our globe view with
			public class ParseIncident : IncidentBase
			{
				/// <summary>
				/// Private, so instances come only from IncidentWithParseObject.
				/// </summary>
				ParseIncident(ParseObject parseObject)
				{
					// Get throws when a key is missing; MultiplayerDataProvider's conversion loop
					// catches that and skips the object.
					_text = parseObject.Get<string>("text");
					_coordinates = Maths.Vector2FromiOSString(parseObject.Get<string>("coordinates"));
					// Stored in Parse as whole minutes; 90 becomes Utils.Time.ForMinutes(90).
					_clockTime = Utils.Time.ForMinutes(parseObject.Get<int>("clockTime"));
					parseObject.TryGetValue<string>("transportType", out _transportType);
					parseObject.TryGetValue<string>("gameEvent", out _gameEvent);
					int moneyInPence;
					// Without moneyInPence, _money stays at its default rather than becoming a
					// zero amount.
					if (parseObject.TryGetValue<int>("moneyInPence", out moneyInPence))
					{
						_money = MoneyValue.ForPence(moneyInPence);
					}
					// A missing health or dayAdjustedForDateLine value reads as 0.
					parseObject.TryGetValue<int>("health", out _health);
					parseObject.TryGetValue<int>("dayAdjustedForDateLine", out _dayAdjustedForDateLine);
					
					_parseObject = parseObject;
				}
				
				public static IIncident IncidentWithParseObject(ParseObject parseObject)
				{
					IIncident result = new ParseIncident(parseObject);
					return result;
				}
				
				public override string text {get {return _text;} set {_text = value;}}
				public override Vector2 coordinates {get {return _coordinates;} set {_coordinates = value;}}
				public override Utils.Time clockTime {get {return _clockTime;} set {_clockTime = value;}}
				public override string transportType {get {return _transportType;} set {_transportType = value;}}
				public override string gameEvent {get {return _gameEvent;} set {_gameEvent = value;}}
				public override MoneyValue money {get {return _money;} set {_money = value;}}
				public override int health {get {return _health;} set {_health = value;}}
				public override int dayAdjustedForDateLine {get {return _dayAdjustedForDateLine;} set {_dayAdjustedForDateLine = value;}}
				
				public override ParseObject parseObject {get {return _parseObject;}}
				
				string _text;
				Vector2 _coordinates;
				Utils.Time _clockTime;
				string _transportType;
				string _gameEvent;
				MoneyValue _money;
				int _health;
				int _dayAdjustedForDateLine;

				ParseObject _parseObject;
			}
		}
	}
}
