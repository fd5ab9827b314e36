/*
 * A single speech bubble that is shown and hidden through its Animator and destroys its own
 * GameObject once fully hidden. The bubble body is clickable only while it has no buttons. Plain
 * and bribe buttons are instantiated from prefabs into extraContents, and every click passes
 * through HandleOnClickButton, which plays the click sound when a game exists and raises
 * OnClickButton. Awake must run before SetData or any Add call, because it creates the button list
 * and finds the speech text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace GameViews.BottomNav
{
  public class FoggSpeechBubbleView : ShowHideViewUsingAnimatorBase
  {
    public delegate void OnClickSpeechBubbleEvent( FoggSpeechBubbleView bubbleView );
    public event OnClickSpeechBubbleEvent OnClickSpeechBubble;

    public delegate void OnClickButtonEvent( FoggSpeechBubbleButtonView buttonView );
    public event OnClickButtonEvent OnClickButton;

    public FoggSpeechBubbleButtonView buttonPrefab;
    public FoggSpeechBubbleBribeButtonView bribeButtonPrefab;
    public Transform extraContents;
    public Text additionalFundsText;

    /// <summary>
    /// Toggled by OnEnter and OnExit. FoggPanelView reads it so presses over the bubble do not
    /// clear it.
    /// </summary>
    public bool hovering = false;

    public bool hasButtons
    {
      get
      {
        return !buttons.IsNullOrEmpty();
      }
    }

    protected List< FoggSpeechBubbleButtonView > buttons;
    protected Text speechText { get; set; }

    Button button;
    public ColorBlock marketViewOpenColors;

    public void OnClick()
    {
      // With buttons present the body ignores clicks, so only a button can move the dialogue on.
      if ( hasButtons ) return;

      if ( Game.Static.game != null )
      {
        Game.Static.game.gameAudio.sfxController.PlayUIClickSFX();
      }

      if ( OnClickSpeechBubble != null )
      {
        OnClickSpeechBubble( this );
      }
    }

    public void OnEnter()
    {
      hovering = true;
    }

    public void OnExit()
    {
      hovering = false;
    }

    void HandleOnClickButton( FoggSpeechBubbleButtonView buttonView )
    {
      if ( Game.Static.game != null )
      {
        Game.Static.game.gameAudio.sfxController.PlayUIClickSFX();
      }

      if ( OnClickButton != null )
      {
        OnClickButton( buttonView );
      }
    }

    public void SetData( FoggBubbleItem data )
    {
      speechText.text = data.text;
      // With no button labels it returns before changing the bubble's Button, which keeps its
      // current interactable state.
      if ( data.buttonTexts.IsNullOrEmpty() ) return;
      foreach ( string text in data.buttonTexts )
      {
        AddButton( text );
      }
      // Turns off the bubble's own Button once any button exists.
      GetComponent< Button >().interactable = !hasButtons;
    }

    void Awake()
    {
      buttons = new List<FoggSpeechBubbleButtonView>();
      showHideAnimator = GetComponent< Animator >();
      // Resolved in Awake, before any button instances are parented, so it cannot pick up a
      // button's label.
      speechText = GetComponentInChildren< Text >();

      button = GetComponent<Button>();
      // The colours are chosen once, when the bubble is created.
      if ( Static.gameViews.marketAndLuggageView.isShown )
      {
        button.colors = marketViewOpenColors;
      }

    }

    public void AddButton( string text )
    {
      FoggSpeechBubbleButtonView button = Instantiate<FoggSpeechBubbleButtonView>( buttonPrefab );
      button.transform.SetParent( extraContents, false );
      button.SetText( text );
      button.OnClick += HandleOnClickButton;

      buttons.Add( button );

      OnChangeNumberOfBribeButtons();
    }

    public void AddBribeButton( Game.BribeChoice bribe )
    {
      FoggSpeechBubbleBribeButtonView button = Instantiate<FoggSpeechBubbleBribeButtonView>( bribeButtonPrefab );
      button.transform.SetParent( extraContents, false );
      // Positions are 1-based and count any plain buttons added earlier; for example, the first
      // bribe button in an empty bubble gets 1.
      button.SetBribe( bribe, buttons.Count + 1 );
      button.OnClick += HandleOnClickButton;

      buttons.Add( button );

      OnChangeNumberOfBribeButtons();
      GetComponent< Button >().interactable = !hasButtons;
    }

    public void ShowAdditionalFundsText( int additionalFundsRequired )
    {
      additionalFundsText.gameObject.SetActive( true );
      additionalFundsText.text = string.Format( "The ticket will require a further £{0}.", additionalFundsRequired );
    }

    void OnChangeNumberOfBribeButtons()
    {
      // Hides the button area when it is empty and shows it once there is any button.
      if ( extraContents.gameObject.activeSelf && buttons.Count == 0 )
      {
        extraContents.gameObject.SetActive( false );
      }
      else if ( buttons.Count > 0 )
      {
        extraContents.gameObject.SetActive( true );
      }
    }

    protected override void OnFullyHiddenBegin()
    {
      base .OnFullyHiddenBegin();
      // Destroys itself after the base handling, so each bubble is single-use and the panel only
      // drops its reference.
      Destroy( gameObject );
    }
  }
}
