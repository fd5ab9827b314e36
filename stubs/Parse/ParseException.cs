// Stands in for Parse.ParseException of the Parse client SDK: a failed request and its code.
using System;

namespace Parse
{
	public class ParseException : Exception
	{
		public enum ErrorCode
		{
			ObjectNotFound = 101,
			ScriptFailed = 141,
			UsernameTaken = 202
		}

		public ParseException(ErrorCode code, string message) : base(message)
		{
			Code = code;
		}

		public ErrorCode Code { get; private set; }
	}
}
