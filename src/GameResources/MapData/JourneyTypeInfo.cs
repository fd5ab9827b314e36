/*
 * Describes one journey type, keyed by its condition name. It holds the words used in generated
 * text and a health modifier, all read from JSON once in the constructor.
 */
using Newtonsoft.Json.Linq;

namespace GameResources.MapData {
	class JourneyTypeInfo : IJourneyTypeInfo {
		private string _condition;

		private string _journeyAdjective;
		private string _descriptiveAdjective;
		 public string _descriptiveNoun;
		 public bool _singularArticle;

		private int _healthMod;


		public JourneyTypeInfo(string condition, JToken journeyTypeData) {
			this._condition = condition;

			// "journeyAdjective", "descriptiveAdjective" and "health-mod" are read with the
			// JObject indexer and then ToObject, so a missing one of these keys throws here.
			// "descriptiveNoun" and "singularArticle" are read through ChildAsObject instead.
			this._journeyAdjective = journeyTypeData["journeyAdjective"].ToObject<string>();
			this._descriptiveAdjective = journeyTypeData["descriptiveAdjective"].ToObject<string>();
			this._descriptiveNoun = journeyTypeData.ChildAsObject<string>("descriptiveNoun");
			
			this._singularArticle = journeyTypeData.ChildAsObject<bool>("singularArticle");

			this._healthMod = journeyTypeData["health-mod"].ToObject<int>();
		}


		public string condition {
			get {
				return this._condition;
			}
		}

		public string journeyAdjective {
			get {
				return this._journeyAdjective;
			}
		}

		public string descriptiveAdjective {
			get {
				return this._descriptiveAdjective;
			}
		}

		public string descriptiveNoun {
			get {
				return this._descriptiveNoun;
			}
		}

		public bool singularArticle {
			get {
				return this._singularArticle;
			}
		}

		public int healthMod {
			get {
				return this._healthMod;
			}
		}
	}
}
