/*
 * Holds a settable Newtonsoft JSON token of custom story data.
 */
namespace Teltedor
{
	using Newtonsoft.Json.Linq;

	public interface IStoryCustomContent {
		JToken tokenOfData { get; set; }
    }
}
