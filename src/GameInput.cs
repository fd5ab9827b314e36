/*
 * Turns keyboard and gamepad input into a globe movement vector and a zoom value, which other code
 * reads through the static IGameInput instance. Awake publishes the instance and builds an
 * InControl action set with its default bindings. OnDestroy clears the instance and destroys the
 * set. Before Awake has run, the instance is null. While the action set is null, both properties
 * return zero.
 */
using System;
using UnityEngine;
using InControl;


public interface IGameInput
{
    Vector2 globeMove { get; }
    float globeZoom { get; }
}

public class GameInput : MonoBehaviour, IGameInput
{
    private static GameInput _instance = null;
    public static IGameInput instance { get { return _instance; } }

    /// <summary>
    /// Returns Vector2.zero when no action set exists, so a read after OnDestroy gives no movement
    /// instead of an exception.
    /// </summary>
    public Vector2 globeMove { get { return _gameActions != null ? _gameActions.globeMove.Value : Vector2.zero; } }
    public float globeZoom { get { return _gameActions != null ? _gameActions.globeZoom.Value : 0.0f; } }
    private GameActions _gameActions;

    /// <summary>
    /// Button-style actions are named here, then combined into axes whose values come from the
    /// pressed buttons.
    /// </summary>
    private class GameActions : InControl.PlayerActionSet
    {
        // Movement.
        public PlayerAction globeLeft;
        public PlayerAction globeRight;
        public PlayerOneAxisAction globeHorizontal;
        public PlayerAction globeDown;
        public PlayerAction globeUp;
        public PlayerOneAxisAction globeVertical;
        public PlayerTwoAxisAction globeMove;

        // Zoom.
        public PlayerAction globeZoomIn;
        public PlayerAction globeZoomOut;
        public PlayerOneAxisAction globeZoom;

        public GameActions()
        {
            // Movement.
            globeLeft = CreatePlayerAction("Globe Left");
            globeRight = CreatePlayerAction("Globe Right");
            globeHorizontal = CreateOneAxisPlayerAction(globeLeft, globeRight);
            globeDown = CreatePlayerAction("Globe Down");
            globeUp = CreatePlayerAction("Globe Up");
            globeVertical = CreateOneAxisPlayerAction(globeDown, globeUp);
            // Arguments run negative x, positive x, negative y, positive y. Holding only A gives
            // (-1, 0), and holding only W gives (0, 1).
            globeMove = CreateTwoAxisPlayerAction(globeLeft, globeRight, globeDown, globeUp);
            // Zoom.
            globeZoomIn = CreatePlayerAction("Globe Zoom In");
            globeZoomOut = CreatePlayerAction("Globe Zoom Out");
            // Zoom out is the negative side and zoom in the positive side. E alone gives +1, Q
            // alone gives -1, and both held cancel to 0.
            globeZoom = CreateOneAxisPlayerAction(globeZoomOut, globeZoomIn);
        }
    }

    // Use this for initialization
    void Awake()
    {
        // Each GameInput that wakes overwrites the static reference, so the most recent one is the
        // one published.
        _instance = this;
        SetupGameActions();
    }

    void OnDestroy()
    {
        // Clean up the action set when we no longer need it.
        _instance = null;
        // Destroy releases the action set; nulling the field then makes both properties fall back
        // to zero.
        _gameActions.Destroy();
        _gameActions = null;
    }

    // This function creates the GameActions action set when this component initializes.
    void SetupGameActions()
    {
        // The set must exist before any bindings are added to its actions.
        _gameActions = new GameActions();

        // Movement.
        _gameActions.globeLeft.AddDefaultBinding(Key.A);
        _gameActions.globeLeft.AddDefaultBinding(Key.LeftArrow);
        _gameActions.globeLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
        _gameActions.globeRight.AddDefaultBinding(Key.D);
        _gameActions.globeRight.AddDefaultBinding(Key.RightArrow);
        _gameActions.globeRight.AddDefaultBinding(InputControlType.LeftStickRight);
        _gameActions.globeDown.AddDefaultBinding(Key.S);
        _gameActions.globeDown.AddDefaultBinding(Key.DownArrow);
        _gameActions.globeDown.AddDefaultBinding(InputControlType.LeftStickDown);
        _gameActions.globeUp.AddDefaultBinding(Key.W);
        _gameActions.globeUp.AddDefaultBinding(Key.UpArrow);
        _gameActions.globeUp.AddDefaultBinding(InputControlType.LeftStickUp);

        // Zoom.
        _gameActions.globeZoomIn.AddDefaultBinding(Key.E);
        _gameActions.globeZoomIn.AddDefaultBinding(Key.Equals);
        _gameActions.globeZoomIn.AddDefaultBinding(InputControlType.RightStickUp);
        _gameActions.globeZoomOut.AddDefaultBinding(Key.Q);
        _gameActions.globeZoomOut.AddDefaultBinding(Key.Minus);
        _gameActions.globeZoomOut.AddDefaultBinding(InputControlType.RightStickDown);
    }
}
