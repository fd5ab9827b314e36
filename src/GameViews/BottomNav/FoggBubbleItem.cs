/*
 * Serializable data for one speech bubble: marked-up text plus optional button labels. Every
 * constructor assigns through the text setter, so the stored text is always the parsed form.
 */
using UnityEngine;
using System;

namespace GameViews.BottomNav
{
  [Serializable]
  public class FoggBubbleItem
  {
    string _text;

    public string text
    {
      get{ return _text; }
      set
      {
        _text = value;
        // Parsing happens on assignment, so reading text never parses it again.
        _text = TextMarkup.Parse( _text );
      }
    }

    public string[] buttonTexts;

    public FoggBubbleItem( string text )
    {
      this.text = text;
    }


    public FoggBubbleItem( string text, string buttonText )
    {
      this.text = text;
      this.buttonTexts = new string[]{ buttonText };
    }

    public FoggBubbleItem( string text, string[] buttonTexts )
    {
      this.text = text;
      this.buttonTexts = buttonTexts;
    }

    public bool IsValid()
    {
      // Checks the parsed text, so markup that parses to nothing makes the item invalid.
      return !string.IsNullOrEmpty( text );
    }
  }
}//GameViews.BottomNav namespace
