// The rules the market rests on, where a test has caught a fault.
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using GameData;

public class MarketRulesTests {
	/// A valuable item's sale market is worked out the first time anything asks about it; that first ask must
	/// already see it, or the price first quoted there is an ordinary city's.
	[UnityTest]
	public IEnumerator TheSaleMarketPaysItsPriceFromTheFirstAsk() {
		IGameRandom random = null;
		int seedIndex = -1;
		GameObject holder = null;
		try {
			yield return GameRun.NewTrip();
			random = GameData.Static.random;
			seedIndex = random.seedIndex;
			// Under the first seed the locket is for sale in Paris, which fixes its sale market (New York).
			random.seedIndex = 0;

			// Fresh markets, built as the GameData scene builds them, so nothing has asked about the locket yet.
			var shared = (Markets)GameData.Static.markets;
			holder = new GameObject( "Markets" );
			holder.SetActive( false );
			var markets = holder.AddComponent<Markets>();
			markets._mapData = shared._mapData;
			markets._itemData = shared._itemData;
			holder.SetActive( true );
			yield return GameRun.Until( () => markets.hasFinishedLoading, 5f, "the markets" );

			var locket = GameResources.Static.itemData.items["silver_locket"];
			var newYork = GameResources.Static.mapData.cities["NewYork"];
			var first = markets.SalePriceOfItemInCity( locket, newYork );
			Assert.AreEqual( markets.SalePriceOfItemInCity( locket, newYork ), first );
			Assert.Greater( first.pence, ( locket.stats.basePrice * 20 ).pence );
		} finally {
			if( seedIndex >= 0 ) {
				random.seedIndex = seedIndex;
			}
			if( holder != null ) {
				Object.Destroy( holder );
			}
			GameRun.End();
		}
	}
}
