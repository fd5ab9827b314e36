/*
 * Drives a splash screen through a per-frame state machine. Once the animator reports the Shown
 * state, it pauses time and additively loads GameData, then waits for that data before additively
 * loading Game or an alternative scene. After that load finishes, time resumes. Once setup is
 * complete and the minimum display time has passed, the Show flag is cleared, and the object
 * destroys itself when the Hidden state is reached.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using IGame = Game.IGame;

#pragma warning disable 0649  // Disables warnings about fields that are never assigned to, since some are set from the Unity Scene Editor.
public class SplashScreen : MonoBehaviour
{
	//----------------------------------------------
	// Properties

	// Statements:
	bool isShown => currentAnimStateNameHash == shownStateNameHash;
	bool isHidden => currentAnimStateNameHash == hiddenStateNameHash;

	// Queries:
	int currentAnimStateNameHash => _animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash;
	static IGame game => Game.Static.game; // Shorthand.

	//----------------------------------------------
	// Non-Public Variables

	static readonly int showPropertyNameHash = Animator.StringToHash( "Show" );
    static readonly int shownStateNameHash = Animator.StringToHash( "Shown" );
    static readonly int hiddenStateNameHash = Animator.StringToHash( "Hidden" );

    enum State
    {
        FadeIn,
        WaitForLoadData,
        WaitForLoad,
        FadeOut,
        Destroyed
    }

    State state;
    Animator _animator;
    AsyncOperation _levelLoadOperation;
    float _fullyShownTime;

    public float minFullyShownTime = 1.0f;
    /// <summary>
    /// Static so it can be set before the splash runs. When it is non-null, it replaces Game as the
    /// scene to load, it bypasses the setup and minimum-time checks, and it is reset to null once
    /// fade-out starts.
    /// </summary>
    public static string alternativeContinuationScene = null;
    
    //----------------------------------------------
    // MonoBehaviour Messages

    public void Awake()
    {
        var canvas = gameObject.FindChildWithName( "Canvas" );
        var splash = canvas.FindChildWithName( "SplashScreen" );
        _animator = splash.GetComponent<Animator>();
    }

    //----------------------------------------------

    public void Update()
    {
        switch ( state )
        {
            case State.FadeIn:
                UpdateFadeIn();
                break;

            case State.WaitForLoadData:
                UpdateWaitForLoadData();
                break;

            case State.WaitForLoad:
                UpdateWaitForLoad();
                break;

            case State.FadeOut:
                UpdateFadeOut();
                break;

            case State.Destroyed:

                // We destroyed our game object, what else do we do?  Nothing.

                break;
        }
    }
    
    //----------------------------------------------
    // Non-Public Methods

    void UpdateFadeIn()
    {
		// NOTE: We need to wait for the fade-in animation (and delay) to complete before loading so that the CPU freeze doesn't cause any jerkyness.

        if ( isShown )
        {
            // Time stays paused during loading; UpdateWaitForLoad only moves on once it has been
            // set back to 1.
            Time.timeScale = 0;

            if ( _levelLoadOperation == null )
                _levelLoadOperation = SceneManager.LoadSceneAsync( "GameData", LoadSceneMode.Additive );

            state = State.WaitForLoadData;
        }
    }

    //----------------------------------------------

    void UpdateWaitForLoadData()
    {
        // Uses unscaled time because timeScale is 0 here, so the scaled delta would not advance
        // the display timer.
        _fullyShownTime += Time.unscaledDeltaTime;
        
        if ( _levelLoadOperation != null && _levelLoadOperation.isDone )
        {
            if ( GameData.GameData.instance.hasFinishedLoading )
            {
                string scenePath = ( alternativeContinuationScene != null ) ? alternativeContinuationScene : "Game";
                _levelLoadOperation = SceneManager.LoadSceneAsync( scenePath, LoadSceneMode.Additive );
                state = State.WaitForLoad;
            }
        }
    }

    //----------------------------------------------

    void UpdateWaitForLoad()
    {
        _fullyShownTime += Time.unscaledDeltaTime;

        if ( _levelLoadOperation != null && _levelLoadOperation.isDone )
        {
            _levelLoadOperation = null;

            Time.timeScale = 1;
        }

        // With minFullyShownTime 1.0 and 0.6 s already counted, fade-out waits for 0.4 s more of
        // unscaled time even if setup is already complete.
        if ( Time.timeScale == 1.0f )
        {
            if ( ( ( game != null ) && game.isGameSetupComplete && _fullyShownTime >= minFullyShownTime ) || alternativeContinuationScene != null )
            {
                alternativeContinuationScene = null;
                
                _animator.SetBool( showPropertyNameHash, false );
                state = State.FadeOut;
            }
        }
    }
    
    //----------------------------------------------

    void UpdateFadeOut()
    {
        if ( isHidden )
        {
            Destroy( gameObject );
            // Destroy only takes effect at the end of the frame, so this state stops Update from
            // acting again in the meantime.
            state = State.Destroyed;
        }
    }
}
#pragma warning restore 0649
