/*
 * A labelled button that re-raises its UI click as OnClick with itself as the argument. One
 * handler can then tell which button was pressed; with no subscribers the click does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameViews.BottomNav
{
  public class FoggSpeechBubbleButtonView : MonoBehaviour
  {
    public delegate void OnClickEvent( FoggSpeechBubbleButtonView button );
    public event OnClickEvent OnClick;

    public Text text;

    public void OnClickButton()
    {
      if ( OnClick != null )
      {
        OnClick( this );
      }
    }

    public void SetText( string text )
    {
      this.text.text = text;
    }
  }
}
