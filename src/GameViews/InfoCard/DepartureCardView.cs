/*
 * Card view for a departure the player can't leave on right now. It fills the info text, transport
 * icon, luggage count and health change from its DepartureInfoCard whenever the current card is
 * redrawn.
 */
using GameResources.MapData;
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.InfoCard
{
	public class DepartureCardView : InfoCardView
	{
		/// <summary>
		/// Typed view of the base card. Reading it casts, so it throws for any other card type.
		/// </summary>
		new public DepartureInfoCard infoCard { get { return (DepartureInfoCard)base.infoCard; } set { base.infoCard = value; } }
		
		private Text _infoText;
		private Image _transportIcon;
		private Text _luggageText;
		private Text _healthText;
		

		protected override void Awake()
		{
			var infoTextObject = gameObject.FindChildWithName("InfoText");
			_infoText = infoTextObject.GetComponent<Text>();
			var transportImageObject = gameObject.FindChildWithName("TransportImage");
			_transportIcon = transportImageObject.GetComponent<Image>();
			var luggageTextObject = gameObject.FindChildWithName("LuggageText");
			_luggageText = luggageTextObject.GetComponent<Text>();
			var healthTextObject = gameObject.FindChildWithName("HeartText");
			_healthText = healthTextObject.GetComponent<Text>();
		}
		
		
		protected override void UpdateFromCurrentInfoCard()
		{
			_infoText.text = infoCard.markedUpText;
			_transportIcon.sprite = infoCard.transportIcon;
			// The count is shown with an x prefix, so 3 slots displays as x3.
			_luggageText.text = "x"+infoCard.luggageCount;
			_healthText.text = infoCard.healthChange.ToString();
		}
	}
}
