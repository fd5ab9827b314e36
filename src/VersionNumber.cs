using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Holds the version set in the inspector. The time stamp is when the game's code was built,
/// read from the build output, so builds of the same version can be told apart.
/// </summary>
public class VersionNumber : MonoBehaviour, IVersionNumber {
	public string version;

	public string versionNumberString {
		get { return version; }
	}

	public string versionWithTimeStamp {
		get { return version + " (" + buildTimeStamp + ")"; }
	}

	static string buildTimeStamp {
		get {
			DateTime buildTime = File.GetLastWriteTimeUtc( typeof( VersionNumber ).Assembly.Location );
			return buildTime.ToString( "yyyy-MM-dd HH:mm" ) + " UTC";
		}
	}
}
