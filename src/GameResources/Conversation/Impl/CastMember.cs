/*
 * Builds one conversation character from its JSON entry and exposes the values through read-only
 * properties. The public constructor reads the name, image file, address, salute, departure city,
 * lock variable, day window, journey names, manners and question-and-answer lists. The departure
 * city is resolved through Static.mapData during construction, so map data must be loaded before a
 * cast member is built. The portrait asset is loaded from Resources the first time characterImage
 * is read, then cached. A private constructor, used only by GetFogg, builds a minimal Fogg with
 * just a name, an image file and manners.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameResources.MapData;
using Newtonsoft.Json.Linq;
using UnityEngine;
using U3D.Threading.Tasks;
using GameData;

namespace GameResources.Conversation.Impl
{
	public class CastMember : ICastMember
	{
		/// <summary>
		/// Resources folder that characterImagePath joins in front of the image file name.
		/// </summary>
		const string imageFileResourceLocation = "Character Placements";
		
		IConversationData _owner;
		string _name;
		string _characterImageFileName;
		ConversationCharacterData _characterImage;
		string _address;
		/// <summary>
		/// Used when the "salute" key reads as null; an empty string from the JSON is kept as it
		/// is.
		/// </summary>
		const string _defaultSalute = "Greetings, Passepartout!";
		string _salute;
		ICityInfo _departsAtCity;
		string _lockVariable;
		int _fromDay;
		int _untilDay;
		ReadOnlyCollection<string> _journeyNames;
		ReadOnlyCollection<string> _characterManners;
		ReadOnlyCollection<ReadOnlyCollection<string>> _questionsAndAnswers;

		public CastMember (IConversationData owner, string name, JToken data)
		{
			_owner = owner;
			_name = name;
			_characterImageFileName = data.ChildAsObject<string> ("imageFile");
			_address = data.ChildAsObject<string> ("address");
			
			_salute = data.ChildAsObject<string> ("salute");
			if (_salute == null) {
				_salute = _defaultSalute;
			}

			var departCityName = data.ChildAsObject<string> ("departs");
			if (!string.IsNullOrEmpty (departCityName)) {
				// Looked up by name in the loaded map, which is why ConversationData builds cast
				// members only after the map's load task.
				_departsAtCity = Static.mapData.cities [departCityName];
			}

			_lockVariable = data.ChildAsObject<string> ("variable");

			_fromDay = data.ChildAsObject<int> ("fromDay");
			_untilDay = data.ChildAsObject<int> ("untilDay");

			// Only questionAndAnswers is null-checked in its reader, so every entry is expected to
			// carry "journeys" and "manner".
			ReadJourneysData (data ["journeys"]);
			ReadMannerData (data ["manner"]);
			ReadQuestionsAndAnswers (data ["questionAndAnswers"]);
		}

		/// <summary>
		/// Leaves owner, address, salute, journeys and questions null and both days zero, so Fogg's
		/// salute is null rather than the default.
		/// </summary>
		private CastMember (string name, string imageFileName, IList<string> manners)
		{
			_name = name;
			_characterImageFileName = imageFileName;
			_characterManners = new ReadOnlyCollection<string> (manners.Clone ());
		}

		public string name {
			get { return _name; }
		}

		/// <summary>
		/// The resource is loaded on first read; if the load finds nothing, the field stays null
		/// and the next read tries again.
		/// </summary>
		public ConversationCharacterData characterImage {
			get {
				LoadCharacterImageIfNecessary ();
				return _characterImage;
			}
		}

		public string characterImageFileName {
			get { return _characterImageFileName; }
		}

		/// <summary>
		/// For Fogg this joins "Character Placements" with "fogg".
		/// </summary>
		string characterImagePath {
			get {
				return Utils.Resource.PathCombine (imageFileResourceLocation, characterImageFileName);
			}
		}

		public string address {
			// Falls back to the name when no address was given, so Fogg is always addressed by his
			// name.
			get { return _address != null ? _address : name; }
		}

		public string salute {
			get { return _salute; }
		}

		public ReadOnlyCollection<string> journeyNames {
			get { return _journeyNames; }
		}

		public ICityInfo departsAtCity {
			get { return _departsAtCity; }
		}

		public string lockVariable {
			get { return _lockVariable; }
		}

		public int fromDay {
			get { return _fromDay; }
		}

		public int untilDay {
			get { return _untilDay; }
		}
		
		/// <summary>
		/// Matches the same literal that GetFogg and ConversationData.GetCastMember use.
		/// </summary>
		public bool isFogg {
			get { return name == "Monsieur Fogg"; }
		}

		/// <summary>
		/// The global flag makes every character available; otherwise the journey's name must
		/// appear in this member's journey list.
		/// </summary>
		public bool IsOnJourney (IJourneyInfo journey)
		{
			return (
				GlobalDefines.forceConverseAlwaysAvailable ||
				journeyNames.Contains (journey.name)
			);
		}

		public ReadOnlyCollection<string> characterManner {
			get { return _characterManners; }
		}

		public ReadOnlyCollection<ReadOnlyCollection<string>> questionsAndAnswers {
			get { return _questionsAndAnswers; }
		}

		public static ICastMember GetFogg ()
		{
			return new CastMember ("Monsieur Fogg", "fogg",
				new List<string> () { "fogg", "prim", "posh" }
			);
		}

		void ReadJourneysData (JToken data)
		{
			var journeyNamesList = data.ToObject<List<string>> ();
			_journeyNames = journeyNamesList.AsReadOnly ();
		}

		void ReadMannerData (JToken data)
		{
			var charManners = data.ToObject<List<string>> ();
			if (Utils.AreWarningsEnabled ())
			{
				foreach (var manner in charManners)
				{
					if (!_owner.tags.Contains (manner))
					{
					}
				}
			}
			_characterManners = charManners.AsReadOnly ();
		}

		void ReadQuestionsAndAnswers (JToken data)
		{
			// An absent key gives an empty collection, not null.
			var qa = new List<ReadOnlyCollection<string>> ();
			if (data != null) {
				var tempData = data.ToObject<List<List<string>>> ();
				foreach (var questionAndAnswers in tempData) {
					qa.Add (questionAndAnswers.AsReadOnly ());
				}
			}
			_questionsAndAnswers = qa.AsReadOnly ();
		}

		void LoadCharacterImageIfNecessary ()
		{
			if (_characterImage == null) {
				_characterImage = UnityEngine.Resources.Load<ConversationCharacterData> (characterImagePath);
			}
		}
	}
}
