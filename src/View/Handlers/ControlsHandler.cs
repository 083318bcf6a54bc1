/*
 * Turns raw Input System state into game-level queries and events for the map view:
 * click-versus-drag detection, camera panning, rotation, tier and weather tab hotkeys and the
 * back/escape chain. Other handlers poll the public methods each frame, and those queries return
 * false while input is locked. Input is locked only during the first two seconds of a player
 * build, or for keyboard queries while a control is being remapped. Rebindable keys are looked up
 * by name in the player profile settings, so most keyboard checks need a loaded profile. The
 * left-button callbacks record where and when a press began, and Update accumulates hold time;
 * PlaceBuildingButtonClick compares both against its thresholds.
 */
using BitCode;
using Controller;
using Controller.Map;
using Global;
using JetBrains.Annotations;
using Lib.InteractionModes;
using Menus;
using SoundManager;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Utils;
using View.Cutscenes;
using View.Decor;
using View.Handlers;
using View.Handlers.Selection;
using View.UiHelpers.Panels;

namespace View.Handlers
{
    public class ControlsHandler : MonoSingleton<ControlsHandler>

    {
        /// <summary>
        /// Maximum pointer travel, in the same units as the Click action's position value, between
        /// press and release for a release to still count as a click.
        /// </summary>
        [SerializeField] private float clickDistanceThreshold = 2f;
        private const float HalfScreen = 0.5f;
        /// <summary>
        /// Seconds the left button has been held since its last press; reset in LeftButtonThisFrame
        /// and advanced in Update.
        /// </summary>
        private float _leftClickTime;
        private Vector2 _leftClickDownPosition;

        public InputActions inputActions;
        private Vector2 centerScreen;
        /// <summary>
        /// Gate checked first by nearly every query; stays false until ReadyToAcceptInput runs.
        /// </summary>
        private bool _inputAllowed;
        private Data.AudioHolder _audioHolder;

        /// <summary>
        /// Static and set from outside; while true, rebindable keyboard checks report nothing, so
        /// the key being rebound does not also trigger its action.
        /// </summary>
        public static bool IsRemappingControl;
        public delegate void   KeyPressEvent();
        /// <summary>
        /// Raised by every rotate path: the rebindable key, a touch rotate and scrolling in either
        /// direction.
        /// </summary>
        public event KeyPressEvent ONRotateKeyPressed;

        /// <summary>
        /// True unless a selection handler exists and is in touch mode, in which case targeting
        /// uses the screen centre instead of the pointer.
        /// </summary>
        private bool setTargetPointToMouse =>
            MonoSingleton<SelectionHandler>.Instance == null || !MonoSingleton<SelectionHandler>.Instance.IsInTouchMode;
        public override void Awake()
        {
            base.Awake();
            // Computed once, so a later resolution change is not reflected in the centre returned
            // by GetMousePositionOrScreenCenter.
            centerScreen = new Vector2(Screen.width * HalfScreen, Screen.height * HalfScreen);
            inputActions = new InputActions();
            // In the editor input opens at once; in a build the UI map stays disabled and queries
            // stay locked for two seconds before ReadyToAcceptInput is invoked.
            if (Application.isEditor)
            {
                ReadyToAcceptInput();
            }
            else
            {
                inputActions.UI.Disable();
                _inputAllowed = false;
                Invoke(nameof(ReadyToAcceptInput), 2f);
            }
        }

        private void Start()
        {
            _audioHolder = Framework.ScriptableObjectSingleton<Data.AudioHolder>.Instance;
            // Subscribed here and removed in OnDestroy; both callbacks ignore events until input
            // is allowed.
            inputActions.UI.LeftButton.started += LeftButtonThisFrame;
            inputActions.UI.LeftButton.canceled += LeftButtonUp;
        }

        private void ReadyToAcceptInput()
        {
            inputActions.UI.Enable();
            _inputAllowed = true;
        }

        private void Update()
        {
            if (!_inputAllowed) return;
            // Hold time keeps counting even while remapping or before a profile exists, so it
            // stays consistent with the reset in LeftButtonThisFrame.
            if (inputActions.UI.LeftButton.IsPressed())
            {
                _leftClickTime += Time.deltaTime;
            }

            // Everything below reads rebindable keys, so it is skipped while remapping and until a
            // profile exists to read the bindings from.
            if (IsRemappingControl) return;

            if (!MonoSingleton<CampaignStateManager>.Instance.HasPlayerProfileState()) return;

            Key keySetting = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyBack");

            if (keySetting != Key.None && Keyboard.current[keySetting].wasPressedThisFrame)
            {
                // The back key is checked before the main-scene test so it also works in menus.
                BackButtonPressed();
            }

            // The tier and weather hotkeys below only act in the main scene with a game controller
            // present; they open tabs 0 to 3 in that order.
            if (!MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain) return;

            if (!MonoSingleton<GameController>.Instance) return;

            Key k1 = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyTier1");
            if (k1 != Key.None && Keyboard.current[k1].wasPressedThisFrame)
            {
                MonoSingleton<UIHandler>.Instance.PressTabButton(0);
            }

            Key k2 = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyTier2");
            if (k2 != Key.None && Keyboard.current[k2].wasPressedThisFrame)
            {
                MonoSingleton<UIHandler>.Instance.PressTabButton(1);
            }

            Key k3 = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyTier3");
            if (k3 != Key.None && Keyboard.current[k3].wasPressedThisFrame)
            {
                MonoSingleton<UIHandler>.Instance.PressTabButton(2);
            }

            Key kw = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyWeather");
            if (kw != Key.None && Keyboard.current[kw].wasPressedThisFrame)
            {
                MonoSingleton<UIHandler>.Instance.PressTabButton(3);
            }

            // Clears a simulated click once more than 0.01 s has passed since DebugLeftMouseClick,
            // so it normally lasts one frame. The early returns above skip this line, so in menus
            // or without a profile the flag stays set.
            if (Time.time - _debugPressTime > .01f) _debugLeftMouseClick = false;
        }
        public Vector2 GetMousePosition()
        {
            return inputActions.UI.Click.ReadValue<Vector2>();
        }
        /// <summary>
        /// Touch mode aims at the screen centre, for example (960, 540) on a 1920x1080 screen
        /// captured in Awake.
        /// </summary>
        public Vector2 GetMousePositionOrScreenCenter()
        {
            if (!setTargetPointToMouse) return centerScreen;

            return GetMousePosition();
        }
        public Vector2 GetScroll()
        {
            return inputActions.UI.ScrollWheel.ReadValue<Vector2>();
        }
        private void LeftButtonThisFrame(InputAction.CallbackContext context)
        {
            if (!_inputAllowed) return;
            // Plays the press sound and stores the press position and a zeroed hold time, which
            // PlaceBuildingButtonClick later compares against.
            _audioHolder.mouseDownSound.Play();
            _leftClickDownPosition = GetMousePosition();
            _leftClickTime = 0;
        }
        private void LeftButtonUp(InputAction.CallbackContext context)
        {
            if (!_inputAllowed) return;
        }
        /// <summary>
        /// Precedence: an open handbook or seedbank is closed through its own button, and a
        /// cutscene is ended. A fullscreen message then swallows the press. Otherwise the pause
        /// menu toggles, and when no pause menu exists the main menu's settings panel is closed.
        /// Only the first matching branch runs.
        /// </summary>
        private void BackButtonPressed()
        {
            if (!_inputAllowed) return;
            if (LoadingScreenManager.IsLoading) return;
            if (IsRemappingControl) return;

            if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain && MonoSingleton<GameController>.Instance)
            {
                if (MonoSingleton<GameController>.Instance.CurrentInteractionMode is HandbookInteractionMode)
                {
                    MonoSingleton<UtilityPanel>.Instance.PressHandbookButton();
                    return;
                }

                if (MonoSingleton<GameController>.Instance.CurrentInteractionMode is SeedbankInteractionMode)
                {
                    MonoSingleton<UtilityPanel>.Instance.PressSeedbankButton();
                    return;
                }

                if (MonoSingleton<GameController>.Instance.CurrentInteractionMode is CutsceneInteractionMode && MonoSingleton<CutsceneHandler>.Instance)
                {
                    MonoSingleton<CutsceneHandler>.Instance.EndOfIntroCutscene();
                    return;
                }
            }

            // A blocking fullscreen message consumes the back press so the pause menu cannot open
            // over it.
            if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMain && MonoSingleton<MessageHandler>.Instance && MessageHandler.IsFullscreenBlocked)
            {
                return;
            }

            if (MonoSingleton<PauseMenu>.Instance)
            {
                if (!MonoSingleton<PauseMenu>.Instance.IsShown)
                {
                    MonoSingleton<PauseMenu>.Instance.Show();
                }
                else
                {
                    MonoSingleton<PauseMenu>.Instance.Hide(true);
                }
            }
            else if (MonoSingleton<SceneReferences>.Instance.IsCurrentSceneMainMenu && Singleton<SettingsHandler>.Instance && !Singleton<SettingsHandler>.Instance.IsHidden)
            {
                Singleton<SettingsHandler>.Instance.Hide();
                MonoSingleton<MainMenuHandler>.Instance.ShowBlocker(false);
            }
        }
        /// <summary>
        /// Counts a release, real or simulated, as a click only if the hold was under one second
        /// and the pointer moved less than clickDistanceThreshold. With the default of 2, a 0.4 s
        /// press that drifts 1.5 units is a click; drifting 3 units or holding 1.2 s is treated as
        /// a drag or hold and returns false.
        /// </summary>
        public bool PlaceBuildingButtonClick()
        {
            if (!_inputAllowed) return false;
            float distance = Vector2.Distance(GetMousePosition(), _leftClickDownPosition);
            if (_debugLeftMouseClick || inputActions.UI.LeftButton.WasReleasedThisFrame())
            {
                return _leftClickTime < 1f && distance < clickDistanceThreshold;
            }
           return false;
        }
        public bool PlaceBuildingButtonDown()
        {
            return _inputAllowed && inputActions.UI.LeftButton.WasPressedThisFrame();
        }
        public bool PlaceBuildingButtonUp()
        {
            return _inputAllowed && inputActions.UI.LeftButton.WasReleasedThisFrame();
        }
        public bool CancelButtonDown()
        {
            return _inputAllowed && inputActions.UI.RightButton.WasPressedThisFrame();
        }
        /// <summary>
        /// Fires ONRotateKeyPressed as a side effect, so callers should poll it once per frame to
        /// avoid raising the event twice.
        /// </summary>
        public bool RotateKeyDown()
        {
            if (!_inputAllowed) return false;
            if (IsRemappingControl) return false;
            
            Key keyValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyRotate");
            if (keyValue != Key.None && Keyboard.current[keyValue].wasPressedThisFrame)
            {
                ONRotateKeyPressed?.Invoke();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Touch entry point for rotation; it skips the remapping check because no keyboard binding
        /// is involved.
        /// </summary>
        public void TouchScreenRotate()
        {
            if (!_inputAllowed) return;
            ONRotateKeyPressed?.Invoke();
        }
        public bool PlaceAdditionalBuildingKeyHeld()
        {
            if (!_inputAllowed) return false;
            if (IsRemappingControl) return false;
            
            Key keyValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyMultiple");
            
            if (keyValue == Key.None) return false;
            
            return Keyboard.current[keyValue].isPressed;
        }
        
        /// <summary>
        /// The arrow key only works as an extra binding: if the rebindable key is unset, this
        /// returns false even while the arrow is held. The same applies to the other three
        /// directions.
        /// </summary>
        public bool PanUpHeld()
        {
            if (!_inputAllowed) return false;
            if (IsRemappingControl) return false;
            
            Key keyValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyPanUp");
            
            if (keyValue == Key.None) return false;
            return Keyboard.current[keyValue].isPressed || Keyboard.current[Key.UpArrow].isPressed;
        }
        public bool PanDownHeld()
        {
            if (!_inputAllowed) return false;
            if (IsRemappingControl) return false;
            
            Key keyValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyPanDown");
            
            if (keyValue == Key.None) return false;
            return Keyboard.current[keyValue].isPressed || Keyboard.current[Key.DownArrow].isPressed;
        }
        public bool PanLeftHeld()
        {
            if (!_inputAllowed) return false;
            if (IsRemappingControl) return false;
            
            Key keyValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyPanLeft");
            
            if (keyValue == Key.None) return false;
            return Keyboard.current[keyValue].isPressed || Keyboard.current[Key.LeftArrow].isPressed;
        }
        public bool PanRightHeld()
        {
            if (!_inputAllowed) return false;
            if (IsRemappingControl) return false;
            
            Key keyValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyPanRight");
            
            if (keyValue == Key.None) return false;
            return Keyboard.current[keyValue].isPressed || Keyboard.current[Key.RightArrow].isPressed;
        }
        /// <summary>
        /// Edge-triggered counterparts to the held checks, true only on the frame the key went
        /// down.
        /// </summary>
        public bool PanLeftPressed()
        {
            if (!_inputAllowed) return false;
            if (IsRemappingControl) return false;
            
            Key keyValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyPanLeft");
            
            if (keyValue == Key.None) return false;
            return Keyboard.current[keyValue].wasPressedThisFrame || Keyboard.current[Key.LeftArrow].wasPressedThisFrame;
        }
        public bool PanRightPressed()
        {
            if (!_inputAllowed) return false;
            if (IsRemappingControl) return false;
            
            Key keyValue = MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyPanRight");
            
            if (keyValue == Key.None) return false;
            return Keyboard.current[keyValue].wasPressedThisFrame || Keyboard.current[Key.RightArrow].wasPressedThisFrame;
        }
        /// <summary>
        /// Middle-button drag is checked first, then the four directional keys.
        /// </summary>
        public bool AnyPanKeyHeld()
        {
            if (!_inputAllowed) return false;
            return PanCameraButtonHeld() ||
                   PanUpHeld() ||
                   PanDownHeld() ||
                   PanLeftHeld() ||
                   PanRightHeld();
        }
        public bool PanCameraButtonHeld()
        {
            return _inputAllowed && inputActions.UI.MiddleButton.ReadValue<float>() > 0;
        }
        /// <summary>
        /// Scrolling down counts as forward and scrolling up as backward; both raise the same
        /// rotate event and return true for that frame.
        /// </summary>
        public bool MouseRotateForward()
        {
            if (!_inputAllowed) return false;
            if (inputActions.UI.ScrollWheel.ReadValue<Vector2>().y < 0)
            {
                ONRotateKeyPressed?.Invoke();
                return true;
            }
            return false;
        }
        public bool MouseRotateBackward()
        {
            if (!_inputAllowed) return false;
            if(inputActions.UI.ScrollWheel.ReadValue<Vector2>().y > 0)
            {
                ONRotateKeyPressed?.Invoke();
                return true;
            }
            return false;
        }

        private bool _debugLeftMouseClick;
        private float _debugPressTime;

        /// <summary>
        /// Simulates a click on the spot: press position is set to the current pointer so the
        /// distance test passes, and the hold time is left as it is.
        /// </summary>
        public void DebugLeftMouseClick()
        {
            _leftClickDownPosition = GetMousePosition();
            _debugLeftMouseClick = true;
            _debugPressTime = Time.time;
        }
        
        
        /// <summary>
        /// Wrapper function, returns if mouse/select button is pressed
        /// </summary>
        public bool IsPrimaryPointerDown()
        {
            // With enhanced touch enabled, exactly one active touch counts as pressed, so
            // multi-finger gestures read as not down; otherwise the mouse left button is used.
            if (!_inputAllowed) return false;
            if (UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.enabled)
            {
                return UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count == 1;
            }
            else
            {
                return UnityEngine.InputSystem.Mouse.current.leftButton.isPressed;
            }
        }
        public bool PointerUpThisFrame()
        {
            if (!_inputAllowed) return false;
            if (UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.enabled)
            {
                // Touch branches check the count first so that indexing the first active touch
                // cannot go out of range when no finger is down.
                return UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count != 0 &&  UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[0].ended;
            }
            else
            {
                return UnityEngine.InputSystem.Mouse.current.leftButton.wasReleasedThisFrame;
            }
        }
        
        public bool PrimaryPointerWasPressedThisFrame()
        {
            if (!_inputAllowed) return false;
            if (UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.enabled)
            {
                return UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count != 0 &&  UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[0].began;
            }
            else
            {
                return UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame;
            }
        }
        public bool PrimaryPointerWasReleasedThisFrame()
        {
            if (!_inputAllowed) return false;
            if (UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.enabled)
            {
                return UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count != 0 &&  UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[0].ended;
            }
            else
            {
                return UnityEngine.InputSystem.Mouse.current.leftButton.wasReleasedThisFrame;
            }
        }
        public bool TapHappened()
        {
            if (!_inputAllowed) return false;
            // On touch a tap is the first touch's tap flag; on mouse any left or middle press this
            // frame counts.
            if (UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.enabled)
            {
                return UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count != 0 && UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[0].isTap;
            }
            else
            {
                return  UnityEngine.InputSystem.Mouse.current.leftButton.wasPressedThisFrame || UnityEngine.InputSystem.Mouse.current.middleButton.wasPressedThisFrame;
            }
        }
        /// <summary>
        /// Unlike the other pointer queries this ignores the input lock.
        /// </summary>
        public bool CheckForNoInput()
        {
            if (UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.enabled)
            {
                return UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count == 0;

            }
            else
            {
                return UnityEngine.InputSystem.Mouse.current.leftButton.isPressed == false && UnityEngine.InputSystem.Mouse.current.leftButton.isPressed == false;
            }
        }

        private void OnDestroy()
        {
            // Removes the callbacks added in Start so the input actions do not keep calling a
            // destroyed handler.
            inputActions.UI.LeftButton.started -= LeftButtonThisFrame;
            inputActions.UI.LeftButton.canceled -= LeftButtonUp;
        }
    }
}
