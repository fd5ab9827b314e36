/// <summary>
/// The game's version, as recorded in saves and uploads.
/// </summary>
public interface IVersionNumber {
	string versionNumberString { get; }
	string versionWithTimeStamp { get; }
}
