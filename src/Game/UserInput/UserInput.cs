/*
 * Turns Unity mouse state into named events, once per frame. Update reads the position and the
 * smoothed scroll, then asks DetectButtonState about each button. That method also records press
 * positions and counts how many buttons are down. Update then raises events for clicks, double
 * clicks, holds (begin, ongoing and end), moves and scrolling (begin, ongoing and end). Last, it
 * stores this frame's held, scrolling and position state, which the next frame compares against to
 * detect changes. The per-button arrays are indexed by MouseButtonType, with one extra slot after
 * Scroll for the "any button" press position.
 */
namespace Game.UserInput {
    using System.Collections.Generic;
    using UnityEngine;

    // Handles mouse input
    public class UserInput :MonoBehaviour {
        /// <summary>
        /// This sentinel means no click is waiting for a second one. Real elapsed values start at 0
        /// and only grow, so they can never equal it.
        /// </summary>
        const float kInvalidTimeSinceClick = -1.0f;

        /// <summary>
        /// These values are used as indices into MouseButtonNames and the state arrays, so their
        /// order must match MouseButtonNames.
        /// </summary>
        enum MouseButtonType {
            Main,
            Alt,
            Scroll,
        };

        enum ButtonState {
            Up,
            Clicked,
            Held,
        };

        // Serialized
        public string MouseScrollAxisName = "Mouse ScrollWheel";
        /// <summary>
        /// These are Unity input button names, looked up by index with a MouseButtonType value.
        /// </summary>
        public string[] MouseButtonNames = new []{"Click", "Alt Click", "Scroll Click"};
        /// <summary>
        /// This is measured in seconds of unscaled time.
        /// </summary>
        public float MaxDoubleClickTime = 0.2f;

        // Normal

        int _numButtonsDown; // useful for working out if all buttons are up
        
        float _timeSinceClick = kInvalidTimeSinceClick;

        Vector2 _previousMousePos;

        /// <summary>
        /// The array has 4 slots. Slots 0 to 2 hold each button's press position, and slot 3 holds
        /// the position of a press made while no button was down, which the Any events use.
        /// </summary>
        Vector2[] _mouseDownScreenPosition = new Vector2[(int)MouseButtonType.Scroll+2];
        Vector2 _mouseScrollStartScreenPos;
        bool[] _wasMouseButtonHeld = new bool[(int)MouseButtonType.Scroll+1];
        bool wasMouseScrolling;

        /// <summary>
        /// The const it uses may be declared after this line, because const values do not depend on
        /// field initialization order.
        /// </summary>
        Utils.FloatFeedSmoother _scrollFeedSmoother = new Utils.FloatFeedSmoother(kScrollSmoothingNumFrames);
        const uint kScrollSmoothingNumFrames = 10u;

        // - MonoBehaviour's

        void Start() {
            // Seeds the previous position so the first Update does not see a move from (0,0). The
            // z value is dropped when the Vector3 is converted to Vector2.
            _previousMousePos = DetectMousePos();
        }

        void Update() {
            if (_timeSinceClick != kInvalidTimeSinceClick) {
                // Unscaled time keeps the double-click window running while Time.timeScale is 0.
                // With a 0.2 second window and 0.05 second frames, the wait is cleared after 4
                // frames.
                _timeSinceClick += Time.unscaledDeltaTime;

                if (_timeSinceClick >= MaxDoubleClickTime)
                    _timeSinceClick = kInvalidTimeSinceClick;
            }

            var inputVector = DetectMousePos();
            var screenPos = new Vector2(inputVector.x, inputVector.y);
            float scrollOffset = inputVector.z;

            // The smoother is fed every frame, zeros included.
            _scrollFeedSmoother.AddValue(scrollOffset);
            _scrollFeedSmoother.Update();
            float smoothScrollOffset = _scrollFeedSmoother.smoothedValue;

            bool mouseMoved = screenPos != _previousMousePos;
            ButtonState mouseButtonState = DetectButtonState(MouseButtonType.Main);
            ButtonState altMouseButtonState = DetectButtonState(MouseButtonType.Alt);
            ButtonState scrollMouseButtonState = DetectButtonState(MouseButtonType.Scroll);
            // Scrolling is ignored while the debug console is visible.
            bool mouseScrolled = smoothScrollOffset != 0.0f && !Opencoding.Console.DebugConsole.IsVisible;
            bool mouseButtonIsHeld = (mouseButtonState == ButtonState.Held);
            bool altMouseButtonIsHeld = (altMouseButtonState == ButtonState.Held);
            bool scrollMouseButtonIsHeld = (scrollMouseButtonState == ButtonState.Held);
            bool anyMouseButtonIsHeld = mouseButtonIsHeld || altMouseButtonIsHeld || scrollMouseButtonIsHeld;

            // Idle frames skip all event work. The gate still passes when a button was held or the
            // wheel scrolled last frame, so that the End events can fire.
            if (mouseMoved || mouseButtonState != ButtonState.Up || altMouseButtonState != ButtonState.Up || scrollMouseButtonState != ButtonState.Up ||
                wasAnyMouseButtonHeld || mouseScrolled || wasMouseScrolling) {
                bool isMouseOverUI = this.isMouseOverUI;

                // One dictionary is reused for every event this frame, and screenOffset and the
                // scroll keys are changed between raises. Each raise therefore gets whatever keys
                // are set at that moment.
                var parameters = new Dictionary<string,object> {
                    { "screenPos", screenPos },
                    { "isUI", isMouseOverUI },
                };

                bool raisedClickEvent = false;

                if (mouseButtonState == ButtonState.Clicked) {
                    // The first click starts the timer. A second click inside the window raises
                    // DoubleClicked instead, and it does not restart or clear the timer or mark
                    // raisedClickEvent, so no AnyClicked follows a double click.
                    if (_timeSinceClick == kInvalidTimeSinceClick) {
                        DynamicEvent.Raise(Constants.kEvent_UserClickedMouse, parameters.AsReadOnly());
                        raisedClickEvent = true;

                        _timeSinceClick = 0.0f;
                    }
                    else
                        DynamicEvent.Raise(Constants.kEvent_UserDoubleClickedMouse, parameters.AsReadOnly());
                }

                if (altMouseButtonState == ButtonState.Clicked) {
                    DynamicEvent.Raise(Constants.kEvent_UserAltClickedMouse, parameters.AsReadOnly());
                    raisedClickEvent = true;
                }

                if (scrollMouseButtonState == ButtonState.Clicked) {
                    DynamicEvent.Raise(Constants.kEvent_UserScrollClickedMouse, parameters.AsReadOnly());
                    raisedClickEvent = true;
                }

                if (raisedClickEvent) {
                    DynamicEvent.Raise(Constants.kEvent_UserAnyClickedMouse, parameters.AsReadOnly());
                }

                if (mouseButtonIsHeld) {
                    if (!wasMouseButtonHeld) {
                        DynamicEvent.Raise(Constants.kEvent_UserHeldMouse_Begin, parameters.AsReadOnly());
                    }

                    // The offset is measured from where the main button was pressed.
                    parameters["screenOffset"] = screenPos - this.mouseButtonDownScreenPosition;

                    DynamicEvent.Raise(Constants.kEvent_UserHeldMouse, parameters.AsReadOnly());
                    anyMouseButtonIsHeld = true;
                }

                if (altMouseButtonIsHeld) {
                    if (!wasAltMouseButtonHeld) {
                        DynamicEvent.Raise(Constants.kEvent_UserAltHeldMouse_Begin, parameters.AsReadOnly());
                    }

                    parameters["screenOffset"] = screenPos - this.altMouseButtonDownScreenPosition;

                    DynamicEvent.Raise(Constants.kEvent_UserAltHeldMouse, parameters.AsReadOnly());
                    anyMouseButtonIsHeld = true;
                }

                if (scrollMouseButtonIsHeld) {
                    if (!wasScrollMouseButtonHeld) {
                        DynamicEvent.Raise(Constants.kEvent_UserScrollHeldMouse_Begin, parameters.AsReadOnly());
                    }

                    parameters["screenOffset"] = screenPos - this.scrollMouseButtonDownScreenPosition;

                    DynamicEvent.Raise(Constants.kEvent_UserScrollHeldMouse, parameters.AsReadOnly());
                    anyMouseButtonIsHeld = true;
                }

                if (anyMouseButtonIsHeld) {
                    if (!wasAnyMouseButtonHeld) {
                        DynamicEvent.Raise(Constants.kEvent_UserAnyHeldMouse_Begin, parameters.AsReadOnly());
                    }

                    // Slot 3 is the press position that began the current run of held buttons.
                    parameters["screenOffset"] = screenPos - this.anyMouseButtonDownScreenPosition;
                    
                    DynamicEvent.Raise(Constants.kEvent_UserAnyHeldMouse, parameters.AsReadOnly());
                }

                // End fires on the first frame after a hold stops. The stored press position still
                // holds for the offset, because it is only overwritten by the next press.
                if (!mouseButtonIsHeld && wasMouseButtonHeld) {
                    parameters["screenOffset"] = screenPos - this.mouseButtonDownScreenPosition;

                    DynamicEvent.Raise(Constants.kEvent_UserHeldMouse_End, parameters.AsReadOnly());
                }

                if (!altMouseButtonIsHeld && wasAltMouseButtonHeld) {
                    parameters["screenOffset"] = screenPos - this.altMouseButtonDownScreenPosition;

                    DynamicEvent.Raise(Constants.kEvent_UserAltHeldMouse_End, parameters.AsReadOnly());
                }

                if (!scrollMouseButtonIsHeld && wasScrollMouseButtonHeld) {
                    parameters["screenOffset"] = screenPos - this.scrollMouseButtonDownScreenPosition;

                    DynamicEvent.Raise(Constants.kEvent_UserScrollHeldMouse_End, parameters.AsReadOnly());
                }

                if (!anyMouseButtonIsHeld && wasAnyMouseButtonHeld) {
                    parameters["screenOffset"] = screenPos - this.anyMouseButtonDownScreenPosition;

                    DynamicEvent.Raise(Constants.kEvent_UserAnyHeldMouse_End, parameters.AsReadOnly());
                }

                if (mouseMoved) {
                    // This offset is measured since the last frame, not since a press.
                    parameters["screenOffset"] = screenPos - _previousMousePos;

                    DynamicEvent.Raise(Constants.kEvent_UserMovedMouse, parameters.AsReadOnly());
                }

                if (mouseScrolled) {
                    // Drops screenOffset, which may be left over from hold or move events earlier
                    // this frame, so scroll events do not carry it.
                    parameters.Remove("screenOffset");

                    // Set for ongoing scrolls; a new scroll replaces it below with its own start
                    // position.
                    parameters["initialScrollScreenPos"] = _mouseScrollStartScreenPos;
                    
                    // When a scroll starts, Begin is sent with offset 0, and the ongoing event
                    // follows in the same frame with the real offset.
                    if (!wasMouseScrolling) {
                        _mouseScrollStartScreenPos = screenPos;
                        parameters["initialScrollScreenPos"] = _mouseScrollStartScreenPos;
                        
                        parameters["offset"] = 0.0f;

                        DynamicEvent.Raise(Constants.kEvent_UserScrolledMouse_Begin, parameters.AsReadOnly());
                    }

                    parameters["offset"] = smoothScrollOffset;

                    DynamicEvent.Raise(Constants.kEvent_UserScrolledMouse, parameters.AsReadOnly());
                }
                else if (wasMouseScrolling) {
                    // No "parameters["offset"]" here

                    parameters.Remove("screenOffset");

                    // End reuses the start position recorded at Begin.
                    parameters["initialScrollScreenPos"] = _mouseScrollStartScreenPos;
                    
                    DynamicEvent.Raise(Constants.kEvent_UserScrolledMouse_End, parameters.AsReadOnly());
                }
            }

            // This runs even when the gate skipped all events, so the previous-frame state stays
            // current.
            wasMouseButtonHeld = mouseButtonIsHeld;
            wasAltMouseButtonHeld = altMouseButtonIsHeld;
            wasScrollMouseButtonHeld = scrollMouseButtonIsHeld;
            wasMouseScrolling = mouseScrolled;
            _previousMousePos = screenPos;
        }

        // Private

        bool isMouseOverUI {
            // While the departure view is shown, the whole screen counts as UI.
            get { return (departureView != null && departureView.isShown) || Utils.Input.IsMouseOverUI() || Utils.Input.IsMouseOverOverlayUI(); }
        }
        
        Vector3 DetectMousePos() {
            float mouseX = Input.mousePosition.x;
            float mouseY = Input.mousePosition.y;
            // The wheel axis is scaled by the player's sensitivity setting and negated on the
            // Windows player and editor.
            float scrollOffset = GameViews.Settings.PlayerPrefsReader.scrollSensitivity * Input.GetAxis(MouseScrollAxisName);
            /*  Negate axis if we are on Windows */
            if(Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                scrollOffset = -scrollOffset;
            return new Vector3(mouseX, mouseY, scrollOffset);
        }

        /// <summary>
        /// On the frame a button goes down, GetButton is also true, so that frame returns Held. On
        /// release it returns Clicked only if the pointer is within 5 pixels of the press point
        /// (squared distance under 25). A press at (100,100) released at (103,103) gives 18 and
        /// counts as Clicked. Released at (103,104), it gives 25 and returns Up.
        /// </summary>
        ButtonState DetectButtonState(MouseButtonType buttonType) {
            int mouseButtonIndex = (int)buttonType;

            if (MouseButtonNames.Length > mouseButtonIndex) {
                var mouseButtonName = MouseButtonNames[mouseButtonIndex];

                bool buttonDown = Input.GetButtonDown(mouseButtonName);
                bool buttonUp = Input.GetButtonUp(mouseButtonName);
                bool buttonTouching = Input.GetButton(mouseButtonName);

                if (buttonDown) {
                    _mouseDownScreenPosition[mouseButtonIndex] = Input.mousePosition;

                    // The first button pressed while none is down sets the Any slot. Later presses
                    // leave that slot alone.
                    if (_numButtonsDown == 0)
                        _mouseDownScreenPosition[(int)MouseButtonType.Scroll+1] = _mouseDownScreenPosition[mouseButtonIndex];

                    ++_numButtonsDown;
                }

                if (buttonUp) {
                    --_numButtonsDown;

                    if (Vector2.SqrMagnitude((Vector2)Input.mousePosition - _mouseDownScreenPosition[mouseButtonIndex]) < Utils.Maths.Square(5.0f))
                        return ButtonState.Clicked;
                }

                if (buttonTouching) {
                    return ButtonState.Held;
                }
            }
            else {
                // A button with no name asserts, then returns Up.
                Utils.Assert(false, string.Format("No name set for mouse button #{0}!", mouseButtonIndex));
            }

            return ButtonState.Up;
        }

        static GameViews.Departure.IDepartureView departureView {
            get { return GameViews.Static.departureView; }
        }

        // Private data

        Vector2 mouseButtonDownScreenPosition {
            get { return _mouseDownScreenPosition[(int)MouseButtonType.Main]; }
            set { _mouseDownScreenPosition[(int)MouseButtonType.Main] = value; }
        }
        Vector2 altMouseButtonDownScreenPosition {
            get { return _mouseDownScreenPosition[(int)MouseButtonType.Alt]; }
            set { _mouseDownScreenPosition[(int)MouseButtonType.Alt] = value; }
        }
        Vector2 scrollMouseButtonDownScreenPosition {
            get { return _mouseDownScreenPosition[(int)MouseButtonType.Scroll]; }
            set { _mouseDownScreenPosition[(int)MouseButtonType.Scroll] = value; }
        }
        Vector2 anyMouseButtonDownScreenPosition {
            get { return _mouseDownScreenPosition[(int)MouseButtonType.Scroll+1]; }
            set { _mouseDownScreenPosition[(int)MouseButtonType.Scroll+1] = value; }
        }

        bool wasMouseButtonHeld {
            get { return _wasMouseButtonHeld[(int)MouseButtonType.Main]; }
            set { _wasMouseButtonHeld[(int)MouseButtonType.Main] = value; }
        }
        bool wasAltMouseButtonHeld {
            get { return _wasMouseButtonHeld[(int)MouseButtonType.Alt]; }
            set { _wasMouseButtonHeld[(int)MouseButtonType.Alt] = value; }
        }
        bool wasScrollMouseButtonHeld {
            get { return _wasMouseButtonHeld[(int)MouseButtonType.Scroll]; }
            set { _wasMouseButtonHeld[(int)MouseButtonType.Scroll] = value; }
        }
        /// <summary>
        /// This is derived from the three stored flags and has no storage of its own.
        /// </summary>
        bool wasAnyMouseButtonHeld {
            get { return wasMouseButtonHeld || wasAltMouseButtonHeld || wasScrollMouseButtonHeld; }
        }
    }
}
