/*
 * Keeps custom journeys keyed by their info, creating each journey through the globe view's
 * journey manager. On save it writes a name-keyed map of the infos, leaving out
 * FullyCustomJourneyInfo ones. On load, assigning customJourneyInfosHelper calls Reset, which
 * destroys the current journeys and clears both stores, then re-registers each info and recreates
 * its journey. journeyManager and customJourneyInfos are resolved through static accessors on
 * every call, so the globe view and journey data must exist before adding, resetting or loading.
 */
using GameResources.MapData;
using GameViews.Globe;
using GameViews.Globe.Impl;
using System.Collections.Generic;
using UnityEngine;

namespace GameData.Journeys.Impl
{
	public class CustomJourneyManager : MonoBehaviour, ICustomJourneyManagerMutable, Utils.Save.ICustomSave, ICustomJourneyManager
	{
		/// <summary>
		/// The key is the same info object that was handed to the journey manager; the value is the
		/// journey it returned.
		/// </summary>
		IDictionary<IJourneyInfo, IJourneyMutable> _customJourneys = new Dictionary<IJourneyInfo, IJourneyMutable>();

		public IDictionary<IJourneyInfo, IJourney> customJourneys
		{
			get
			{
				// Make read only.
				var dictionary = new Dictionary<IJourneyInfo, IJourney>();
				// Copies each pair into a new dictionary, so the mutable map itself is never
				// handed out through this property.
				foreach (var pair in _customJourneys)
				{
					IJourney journey = pair.Value;
					dictionary.Add(pair.Key, (IJourney)journey);
				}

				return dictionary.AsReadOnly();
			}
		}

		public IDictionary<IJourneyInfo, IJourneyMutable> customJourneysMutable
		{
			get
			{
				return _customJourneys.AsReadOnly();
			}
		}

		public IJourney GetJourneyWithName(string name)
		{
			// The name is resolved through the static info store, and the info it returns is then
			// used as the key here. The result is null when no info has that name.
			IJourneyInfo info = customJourneyInfos.GetJourneyWithName(name);
			if (info != null)
			{
				return _customJourneys.GetOrDefault(info);
			}
			return null;
		}

		public IJourney AddCustomJourney(IJourneyInfo journeyInfo)
		{
			var journey = journeyManager.CreateJourney(journeyInfo);
			// Dictionary.Add throws ArgumentException on a second add of the same info, after the
			// journey has already been created.
			_customJourneys.Add(journeyInfo, journey);
			return journey;
		}

		#region Saving

		public void Reset()
		{
			foreach (IJourneyMutable journey in _customJourneys.Values)
			{
				// Each journey is destroyed before the map is cleared, so no created journey is
				// left behind without an entry.
				journeyManager.DestroyJourney(journey as Journey);
			}
			_customJourneys.Clear();
			customJourneyInfos.Reset();
		}
		
		#endregion
		
		#region Saving

		public void OnSaveOrLoad(ref Newtonsoft.Json.Linq.JToken saveData, Utils.Save.Operation operation)
		{
			if (operation == Utils.Save.Operation.Load)
			{
				if (saveData["customJourneyInfos"] != null)
				{
					// Only runs when the key is present, so a save without custom journeys leaves
					// the current ones in place. The setter resets and rebuilds.
					customJourneyInfosHelper = saveData.DoLoadFor<IDictionary<string, IJourneyInfo>>("customJourneyInfos");
				}
			}
			else
			{
				Utils.Save.DoSaveFor(customJourneyInfosHelper, saveData, "customJourneyInfos");
			}
		}

		public IDictionary<string, IJourneyInfo> customJourneyInfosHelper
		{
			get
			{
				if (_customJourneys.Count > 0)
				{
					IDictionary<string, IJourneyInfo> dictionary = new Dictionary<string, IJourneyInfo>();
					foreach (var pair in _customJourneys)
					{
						IJourneyInfo info = pair.Value.journeyInfo;
						// Infos of this type are skipped, so they are never written to the save.
						if (!(info is FullyCustomJourneyInfo))
						{
                            // Keyed by the key's name through the indexer, so a later entry with
                            // the same name overwrites an earlier one.
                            dictionary[pair.Key.name] = pair.Value.journeyInfo;
						}
					}
					// Returns null rather than an empty map when nothing qualifies.
					return dictionary.Count > 0 ? dictionary : null;
				}
				return null;
			}
			set
			{
				Reset();

				if (value != null)
				{
					foreach (var pair in value)
					{
						IJourneyInfo info = pair.Value;
						customJourneyInfos.AddCustomJourney(info);
						// Uses the indexer, so a repeated info replaces the map entry instead of
						// throwing.
						_customJourneys[info] = journeyManager.CreateJourney(info);
					}
				}
			}
		}

		#endregion

		#region Unity Properties

		static IJourneyData journeyData
		{
			get
			{
				return Static.journeyData;
			}
		}

		static ICustomJourneyInfosMutable customJourneyInfos
		{
			get
			{
				return journeyData != null ? journeyData.customJourneysMutable : null;
			}
		}

		static JourneyManager journeyManager
		{
			get
			{
				return GameViews.Static.globeView != null ? (JourneyManager)GameViews.Static.globeView.journeyManager : null;
			}
		}

		#endregion
	}
}
