/*
 * Card view for a departure the player can leave on now. It shows the route name in upper case,
 * plus the icon, luggage and health figures inside the embark button. Clicking the button plays a
 * UI click sound when game audio exists and raises an InfoCardChoseEmbarkOnJourney event carrying
 * the journey.
 */
using System.Collections.Generic;
using GameData.Journeys;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.InfoCard
{
	public class EmbarkCardView : InfoCardView
	{
		new public DepartureInfoCard infoCard { get { return (DepartureInfoCard)base.infoCard; } set { base.infoCard = value; } }
		
		private Text _transportName;
		private Image _transportIcon;
		private Text _luggageText;
		private Text _healthText;


		protected override void Awake()
		{
			var transportNameTextObject = gameObject.FindChildWithName("TransportNameText");
			_transportName = transportNameTextObject.GetComponent<Text>();
			var embarkButtonObject = gameObject.FindChildWithName("EmbarkButton");
			// The icon, luggage and health texts are looked up under the EmbarkButton child rather
			// than directly under the card.
			var transportImageObject = embarkButtonObject.FindChildWithName("TransportImage");
			_transportIcon = transportImageObject.GetComponent<Image>();
			var luggageTextObject = embarkButtonObject.FindChildWithName("LuggageText");
			_luggageText = luggageTextObject.GetComponent<Text>();
			var healthTextObject = embarkButtonObject.FindChildWithName("HeartText");
			_healthText = healthTextObject.GetComponent<Text>();
		}
		
		
		protected override void UpdateFromCurrentInfoCard()
		{
			_transportName.text = infoCard.transportTitle.ToUpper();
			_transportIcon.sprite = infoCard.transportIcon;
			_luggageText.text = "x"+infoCard.luggageCount;
			_healthText.text = infoCard.healthChange.ToString();
		}


		public void OnClickedEmbark()
		{
			if (Game.Static.gameAudio != null)
			{
				Game.Static.gameAudio.sfxController.PlayUIClickSFX();
			}
			
			// The event is raised whether or not audio was available.
			DynamicEvent.Raise("InfoCardChoseEmbarkOnJourney", new Dictionary<string, object> { { "journey", infoCard.journey } });
		}
	}
}
