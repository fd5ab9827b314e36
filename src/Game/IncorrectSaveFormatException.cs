using System;

namespace Game
{
	/// <summary>
	/// Exception signalling that the save data loaded is not of the format we require to play.
	/// </summary>
	public class IncorrectSaveFormatException : Exception
	{
		/// <summary>
		/// No message is passed to the base Exception, so the exception's Message is the default
		/// text. The two version numbers are exposed only through the properties.
		/// </summary>
		public IncorrectSaveFormatException(int saveFormatVersionFound, int saveFormatVersionRequired)
		{
			_saveFormatVersionRequired = saveFormatVersionRequired;
			_saveFormatVersionFound = saveFormatVersionFound;
		}

		/// <summary>
		/// The version of save data we found on the machine we expected to play saved game data from.
		/// </summary>
		public int saveFormatVersionFound { get { return _saveFormatVersionFound; } }

		/// <summary>
		/// The version of save data we required to play saved game data.  In an ideal world, this would match <see cref="saveFormatVersionFound"/>.
		/// </summary>
		public int saveFormatVersionRequired { get { return _saveFormatVersionRequired; } }

		private int _saveFormatVersionFound;
		private int _saveFormatVersionRequired;
	}
}
