/*
 * A bubble button that shows a bribe's price and departure day. It records days, which
 * FoggPanelView passes to the player when the button is clicked.
 */
using System;
using UnityEngine;
using GameData;
using UnityEngine.UI;

namespace GameViews.BottomNav
{
  public class FoggSpeechBubbleBribeButtonView : FoggSpeechBubbleButtonView
  {
    public Text departureText;

    protected Game.BribeChoice bribe;
    public int days;

    public void SetBribe( Game.BribeChoice bribe, int numDays )
    {
      this.bribe = bribe;
      // A zero price reads "No charge!"; any other price shows only its whole pounds after "£".
      if ( this.bribe.price.Equals( MoneyValue.zero ) )
      {
        SetText( "No charge!" );
      }
      else
      {
        SetText( "£" + this.bribe.price.pounds );
      }
      SetDepartureText( this.bribe.departureDayString );
      // Receives the button's 1-based position from FoggSpeechBubbleView.AddBribeButton.
      days = numDays;
    }

    public void SetDepartureText( string departureText )
    {
      this.departureText.text = departureText;
    }
  }
}
