// The start of a trip: a new game is set up in London with the prologue story open; the prologue brings the money,
// London's story the clock, and the boat train leaves that same evening.
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using GameViews.InfoCard;
using GameViews.Departure.SubViews;
using Views = GameViews.Static;
using Time = Utils.Time;

public class NewTripTests {
	[UnityTest]
	public IEnumerator NewTripOpensThePrologueInLondon() {
		try {
			yield return GameRun.NewTrip( skipPrologue: false );
			Assert.AreEqual( "London", GameRun.player.currentCity.name );
			Assert.IsTrue( GameRun.game.prologueActive );
			Assert.IsTrue( GameViews.Static.storyView.isShown );
		} finally {
			GameRun.End();
		}
	}

	[UnityTest]
	public IEnumerator AfterThePrologueLondonsStoryShowsTheClockAndTheBoatTrainLeavesThatEvening() {
		try {
			yield return GameRun.NewTrip( skipPrologue: false );
			yield return GameRun.PlayStoryToItsEnd();
			Assert.AreEqual( GameData.MoneyValue.ForPounds( 1250 ), GameData.Static.gameData.money.GetCurrentAvailableCash() );
			// Once the camera has come down on London, a click on it opens the city menu.
			yield return new WaitForSeconds( 25f );
			TripRun.ClickOnGlobe( Views.globeView.cityManager.GetCityWithName( "London" ).GetGameObject().transform.position );
			yield return CityRun.ClickIcon( "begin" );
			Assert.IsFalse( Views.clockView.isShown );
			yield return CityRun.UntilStoryShown();
			yield return CityRun.ClickContinue();
			yield return GameRun.Until( () => GameRun.player.state == Game.Player.PlayerState.City && GameRun.player.journeysAvailableToLeaveNow.Count > 0, 30f, "the boat train" );
			Assert.IsTrue( Views.clockView.isShown );
			Assert.AreEqual( "£1,250", ( (Component)Views.clockView ).GetComponent<GameViews.ClockUpdater>().moneyText.text );

			GameRun.game.globeController.SelectCity( GameResources.Static.mapData.cities["Paris"] );
			yield return null;
			( (Component)Views.infoCardView ).GetComponentInChildren<EmbarkCardView>().gameObject.FindChildWithName( "EmbarkButton" ).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			yield return null;
			( (Component)Views.departureView ).GetComponentInChildren<GoButton>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			Assert.AreEqual( Time.ForDaysHoursAndMinutes( 1, 21, 0 ), GameRun.player.activeJourney.startTime );
			// The first ticket counts towards what the trip has spent.
			Assert.AreEqual( GameData.MoneyValue.ForPounds( 1250 ) - GameRun.player.money, GameRun.player.amountSpentOnTrip );
			Assert.Greater( GameRun.player.amountSpentOnTrip.pence, 0 );
		} finally {
			GameRun.End();
		}
	}
}
