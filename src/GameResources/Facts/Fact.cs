/*
 * Holds the fact entries for one city and turns them into clues. Each entry is either a plain
 * string or a list of strings. CluesBasedOnFact derives a label and a spoken description for each
 * entry and skips any whose label clue generation finds among the existing clues.
 */
using GameResources.MapData;
using System.Collections.Generic;
using System.Linq;
using System;
using GameData.Clues;

namespace GameResources.Facts
{
	public class Fact : IFact
	{
		ICityInfo _city;
		/// <summary>
		/// Entries as FactData.ReadFacts builds them: strings or read-only string lists.
		/// </summary>
		IList<object> _facts;

		public Fact(ICityInfo city, IList<object> facts)
		{
			_city = city;
			_facts = facts;
		}

		public ICityInfo city {
			get {
				return _city;
			}
		}

		public IList<Clue> CluesBasedOnFact (IList<Clue> existingClues)
		{
			IList<Clue> clues = new List<Clue>();

			foreach (var fact in _facts) {
				string label, description;
				// List form: the first element is the label and the last is the description, so a
				// one-element list uses the same text for both.
				if (fact is IList<string>) {
					var factList = (IList<string>)fact;
					label = factList [0];
					description = factList.Last ();
				} else {
					string factString = (string)fact;
					label = factString;
					string cityName = city.displayName;
					if(factString.StartsWith(cityName)) {
						description = "I'm told " + fact;
					} else if (factString.StartsWith("I")) {
						description = factString;
					} else {
						description = "I'm told " + factString.ToLowerFirstCharacter ();
					}
				}

				// The label is the key used to remove duplicates against clues the player already
				// has.
				if (!GameData.Static.clueGeneration.DoExistingCluesIncludeFact(existingClues, label)) {
					clues.Add(Clue.CreateFactClueAboutCity (city, label, description));
				}
			}

			return clues;
		}

		private bool GetIsValid ()
		{
			var isValid = _city != null;
			foreach (var fact in _facts) {
				isValid = isValid && fact != null && (fact is string || fact is IList<string>);
			}

			return isValid;
		}
	}
}
