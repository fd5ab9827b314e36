/*
 * Stores custom journeys by name, keeping names unique by raising each new journey's nameIndex
 * until its name is unused.
 */
using Game.Player;
using GameResources.MapData;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace GameData.Journeys
{
	public class CustomJourneyInfos : ICustomJourneyInfosMutable, ICustomJourneyInfos
	{
		private IDictionary<string, IJourneyInfo> _customJourneys = new Dictionary<string, IJourneyInfo>();

		/// <summary>
		/// The cast requires an ICustomJourneyInfo. Because name includes nameIndex, a clash on the
		/// base name retries with "(2)" appended, then "(3)", and so on.
		/// </summary>
		public void AddCustomJourney(IJourneyInfo journey)
		{
			var customJourney = (ICustomJourneyInfo)journey;
			while(_customJourneys.ContainsKey(customJourney.name))
			{
				++customJourney.nameIndex;
			}
			_customJourneys[customJourney.name] = (IJourneyInfo)customJourney;
		}

		public IJourneyInfo GetJourneyWithName(string name)
		{
			return customJourneys.GetOrDefault(name);
		}

		public IDictionary<string, IJourneyInfo> customJourneys { get { return _customJourneys.AsReadOnly(); } }
		
		public void Reset() => _customJourneys.Clear();
	}
}
