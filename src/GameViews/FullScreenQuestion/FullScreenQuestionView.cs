/*
 * Presents a modal question with a title, a body and one button per response. The game clock is
 * paused on its own layer while the view is shown, and that layer's command is cancelled when it
 * hides. ShowWithQuestion fills the texts, rebuilds the buttons, resets the guard and shows the
 * view. Only the first clicked response runs its action; later clicks are ignored until the next
 * ShowWithQuestion.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.FullScreenQuestion {
	public class FullScreenQuestionView : ShowHideViewUsingAnimatorBase, IFullScreenQuestionView
	{
		public PossibleResponse possibleResponsePrefab;

		bool _hasActionBeenPerformed;
		GameObject _contentsObj;
		Text _titleText;
		Text _contentText;
		
		IList<PossibleResponse> _possibleResponses = new List<PossibleResponse>();

		public FullScreenQuestionView() {

		}

		public void ShowWithQuestion (QuestionData question)
		{
			titleText = question.titleText;
			contentText = question.contentText;
			possibleResponses = question.possibleResponses;

			_hasActionBeenPerformed = false;

			isShown = true;
		}

		/// <summary>
		/// Pausing and resuming hang on the shown-value hook rather than on ShowWithQuestion, so
		/// hiding through any caller also releases the pause.
		/// </summary>
		protected override void OnShownValueChanged()
		{
			base.OnShownValueChanged();

			if (isShown) {
				GameData.Static.clock.PauseTime(GameData.ClockLayer.FullScreenQuestionPause);
			} else {
				GameData.Static.clock.CancelTimeCommandForLayer(GameData.ClockLayer.FullScreenQuestionPause);
			}
		}
		
		public string titleText { get {return _titleText.text;} set { _titleText.text = value; } }
		public string contentText { get {return _contentText.text;} set { _contentText.text = value; } }
		
		/// <summary>
		/// The getter builds fresh data copies from the live buttons. The setter destroys the
		/// existing buttons and creates new ones in order, with null meaning no responses.
		/// </summary>
		public IList<PossibleResponseData> possibleResponses { get {
				var ret = new List<PossibleResponseData>();
				
				foreach (var response in _possibleResponses) {
					ret.Add(new PossibleResponseData(response.responseText, response.responseAction));
				}
				
				return ret;
			}
			set {
				ClearPossibleResponses();
				
				if (value != null) {
					foreach (var responseData in value) {
						AddPossibleResponse(responseData);
					}
				}
			}
		}
		
		void Awake ()
		{
			var canvas = gameObject.FindChildWithName("Canvas");
			var animatedObject = canvas.FindChildWithName("FullScreenQuestionView");
			
			showHideAnimator = animatedObject.GetComponent<Animator>();
			
			
			_contentsObj = animatedObject.FindChildWithName("Contents");
			_titleText = _contentsObj.FindChildWithName("TitleText").GetComponent<Text>();
			_contentText = _contentsObj.FindChildWithName("ContentsText").GetComponent<Text>();
		}
		
		void ClearPossibleResponses ()
		{
			foreach (var response in _possibleResponses) {
				GameObject.Destroy(response.gameObject);
			}
			
			_possibleResponses.Clear();
		}
		
		void AddPossibleResponse (PossibleResponseData responseData)
		{
			var newButton = GameObject.Instantiate(possibleResponsePrefab);
			newButton.transform.SetParentKeepingLocalTransform(this._contentsObj.transform);
			newButton.owner = this;
			newButton.responseText = responseData.responseText;
			newButton.responseAction = responseData.responseAction;
			_possibleResponses.Add(newButton);
		}

		internal void DoResponseAction (PossibleResponse response)
		{
			// Stops a second click, such as a double click, from running another action for the
			// same question.
			if (_hasActionBeenPerformed)
				return;

			_hasActionBeenPerformed = true;

			response.responseAction();
		}
	}
}
