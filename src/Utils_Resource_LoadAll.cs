using System.Collections.Generic;

public static partial class Utils {
	public static partial class Resource {
		/// <summary>
		/// Every T in the Resources folder, keyed by asset name.
		/// </summary>
		public static IDictionary< string, T > LoadAll< T >( string folder ) where T : UnityEngine.Object {
			var result = new Dictionary< string, T >();
			foreach( var asset in UnityEngine.Resources.LoadAll< T >( folder ) ) {
				result[ asset.name ] = asset;
			}
			return result;
		}
	}
}
