/*
 * Card view that shows a clue's text, quoted and attributed when the clue has a source person.
 * When clicked, it runs the base click handling and then raises an InfoCardTappedClue event
 * carrying the clue.
 */
using System.Collections.Generic;
using Game;
using GameData.Clues;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.InfoCard
{
	public class ClueCardView : InfoCardView
	{
		/// <summary>
		/// Hides the base property with a typed view of the card. Reading it casts, so it throws
		/// for any card that is not a ClueInfoCard.
		/// </summary>
		new public ClueInfoCard infoCard { get { return (ClueInfoCard)base.infoCard; } set { base.infoCard = value; } }
		
		private Text _clueText;
		
		
		private IGame game => Game.Static.game;


		protected override void Awake()
		{
			var clueTextObject = gameObject.FindChildWithName("ClueText");
			_clueText = clueTextObject.GetComponent<Text>();
		}
		
		public override void OnClicked()
		{
			base.OnClicked();
			DynamicEvent.Raise("InfoCardTappedClue", new Dictionary<string, object> { { "clue", infoCard.clue } });
		}

		
		protected override void UpdateFromCurrentInfoCard()
		{
			var clue = infoCard.clue;
			_clueText.text = GetFullClueText(clue);
		}
		
		
		private string GetFullClueText(Clue clue)
		{
			var clueText = clue.text;
			var sourcePersonName = clue.sourcePersonName;
			// A null source gives the bare text; otherwise the result has the form "text" -
			// source.
			var result = (sourcePersonName != null) ? $"\"{clueText}\" - {sourcePersonName}" : clueText;
			return result;
		}
	}
}
