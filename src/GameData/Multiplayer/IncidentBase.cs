/*
 * Base for multiplayer incidents: subclasses store every field, including the backing Parse
 * object, and the base derives a validity check and a priority from those fields. The priority
 * depends only on whether the incident's game event name is in a fixed set of five names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Parse;
using GameResources;

namespace GameData.Multiplayer
{
	public abstract class IncidentBase : IIncident {
	

		// high priority events
		static readonly ICollection<string> highPriorityEvents = 
			new HashSet<string>() {
				"StoryReportedIncident",
				"PlayerDidLoseAllSuitcases",
				"PlayerDidLoseSuitcase",
				"IncidentWorthyFoggPresenceChanged",
				"PlayerWentBegging"
			}.AsReadOnly();



		// abstract

		public abstract string text { get; set; }

		public abstract Vector2 coordinates { get; set; }

		public abstract Utils.Time clockTime { get; set; }

		public abstract string transportType { get; set; }

		public abstract string gameEvent { get; set; }

		public abstract MoneyValue money { get; set; }

		public abstract int health { get; set; }

		public abstract int dayAdjustedForDateLine { get; set; }

		public abstract ParseObject parseObject { get; }


		// implementation

		protected IncidentBase() {}

		public bool isValid {
			get {
				// Text must be non-empty, neither coordinate may be NaN, clock time and money must
				// not be negative, health must lie between 0 and 100 inclusive, and the
				// date-line-adjusted day must not be negative; for example, a health of 101 makes
				// the incident invalid.
				return !string.IsNullOrEmpty(text) 
					&& !float.IsNaN( coordinates.x ) 
					&& !float.IsNaN( coordinates.y ) 
					&& clockTime >= Utils.Time.zero 
					&& money >= MoneyValue.zero 
					&& health >= 0 && health <= 100 
					&& dayAdjustedForDateLine >= 0;
			}
		}


		/// <summary>
		/// Any game event outside the fixed set, null included, counts as Low priority.
		/// </summary>
		public IncidentPriority incidentPriority {
			get { return highPriorityEvents.Contains( gameEvent ) 
				? IncidentPriority.High : IncidentPriority.Low; }
		}

	}
}
