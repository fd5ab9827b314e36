using UnityEngine;
using Parse;
using Time = Utils.Time;

namespace GameData.Multiplayer
{

	public enum IncidentPriority {
		Low,
		High,
	}

	/// <summary>
	/// An event on the route, shared online through Parse.
	/// </summary>
	public interface IIncident
	{
		/// <summary>
		/// Invalid incidents are not used.
		/// </summary>
		bool isValid { get; }

		// Text Description
		string text { get; }

		// Location, is used straight from related route history item
		Vector2 coordinates { get; }
		
		// Clock Time, is used straight from related route history item
		Time clockTime { get; }
		
		// Mode used
		string transportType { get; }

		// Name of the specific event that happened
		string gameEvent{ get; }
		MoneyValue money { get; }
		int health { get; }

		/// <summary>
		/// Day number adjusted for the date line, as for the traveller.
		/// </summary>
		int dayAdjustedForDateLine { get; }

		// Priority used for sorting the events for presentation
		IncidentPriority incidentPriority { get; }
		ParseObject parseObject { get; }

	}
}
