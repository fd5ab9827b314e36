/*
 * Read-only pairing of a response label and its action, used to pass responses into and out of
 * FullScreenQuestionView.
 */
using System;

namespace GameViews.FullScreenQuestion
{
	public struct PossibleResponseData
	{
		string _responseText;
		Action _responseAction;
		
		public PossibleResponseData (string text, Action action)
		{
			_responseText = text;
			_responseAction = action;
		}
		
		public string responseText { get { return _responseText; } }
		public Action responseAction { get { return _responseAction; } }
	}
}
