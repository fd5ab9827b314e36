/*
 * Runs the speech-bubble panel. Items wait in a first-in, first-out queue and are shown one at a
 * time, each as a freshly instantiated bubble under bubbleAnchor, and clicking a bubble advances
 * the queue. Selecting a city on the globe can start a bribe dialogue that bribeState tracks:
 * after a short delay a negotiate bubble appears (Initial), then optional item help (Items), then
 * a confirm bubble with one button per bribe choice (Confirm). Clicking a bribe button tells the
 * player to bribe and clears everything. Awake stores the event handlers so OnDestroy can remove
 * them, and Update fades the panel's alpha toward 1, or toward 0 when there is no player or the
 * player is withoutFogg.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameData;
using GameResources.MapData;
using GameViews;
using Game;
using Game.UserInput;

namespace GameViews.BottomNav
{
  public class FoggPanelView : MonoBehaviour, IFoggPanelView
  {
    /// <summary>
    /// The current step of the bribe dialogue. HandleOnClickButton uses it to decide what a plain
    /// button click leads to.
    /// </summary>
    enum BribeState
    {
      BribeStateNone,
      BribeStateInitial,
      BribeStateItems,
      BribeStateConfirm
    }

    static IGame game { get { return Game.Static.game; } }
    GameData.IGameData gameData { get { return GameData.Static.gameData; } }
    Game.Player.IPlayer player { get { return game.player; } }

    static GameController gameController { get { return Game.Static.gameController; } }

    public BottomNavViewHealth health;

    public FoggSpeechBubbleView speechBubbleViewPrefab;
    FoggSpeechBubbleView currentSpeechBubbleView;

    /// <summary>
    /// Created in Awake, so nothing may queue bubbles before Awake has run.
    /// </summary>
    List<FoggBubbleItem> foggBubbleQueue;

    public GameObject bubbleAnchor;

    /// <summary>
    /// Set when a bribable journey is selected, and cleared by a new selection or by an
    /// unaffordable confirm. The delayed bubbles do nothing while it is null.
    /// </summary>
    IJourneyInfo journeyForBribe;

    EventHandler< DynamicEvent.Args > _mouseDownHandler;
    FoggPanelView.BribeState bribeState;

    EventHandler< DynamicEvent.Args > _addFoggSpeechBubbleToQueueHandler;
    EventHandler< DynamicEvent.Args > _clickCityOnGlobeButtonHandler;

    public float foggFadeSpeed = 2.0f;
    public float pauseBeforeBribeOptions = 0.4f;

    CanvasGroup foggPanelCanvasGroup;

    public bool showingSpeechBubble
    {
      get { return currentSpeechBubbleView != null; }
    }

    public void ClickFogg()
    {
      game.globeControls.FocusOnPlayer();
    }

    public void ClearFoggBubbles()
    {
      foggBubbleQueue.Clear();
      HideCurrentFoggBubble();
    }

    /// <summary>
    /// Returns false only when the player is withoutFogg. An invalid item is not queued, but the
    /// call still returns true and can still advance the queue.
    /// </summary>
    public bool AddFoggBubble( FoggBubbleItem data )
    {
      if ( player.withoutFogg ) return false;

      if ( data.IsValid() )
      {
        foggBubbleQueue.Add( data );
      }

      // Shows the new item straight away only when nothing is on screen; otherwise it waits until
      // the current bubble is dismissed.
      if ( currentSpeechBubbleView == null )
      {
        AdvanceFoggBubbleQueue();
      }

      return true;
    }

    /// <summary>
    /// Always hides the current bubble first, so with an empty queue this call just dismisses it.
    /// </summary>
    public void AdvanceFoggBubbleQueue()
    {
      HideCurrentFoggBubble();

      if ( foggBubbleQueue.Count > 0 )
      {
        ShowFoggBubble( foggBubbleQueue[0] );
        foggBubbleQueue.RemoveAt( 0 );
      }
    }

    /// <summary>
    /// Neither hides a previous bubble nor touches the queue; every caller hides the current bubble
    /// first.
    /// </summary>
    FoggSpeechBubbleView ShowFoggBubble( FoggBubbleItem data )
    {
      currentSpeechBubbleView = Instantiate< FoggSpeechBubbleView >( speechBubbleViewPrefab );
      currentSpeechBubbleView.transform.SetParent( bubbleAnchor.transform, false );
      currentSpeechBubbleView.Show();

      currentSpeechBubbleView.SetData( data );

      // Each new bubble instance gets fresh subscriptions. The bubble destroys itself once it is
      // fully hidden.
      currentSpeechBubbleView.OnClickSpeechBubble += HandleOnClickSpeechBubble;
      currentSpeechBubbleView.OnClickButton += HandleOnClickButton;

      return currentSpeechBubbleView;
    }

    /// <summary>
    /// The bubble only raises this when it has no buttons. Any click on it also abandons a bribe
    /// dialogue in progress.
    /// </summary>
    void HandleOnClickSpeechBubble( FoggSpeechBubbleView bubbleView )
    {
      AdvanceFoggBubbleQueue();
      if ( bribeState != FoggPanelView.BribeState.BribeStateNone )
      {
        bribeState = FoggPanelView.BribeState.BribeStateNone;
      }
    }

    void HandleOnClickButton( FoggSpeechBubbleButtonView buttonView )
    {
      // An exact type comparison, so only FoggSpeechBubbleBribeButtonView itself counts as a bribe
      // button; plain buttons drive the state machine below.
      if ( buttonView.GetType() == typeof(FoggSpeechBubbleBribeButtonView) )
      {
        HandleOnClickBribeButton( (FoggSpeechBubbleBribeButtonView) buttonView );
      }
      else
      {
        switch( bribeState )
        {
          case FoggPanelView.BribeState.BribeStateInitial:
            // May skip straight to the confirm step when there is no item text for the journey.
            ShowBribeItemHelpBubble();
            break;
          case FoggPanelView.BribeState.BribeStateItems:
            ShowBribeConfirmBubble();
            break;
          // The confirm bubble carries only bribe buttons, and those are handled above.
          case FoggPanelView.BribeState.BribeStateConfirm:
            // Wait.
            break;
        }
      }
    }

    void HandleOnClickBribeButton( FoggSpeechBubbleBribeButtonView buttonView )
    {
      // days is the button's 1-based position in its bubble, as assigned by AddBribeButton.
      player.BribeJourneyNumberOfDays( journeyForBribe, buttonView.days );
      ClearFoggBubbles();
    }

    FoggSpeechBubbleView ShowFoggBubbleWithBribes( string text, IList<Game.BribeChoice> bribeChoices, int additionalFundsRequired )
    {
      FoggSpeechBubbleView bubbleView = ShowFoggBubbleWithBribes( text, bribeChoices );
      // Adds the "further £N" ticket line under the bribe buttons.
      bubbleView.ShowAdditionalFundsText( additionalFundsRequired );
      return bubbleView;
    }

    FoggSpeechBubbleView ShowFoggBubbleWithBribes( string text, IList<Game.BribeChoice> bribeChoices )
    {
      // The text goes into a buttonless item, then one bribe button is appended per choice, in
      // list order.
      FoggSpeechBubbleView bubbleView = ShowFoggBubble( new FoggBubbleItem( text ) );

      for ( int index = 0; index < bribeChoices.Count; ++index )
      {
        bubbleView.AddBribeButton( bribeChoices[ index ] );
      }

      return bubbleView;
    }

    void HideCurrentFoggBubble()
    {
      if ( currentSpeechBubbleView != null )
      {
        currentSpeechBubbleView.Hide();
        currentSpeechBubbleView = null;
      }
    }

    void OnGlobeSelectedCity( ICityInfo destinationCity )
    {
      // Any selection, including null, resets the queue and bribe state first. The bubble already
      // on screen stays visible.
      ClearBribeBubblesFromQueue();

      // A bribe is only considered when no story is in progress and the player has a current
      // journey to that city.
      if ( destinationCity != null && !gameController.storyIsInProgress )
      {
        IJourneyInfo info = player.CurrentAvailableJourneyFor( destinationCity );
        if ( info != null )
        {
          CheckForBribeOnJourney( info );
        }
      }
    }

    void CheckForBribeOnJourney( IJourneyInfo journey )
    {
      // Only journeys that can leave later qualify; any other journey passes through silently.
      if ( player.journeysAvailableToLeaveLater.Contains( journey ) )
      {
        int daysUntilNextDeparture = player.DaysUntilNextSailingOf( journey );
        Utils.Time now = gameData.clock.currentTimeOfDay;

        journeyForBribe = journey;

        // Bribable when it is at or after morning time but before departure, or when the next
        // sailing is more than one day away. For example, daysUntilNextDeparture of 2 allows a
        // bribe at any time, while 1 allows it only inside the morning-to-departure window.
        if ( ( now >= Game.Player.Constants.kPlayerMorningTime && now < journey.info.departureTime ) || daysUntilNextDeparture > 1 )
        {
          // Both outcomes wait pauseBeforeBribeOptions seconds, 0.4 by default, before showing
          // anything.
          StartCoroutine( ShowBribeBubbleAfterDelay( pauseBeforeBribeOptions ) );
        }
        else
        {
          StartCoroutine( ShowCantBribeBubbleAfterDelay( pauseBeforeBribeOptions ) );
        }
      }
    }

    IEnumerator ShowCantBribeBubbleAfterDelay( float delay )
    {
      yield return new UnityEngine.WaitForSeconds( delay );
      ShowCantBribeBubble();
    }

    void ShowCantBribeBubble()
    {
      if ( journeyForBribe != null )
      {
        string parsedText = TextMarkup.Parse( game.TextFromInkAt( ":fogg_route_cant_be_bribed" ) );

        // A blank text leaves the current bubbles alone.
        if ( !string.IsNullOrWhiteSpace( parsedText ) )
        {
          ClearFoggBubbles();
          // Routed through the event, so the text reaches this panel's own listener and any other
          // listener of that event.
          DynamicEvent.Raise( "AddFoggSpeechBubbleToQueue", new Dictionary<string, object>{ { "string", parsedText } } );
        }
      }
    }

    IEnumerator ShowBribeBubbleAfterDelay( float delay )
    {
      yield return new UnityEngine.WaitForSeconds( delay );
      ShowBribeBubble();
    }

    void ShowBribeBubble()
    {
      if ( journeyForBribe != null )
      {
        string bribeString = TextGen.NegotiateSuggestion();

        ClearFoggBubbles();
        // A single "Negotiate!" button whose click, with the state set to Initial below, leads to
        // ShowBribeItemHelpBubble.
        AddFoggBubble( new FoggBubbleItem( bribeString, "Negotiate!" ) );

        bribeState = BribeState.BribeStateInitial;
      }
    }

    void ShowBribeItemHelpBubble()
    {
      string bribeString = TextGen.NegotiateItemAidTextForJourneyOnDay( journeyForBribe, (int)player.dayOfWeek );

      // Only the exact empty string skips ahead to the confirm step.
      if ( bribeString == string.Empty )
      {
        ShowBribeConfirmBubble();
        return;
      }

      ClearFoggBubbles();
      AddFoggBubble( new FoggBubbleItem( bribeString, "Continue..." ) );

      bribeState = BribeState.BribeStateItems;
    }

    void ShowBribeConfirmBubble()
    {
      AddBribeConfirmBubbleToQueue();
      // The state becomes Confirm even when the confirm step found the bribe unaffordable.
      bribeState = BribeState.BribeStateConfirm;
    }

    void AddBribeConfirmBubbleToQueue()
    {
      foggBubbleQueue.Clear();
      HideCurrentFoggBubble();

      // Needs at least one choice: its first entry supplies both the price tested below and the
      // bubble text.
      IList<Game.BribeChoice> bribeChoices = player.BribeChoicesForJourney( journeyForBribe );

      MoneyValue bribeCost = bribeChoices[0].price;
      MoneyValue journeyCost = gameData.journeyData.CostOfTicketForJourney( journeyForBribe );

      // For example, with money 10, ticket 8 and bribe 5: 13 > 10, while neither 8 nor 5 alone
      // exceeds 10, so the third message is chosen.
      if ( bribeCost + journeyCost > player.money )
      {
        string fundsMessage = string.Empty;

        if ( journeyCost > player.money )
        {
          fundsMessage = string.Format( "We can't afford the ticket, let alone anything more!" );
        }
        else if ( bribeCost > player.money )
        {
          fundsMessage = string.Format( "They're asking for {0}: more than we can pay.", TextGen.Money.PriceInPounds( bribeCost ) );
        }
        else
        {
          fundsMessage = string.Format( "They're asking for {0}, which would leave us with too little to afford the ticket.", TextGen.Money.PriceInPounds( bribeCost ) );
        }

        // Goes through the queue, and is shown at once because the current bubble was just hidden.
        AddFoggBubble( new FoggBubbleItem( fundsMessage ) );

        // With no journey, the later bribe steps have nothing to act on.
        journeyForBribe = null;
      }
      else if ( journeyCost.pounds > 0 )
      {
        // The confirm bubble is shown directly and bypasses the queue.
        ShowFoggBubbleWithBribes( bribeChoices[ 0 ].labelText, bribeChoices, (int)journeyCost.pounds );
      }
      else
      {
        ShowFoggBubbleWithBribes( bribeChoices[ 0 ].labelText, bribeChoices );
      }

    }

    /// <summary>
    /// Hides the bubble on screen but keeps the queued items; the next AddFoggBubble shows them.
    /// </summary>
    public void ClickBackground()
    {
      bribeState = FoggPanelView.BribeState.BribeStateNone;
      HideCurrentFoggBubble();
    }

    void ClearBribeBubblesFromQueue()
    {
      foggBubbleQueue.Clear();
      bribeState = FoggPanelView.BribeState.BribeStateNone;
      journeyForBribe = null;
    }

    void Awake()
    {
      foggPanelCanvasGroup = GetComponent< CanvasGroup >();

      _addFoggSpeechBubbleToQueueHandler = DynamicEvent.AddListener( "AddFoggSpeechBubbleToQueue", delegate( object src, DynamicEvent.Args args )
      {
        IDictionary<string, object> data = args.data;
        string text = (string)data["string"];

        AddFoggBubble( new FoggBubbleItem( text ) );

        // Only runs when AddFoggBubble left nothing on screen, such as when it returned early for
        // a player withoutFogg. Any earlier queued items are then shown.
        if ( !showingSpeechBubble )
        {
          AdvanceFoggBubbleQueue();
        }}
      );

      _clickCityOnGlobeButtonHandler = DynamicEvent.AddListener( "GlobeSelectedCity", delegate( object src, DynamicEvent.Args args )
      {
        OnGlobeSelectedCity( (ICityInfo)args.data["city"] );
      });

      _mouseDownHandler = DynamicEvent.AddListener( Game.UserInput.Constants.kEvent_UserAnyHeldMouse_Begin, delegate ( object src, DynamicEvent.Args args )
      {
        // A press anywhere outside the current bubble clears both the queue and the bubble;
        // hovering is kept up to date by the bubble itself.
        if ( showingSpeechBubble && !currentSpeechBubbleView.hovering )
        {
          ClearFoggBubbles();
        }
      });

      foggBubbleQueue = new List< FoggBubbleItem >();
    }

    void Start()
    {
      InitialiseFoggAlpha();
    }

    void Update()
    {
      // Moves at foggFadeSpeed alpha per second. At the default 2.0, a full fade from 1 to 0 takes
      // 0.5 seconds.
      foggPanelCanvasGroup.alpha = Utils.Maths.MoveTowards( foggPanelCanvasGroup.alpha, targetFoggAlpha, foggFadeSpeed * Time.deltaTime );
    }

    static float targetFoggAlpha
    {
      get
      {
        // The alpha is 0 when there is no player or the player is withoutFogg, and 1 otherwise.
        return Game.Static.player != null ?
          ( Game.Static.player.withoutFogg ? 0.0f : 1.0f ) : 0.0f;
      }
    }

    public void InitialiseFoggAlpha()
    {
      // Skips the fade; Start calls it, and BottomNavView calls it when its visibility changes.
      foggPanelCanvasGroup.alpha = targetFoggAlpha;
    }

    void OnDestroy()
    {
      // Removes each handler by the delegate stored in Awake.
      DynamicEvent.RemoveListener( "AddFoggSpeechBubbleToQueue", _addFoggSpeechBubbleToQueueHandler  );
      DynamicEvent.RemoveListener( Game.UserInput.Constants.kEvent_UserAnyHeldMouse_Begin, _mouseDownHandler  );
      DynamicEvent.RemoveListener( "GlobeSelectedCity", _clickCityOnGlobeButtonHandler );
    }
  }
}
