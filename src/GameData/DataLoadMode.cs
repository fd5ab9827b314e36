/*
 * Two load modes, asynchronous and synchronous, for selecting how data is loaded.
 */
namespace GameData {

	public enum DataLoadMode {
		Asynchronous,
		Synchronous,
	}

}
