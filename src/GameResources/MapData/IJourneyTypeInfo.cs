/*
 * Wording and health modifier for one journey condition, looked up by condition.
 */
namespace GameResources.MapData
{
	public interface IJourneyTypeInfo {
		string condition { get;}
		string journeyAdjective { get;}
		string descriptiveAdjective { get; }
		string descriptiveNoun { get; }
		bool singularArticle {get;}
		int healthMod { get; }
	}

}
