// displayed only in the market, when buying
// will show the price

using UnityEngine;
using UnityEngine.UI;
using Game.Player;
using GameData;

namespace GameViews.Luggage
{
    /// <summary>
    /// Drawn for a suitcase the player can buy but does not yet own. Each time it is shown, it
    /// displays the case price of the current city's market.
    /// </summary>
    public class SuitcaseGhostIdleStateView : SuitcaseStateView
    {
        public Text priceText;

        static GameData.IGameData gameData
        {
            get { return GameData.Static.gameData; }
        }

        static IPlayer player
        {
            get { return Game.Static.player; }
        }

        public override void Show()
        {
            // The price is read again from the current city's market every time the view is shown,
            // before base.Show activates the object, so it follows city changes between showings.
            priceText.text = player.marketForCurrentCity.casePrice;
            base.Show();
        }
    }
}
