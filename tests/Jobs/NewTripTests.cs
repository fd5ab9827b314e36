// The start of a trip: a new game is set up in London with the prologue story open.
using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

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
}
