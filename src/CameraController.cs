/*
 * Drives an orthographic top-down camera rig: a pivot object on the ground plane (y = 0) carries
 * the camera as a child, panning moves the pivot and zooming sets the camera's local z distance,
 * which is mapped linearly onto the orthographic size. Mouse, keyboard, screen-edge and touch
 * handlers write the targets targetPivotPos and targetZoom (pans also move the pivot at once,
 * pinch also sets the ortho size). Update then clamps those targets to the bounds and height range
 * and eases pivot, distance and ortho size toward them each frame. Coroutines take over by setting
 * _isCameraBeingControlled, which makes Update return early until they hand back fresh targets.
 * Start must run before Update, since it builds the pivot and reparents the camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Febucci.UI.Core;
using Framework;
using Lib;
using Controller;
using Global;
using Lib.InteractionModes;
using Menus;
using UnityEngine.InputSystem.LowLevel;
using Utils;
using Config;
using UnityEngine.InputSystem.EnhancedTouch;
using QFSW.QC;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Serialization;
using Application = UnityEngine.Application;
using View.Effects;
using View.Handlers;
using View.Handlers.Selection;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using TouchPhase = UnityEngine.InputSystem.TouchPhase;

/// <summary>
/// Singleton through MonoSingleton; Awake fetches the Camera and Rewind components from the same
/// GameObject, so both must be present there.
/// </summary>
public class CameraController : MonoSingleton<CameraController>
{
    /// <summary>
    /// Lower end of targetZoom, the camera's local z distance from the pivot; it maps to
    /// minOrthoSize.
    /// </summary>
    [FormerlySerializedAs("_minimumHeight")] [SerializeField]
    public float minimumHeight = 10f;

    /// <summary>
    /// Upper end of targetZoom before scaling; maximumHeight * maxZoomMultiplier maps to
    /// maxOrthoSize * maxZoomMultiplier.
    /// </summary>
    [FormerlySerializedAs("_maximumHeight")] [SerializeField]
    public float maximumHeight = 35;

    /// <summary>
    /// Ortho size the view opens at; Start converts it to a height through
    /// SetTargetZoomFromDesiredOrtho, and that height also becomes the reset height.
    /// </summary>
    [SerializeField] private float startingOrthoSize = 6.45f;
    /// <summary>
    /// Scales only maxBounds, both in ApplyBoundaryCorrection and in the gizmo, leaving minBounds
    /// fixed.
    /// </summary>
    [SerializeField] public float maxBoundsMultiplier = 1f;
    /// <summary>
    /// Pan speeds in world units per second at minimum and maximum height; keyboard, mouse-edge and
    /// touch-edge pans lerp between them by zoom fraction.
    /// </summary>
    [SerializeField] private float _panSensitivityZoomedIn = 12f;
    [SerializeField] private float _panSensitivityZoomedOut = 20f;
    [SerializeField] private float _panWalkMod = 0.5f;
    /// <summary>
    /// Per-frame zoom steps for the zoom keys, lerped by zoom fraction and passed to ZoomCamera as
    /// its sensitivity; they are not scaled by frame time.
    /// </summary>
    [SerializeField] private float _zoomSensitivityZoomedIn = 5.0f / 100;
    [SerializeField] private float _zoomSensitivityZoomedOut = 15.0f/ 100;

    /// <summary>
    /// Only the z component is read: ZoomCamera multiplies it by the sensitivity and the camera's
    /// world height.
    /// </summary>
    [SerializeField] private Vector3 _scrollSpeed;
    /// <summary>
    /// Ortho size range matching the height range; the upper end is multiplied by maxZoomMultiplier
    /// wherever it is used.
    /// </summary>
    [FormerlySerializedAs("_minOrthoSize")] [SerializeField] public float minOrthoSize;
    [FormerlySerializedAs("_maxOrthoSize")] [SerializeField] public float maxOrthoSize;
    /// <summary>
    /// Allowed XZ area for the pivot, with the Vector2 y holding world z; maxBounds is scaled by
    /// maxBoundsMultiplier.
    /// </summary>
    [FormerlySerializedAs("_minBounds")] [SerializeField] public Vector2 minBounds;
    [FormerlySerializedAs("_maxBounds")] [SerializeField] public Vector2 maxBounds;
    /// <summary>
    /// Rate at which Update eases the ortho size; ResetZoomSpeed restores 8 on each zoom input and
    /// LerpToCenterEnumerator lowers it to 2.
    /// </summary>
    private float _zoomSpeed = 8;
    private float _currentPanWalkMod;
    /// <summary>
    /// Pixel margin from each screen border in which the mouse triggers edge panning.
    /// </summary>
    [SerializeField] private int _screenEdgePanError;
    /// <summary>
    /// Last pointer position PanCamera measures the ground delta from; middle-mouse and touch
    /// panning share it, so each pan start resets it.
    /// </summary>
    private Vector2 _prevMousePosition;
    /// <summary>
    /// Height captured after Start's initial zoom; ResetZoom returns targetZoom to it.
    /// </summary>
    private float _startZ;
    /// <summary>
    /// Seconds the middle button has been held, accumulated in IsPanCameraButtonHeld; PanCameraEnd
    /// treats under 0.5 s without movement as a click.
    /// </summary>
    private float _mouseClick2Time = 0;
    private bool _hasMovedMouse;
    /// <summary>
    /// Targets Update eases toward; while Update runs it overwrites the transforms, so lasting
    /// moves must set these.
    /// </summary>
    [HideInInspector] public Vector3 targetPivotPos;
    [HideInInspector] public float targetZoom;
    /// <summary>
    /// Horizontal plane through the origin, built in Start; drag pans and the starting hit point
    /// are measured on it.
    /// </summary>
    private Plane _groundPlane;
    /// <summary>
    /// Static, so it is shared by every instance; it raises the upper height and ortho limits
    /// together, and Start resets it to 1.
    /// </summary>
    public static float maxZoomMultiplier = 1;
    private float _prevTouchDistance;
    /// <summary>
    /// Pixel distance between two touches at or below which PinchZoom does nothing.
    /// </summary>
    private float minPinchDistance = 100;
    /// <summary>
    /// Camera forward captured in Start before reparenting, used by GetGroundHitPoint.
    /// </summary>
    private Vector3 _zoomForward;
    /// <summary>
    /// Fraction of each screen dimension counted as an edge zone for touch edge panning; 0.15 on a
    /// 1920-wide screen means x ≤ 288 or x ≥ 1632.
    /// </summary>
    private float edgePanningTapZone = 0.15f;
    /// <summary>
    /// Static settings shared by all instances; Update reads allowEdgePanning before mouse edge
    /// panning.
    /// </summary>
    public static bool allowEdgePanning = true;
    public static bool allowScreenShake = true;
    public static bool isFullScreen = true;
    /// <summary>
    /// Created in Start; the camera is its child, so moving it pans the view and the camera's local
    /// z is the zoom distance.
    /// </summary>
    [FormerlySerializedAs("_pivot")] public Transform pivot;

    [SerializeField] PostProcessVolume volume;

    // cache for minor boost in performance
    private const float HalfScale = 0.5f;
    private const float QuarterScale = 0.25f;
    
    private Camera _camera;
    private Rewind _rewind;
    /// <summary>
    /// Ortho size Update eases _camera.orthographicSize toward; Update recomputes it from
    /// targetZoom every frame.
    /// </summary>
    private float _targetOrthoSize;
    /// <summary>
    /// Height saved on entering photography mode and restored on leaving it.
    /// </summary>
    float cachedZoom;
    /// <summary>
    /// Blocks scroll, key and pinch zoom while photography mode is active.
    /// </summary>
    bool lockCameraZoom = false;

    /// <summary>
    /// Used for handling pinch zoom damping
    /// </summary>
    float pinchVelocity = 0;

    /// <summary>
    /// While true, Update returns at once, so coroutines can move the pivot and ortho size without
    /// Update easing them back.
    /// </summary>
    public bool IsCameraBeingControlled
    {
        get => _isCameraBeingControlled;
        set => _isCameraBeingControlled = value;
    }

    private bool touchToPanStartedOverUI = false;
    /// <summary>
    /// True only while a touch pan ran this frame and the selection handler reports touch mode.
    /// </summary>
    public bool IsPanningWithTouch => isPanningWithTouch && SelectionHandler.Instance.IsInTouchMode;
    public Camera MainCamera => _camera;

    /// <summary>
    /// By operator precedence, touch panning is allowed when the touch began off UI and movement is
    /// not blocked, or when photography mode is on; in either case skipPanUpdate must be false.
    /// </summary>
    private bool CanPanCameraWithTouch =>
        (!touchToPanStartedOverUI && !SelectionHandler.Instance.BlockCameraMovementFromTouch ||
         photographySystemActive) && !skipPanUpdate;

    List<RectTransform> _ignoredRectTransforms;
    private bool _isCameraBeingControlled;
    /// <summary>
    /// 0 at minOrthoSize and 1 at the top of the scaled range; it reads the live ortho size, so it
    /// lags the target while easing.
    /// </summary>
    public float OrthoRatio => (_camera.orthographicSize - minOrthoSize) / (maxOrthoSize * maxZoomMultiplier - minOrthoSize);

    private Vector3 edgeBoundaryCorrection;
    /// <summary>
    /// Set at the end of the first Update; HandleTouches ignores touches until then.
    /// </summary>
    private bool firstUpdateFinished = false;
    /// <summary>
    /// Set for one frame when the finger count changes, so PanCamera does not jump from a stale
    /// previous position.
    /// </summary>
    private bool skipPanUpdate;
    /// <summary>
    /// Set by CameraModeToggled; lets touch pans run even over UI or while the selection handler
    /// blocks movement.
    /// </summary>
    private bool photographySystemActive;
    private bool IsPauseMenuOpen => PauseMenu.Instance != null && PauseMenu.Instance.IsShown;
    private bool isPanningWithTouch;

    private Vector2 CurrentScreenSize => new Vector2(Screen.width, Screen.height);

    /// <summary>
    /// Used for a quick mode check to control which input drives the camera controller.
    /// </summary>
    private enum PlayerInputType
    {
        KeyboardMouse,
        Touch
    };

    /// <summary>
    /// Set to KeyboardMouse in Awake; chooses which branch of Update reads input.
    /// </summary>
    private PlayerInputType playerInputType;

    public delegate void CameraEvent();

    /// <summary>
    /// Can be used to create visual events when the camera pans using mouse at edge or directly
    /// </summary>
    public event CameraEvent ONEdgePan;

    public event CameraEvent ONKeyboardPan;
    public event CameraEvent ONMousePan;

    /// <summary>
    /// Called when camera pan input has been ended
    /// </summary>
    public event Action CameraPanEnded;

    /// <summary>
    /// Called when camera zoom input has been started
    /// </summary>
    public event CameraEvent ONZoom;

    /// <summary>
    /// Creates the ignored-rect list here rather than in Start, so this must run before any
    /// AddIgnoredRectTransform call; it also applies the cursor lock for the current screen mode.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        _camera = GetComponent<Camera>();
        _rewind = GetComponent<Rewind>();
        SetDefaultCursorLockState();
        playerInputType = PlayerInputType.KeyboardMouse;
        
        _ignoredRectTransforms = new List<RectTransform>();
    }

    private void Start()
    {
        // GetGroundHitPoint needs the plane and forward vector just below, so these come first.
        _groundPlane = new Plane(Vector3.up, Vector3.zero);
        _zoomForward = transform.forward;
        // The pivot starts where the camera's view meets the ground and faces the camera, so the
        // camera sits on the pivot's positive local z axis and local z is the viewing distance.
        GameObject pivotObj = new GameObject("Main Camera Pivot");
        pivot = pivotObj.transform;
        pivot.position = GetGroundHitPoint(transform.position);
        pivot.LookAt(transform);

        // Assigning parent keeps the camera's world position, so the view does not jump when the
        // camera becomes a child.
        transform.parent = pivot;
        maxZoomMultiplier = 1f;
        // Example with, say, an ortho range of 4 to 14 and heights of 10 to 35: ortho 6.45 gives
        // ratio 0.245 and targetZoom 10 + 0.245 * 25 ≈ 16.1.
        SetTargetZoomFromDesiredOrtho(startingOrthoSize);

        _startZ = targetZoom;
        cachedZoom = targetZoom;

        // This runs after the height was derived, so in this mode the ortho size below is computed
        // against the raised maximum of 22 rather than the value used for targetZoom.
        if (GameController.LoadMode == LoadMode.TutorialVideoRecording)
        {
            maxOrthoSize = 22;
        }

        // Inverse of SetTargetZoomFromDesiredOrtho; without the mode change above it gives back
        // startingOrthoSize.
        _targetOrthoSize = Mathf.Lerp(minOrthoSize, maxOrthoSize * maxZoomMultiplier,
            (targetZoom - minimumHeight) / (maximumHeight * maxZoomMultiplier - minimumHeight));

        _camera.orthographicSize = _targetOrthoSize;

        // Moves the pivot to the map's center (0.5) or quarter point (0.25); the camera follows as
        // its child.
        float startingOffset = GetStartingOffsetScaleFactor();
        pivot.position = new Vector3(GameConstants.MapSize * startingOffset, 0f, GameConstants.MapSize * startingOffset);
        targetPivotPos = pivot.position;

        // OnDestroy unsubscribes these middle-button callbacks.
        ControlsHandler.Instance.inputActions.UI.MiddleButton.started += PanCameraStart;
        ControlsHandler.Instance.inputActions.UI.MiddleButton.canceled += PanCameraEnd;

        _rewind = GetComponent<Rewind>();
    }

    /// <summary>
    /// Touch input in an interaction mode that controls the camera center point starts at a quarter
    /// of the map size; every other case starts at the center.
    /// </summary>
    private float GetStartingOffsetScaleFactor() {
        if (playerInputType != PlayerInputType.Touch) {
            // desktop
            return HalfScale;
        }

        if (GameController.Instance.CurrentInteractionMode.ControlCameraCenterPoint) {
            // touch + pyramid intro squares
            return QuarterScale;
        }

        // touch
        return HalfScale;
    }


    /// <summary>
    /// Drag pan: casts rays through the current and previous pointer positions onto the ground
    /// plane and moves the pivot by the opposite of their difference, so the ground point under the
    /// pointer stays under it. Both rays are cast before the pivot moves. Example: if the pointer's
    /// ground point moved +2 on x, the pivot moves −2 on x. It also writes targetPivotPos so
    /// Update's easing does not pull the pivot back.
    /// </summary>
    private void PanCamera(Vector2 inputPos)
    {
        if (MessageHandler.IsFullscreenBlocked) return;
        if (GameController.Instance && GameController.Instance.CurrentInteractionMode.disableCameraControls) return;
        Ray pointerRay = _camera.ScreenPointToRay(inputPos);
        _groundPlane.Raycast(pointerRay, out var rayPointerDistance);
        Ray prevPointerRay = _camera.ScreenPointToRay(_prevMousePosition);
        _groundPlane.Raycast(prevPointerRay, out var rayPrevPointerDistance);
        Vector3 currentGroundPosition = pointerRay.origin + pointerRay.direction * rayPointerDistance;
        Vector3 prevGroundPosition = prevPointerRay.origin + prevPointerRay.direction * rayPrevPointerDistance;
        pivot.position -= currentGroundPosition - prevGroundPosition;
        targetPivotPos = pivot.position;
        // Storing the pointer makes the next call measure only the movement since this one.
        _prevMousePosition = inputPos;
    }

    /// <summary>
    /// Runs only in the default and tutorial interaction modes, with the window focused and no
    /// console or fullscreen message open.
    /// </summary>
    void PanWithKeyboard()
    {
        if (!Application.isFocused) return;
        if (MessageHandler.IsFullscreenBlocked) return;
        if (GameController.Instance && GameController.Instance.CurrentInteractionMode.disableCameraControls) return;
        if (QuantumConsole.Instance && QuantumConsole.Instance.IsActive) return;
        if (!GameController.Instance) return;

        if (!(GameController.Instance.CurrentInteractionMode is DefaultInteractionMode or TutorialInteractionMode))
        {
            return;
        }

        // Input.GetAxis is flipped and weird - forcing 45 degree angle
        Vector2 InputToArrow = Vector2.zero;
        // Screen directions map to world diagonals: up is +x +z and right is +x −z, so up plus
        // right sums to (2,0) and normalizes to (1,0), and opposite keys cancel to zero.
        if (ControlsHandler.Instance.PanUpHeld())
            InputToArrow += new Vector2(1, 1);
        if (ControlsHandler.Instance.PanDownHeld())
            InputToArrow += new Vector2(-1, -1);
        if (ControlsHandler.Instance.PanLeftHeld())
            InputToArrow += new Vector2(-1, 1);
        if (ControlsHandler.Instance.PanRightHeld())
            InputToArrow += new Vector2(1, -1);

        // Normalize leaves a zero vector at zero, so with no keys held no event fires and the
        // pivot stays put.
        InputToArrow.Normalize();
        if (InputToArrow.magnitude > Mathf.Epsilon) ONKeyboardPan?.Invoke();

        // zoomFraction is 0 at minimumHeight and 1 at the max. Pan speed grows from
        // _panSensitivityZoomedIn to _panSensitivityZoomedOut, so a zoomed-out view covers ground
        // faster.
        float zoomFraction = (targetZoom - minimumHeight) / (maximumHeight * maxZoomMultiplier - minimumHeight);
        // Example: at zoomFraction 0.5 with the default 12 and 20 the speed is 16 units per
        // second, scaled by frame time below.
        float panModifier = Mathf.Lerp(_panSensitivityZoomedIn, _panSensitivityZoomedOut, zoomFraction);
        // Pivot and target are set to the same point so Update's easing adds no lag to keyboard
        // panning.
        pivot.position = targetPivotPos = pivot.position + InputToArrow.ToVector3XZ() * (Time.deltaTime * panModifier);
    }


    /// <summary>
    /// Steps targetZoom by _scrollSpeed.z * sensitivity * the camera's world height, so the same
    /// input moves further when the camera is higher; positive sensitivity lowers the height and
    /// zooms in. It is skipped while the mouse is over a registered ignored rect, while zoom is
    /// locked, or while the console is open; destroyed rects are passed over by the null check.
    /// </summary>
    private void ZoomCamera(float scrollSensitivity)
    {
        if (GameController.Instance && GameController.Instance.CurrentInteractionMode.disableCameraControls) return;
        foreach (RectTransform rt in _ignoredRectTransforms)
        {
            if (rt != null &&
                rt.ContainsScreenSpacePoint(UIHandler.Instance.uiCanvas,
                    Mouse.current.position.ReadValue())) return;
        }

        if (lockCameraZoom) return;
        if (QuantumConsole.Instance && QuantumConsole.Instance.IsActive) return;

        ONZoom?.Invoke();
        // Each zoom input restores the normal ortho easing rate after LerpToCenterEnumerator
        // slowed it to 2.
        ResetZoomSpeed();
        // Example: with _scrollSpeed.z 0.1, sensitivity 1 and the camera at height 20, targetZoom
        // drops by 2; Update clamps the result afterwards.
        targetZoom -=  _scrollSpeed.z * scrollSensitivity * transform.position.y;
    }

    /// <summary>
    /// Maps an ortho size to a height by the same linear ratio Update uses in reverse; the result
    /// is not clamped here, and Update clamps it on the next frame.
    /// </summary>
    public void SetTargetZoomFromDesiredOrtho(float orthoSize)
    {
        float zoomRatio = (orthoSize - minOrthoSize) / (maxOrthoSize * maxZoomMultiplier - minOrthoSize);
        targetZoom = Mathf.Lerp(minimumHeight, maximumHeight * maxZoomMultiplier, zoomRatio);
        print($"target zoom {targetZoom} | maxZoomMultiplier {maxZoomMultiplier}");
    }


    /// <summary>
    /// Both public variants start the same coroutine; the end-game one also zooms the camera
    /// distance out.
    /// </summary>
    public void LerpToCenterEndGame(float duration, float waitAfterLerp, Ease ease = Ease.InOutSine, bool isTitle = false)
    {
        StartCoroutine(LerpToCenterEnumerator(duration, waitAfterLerp, ease, isTitle, true));
    }

    public void LerpToCenter(float duration, float waitAfterLerp, Ease ease = Ease.InOutSine, bool isTitle = false)
    {
        StartCoroutine(LerpToCenterEnumerator(duration, waitAfterLerp, ease, isTitle, false));
    }

    /// <summary>
    /// Entering photography mode stores the height, zooms fully in and locks zoom input; leaving
    /// restores the stored height and unlocks. Calling it with true twice overwrites the stored
    /// height with the minimum.
    /// </summary>
    public void CameraModeToggled(bool cameraActive) {
        photographySystemActive = cameraActive;
        if (cameraActive) {
            cachedZoom = targetZoom;
            targetZoom = minimumHeight;
            lockCameraZoom = true;
        }
        else {
            targetZoom = cachedZoom;
            lockCameraZoom = false;
        }
    }

    /// <summary>
    /// Takes control of the camera, hides the cursor and eases the pivot to the map center and the
    /// ortho size to 12 for titles or to the scaled maximum over duration seconds. Update is idle
    /// meanwhile, so the direct writes stick. Afterwards the coroutine waits, then hands Update
    /// targets at 75% of the maximum with a slow ortho rate of 2, so the view eases back in.
    /// </summary>
    private IEnumerator LerpToCenterEnumerator(float duration, float waitAfterLerp, Ease ease, bool isTitle, bool isEnd)
    {
        Cursor.visible = false;
        _isCameraBeingControlled = true;
        Vector3 startPos = pivot.position;
        float startZoom = _camera.orthographicSize;

        Vector3 startLocalPos = _camera.transform.localPosition;

        // Example: maximumHeight 35 with multiplier 1 gives 35; a multiplier of 3 gives 105, which
        // is capped to 75.
        if (isEnd)
        {
            targetZoom = maximumHeight * maxZoomMultiplier;
            targetZoom = Mathf.Min(targetZoom, 75f);
        }

        float dT = 0;
        while (dT < duration)
        {
            dT += Time.deltaTime;
            // The pivot and camera distance use InOutSine whatever ease is passed; only the ortho
            // size uses the ease argument.
            float t = DOVirtual.EasedValue(0, 1, dT / duration, Ease.InOutSine);
            pivot.position = Vector3.Lerp(startPos, new Vector3(GameConstants.MapSize / 2, 0, GameConstants.MapSize / 2),
                t);
            _camera.orthographicSize = DOVirtual.EasedValue(startZoom, isTitle ? 12 : maxOrthoSize * maxZoomMultiplier,
                dT / duration, ease);
            if (isEnd)
            {
                // Only the distance is moved here; targetZoom already holds the end value, so
                // Update continues from it once control returns.
                _camera.transform.localPosition = Vector3.Lerp(startLocalPos, startLocalPos.WithZ(targetZoom), t);
            }
            yield return null;
        }

        // Sets the exact end values once the loop has finished.
        pivot.position = new Vector3(GameConstants.MapSize / 2, 0, GameConstants.MapSize / 2);
        _camera.orthographicSize = isTitle ? 12 : maxOrthoSize * maxZoomMultiplier;

        yield return new WaitForSeconds(waitAfterLerp);
        _zoomSpeed = 2;
        // Example: with maxOrthoSize 20 and multiplier 1, the view settles toward ortho 15 and
        // height 0.75 * 35 = 26.25.
        _targetOrthoSize = maxOrthoSize * maxZoomMultiplier * 0.75f;
        targetZoom = maximumHeight * maxZoomMultiplier * 0.75f;
        // targetPivotPos must match the center before control is released, or Update would ease
        // the pivot back to its old target.
        targetPivotPos = new Vector3(GameConstants.MapSize / 2, 0, GameConstants.MapSize / 2);
        _isCameraBeingControlled = false;
        Cursor.visible = true;
    }

    public void ControlCameraDepth(float cameraDepth, bool lockCamera)
    {
    }

    /// <summary>
    /// Returns an IEnumerator, so the caller has to start it as a coroutine. It eases the pivot to
    /// lookAt at ground height over duration, keeps control for lockCameraAdditionalTime more, then
    /// sets targetPivotPos there so Update keeps the new position. Tile highlighting is disabled
    /// for the whole span, and the zoom is left unchanged.
    /// </summary>
    public IEnumerator MoveCameraToPoint(float duration, Vector3 lookAt, float lockCameraAdditionalTime,
        bool lockCursor = true)
    {
        SelectionHandler.Instance.DisableTileHighlight(duration + lockCameraAdditionalTime);

        if (lockCursor)
        {
            Cursor.visible = false;
        }

        _isCameraBeingControlled = true;
        Vector3 startPos = pivot.position;
        float dT = 0;
        while (dT < duration)
        {
            dT += Time.deltaTime;
            float t = DOVirtual.EasedValue(0, 1, dT / duration, Ease.InOutSine);
            pivot.position = Vector3.Lerp(startPos, lookAt.WithY(0), t);
            yield return null;
        }

        yield return new WaitForSeconds(lockCameraAdditionalTime);

        targetPivotPos = lookAt.WithY(0);
        _isCameraBeingControlled = false;
        
        if (lockCursor)
        {
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Jumps with no easing: pivot and target take lookAt as given, including its y, and a random
    /// whole height from 20 to 49 is chosen (the int overload excludes 50), with the ortho size
    /// applied at once. Update clamps that height to the allowed range on the next frame.
    /// </summary>
    public void CutToPoint(Vector3 lookAt)
    {
        targetPivotPos = pivot.position = lookAt;
        targetZoom = UnityEngine.Random.Range(20, 50);
        _targetOrthoSize = Mathf.Lerp(minOrthoSize, maxOrthoSize * maxZoomMultiplier,
            (targetZoom - minimumHeight) / (maximumHeight * maxZoomMultiplier - minimumHeight));
        _camera.orthographicSize = _targetOrthoSize;
    }

    private void ResetZoomSpeed() => _zoomSpeed = 8;

    public void PlayGlitchEffects()
    {
        _rewind.PlayGlitch();
    }


    private void RotateCamera()
    {
    }

    /// <summary>
    /// Per-frame loop: reads input for the active input type, applies the boundary correction and
    /// height clamp, then eases the pivot and camera distance toward their targets and the ortho
    /// size toward the size derived from targetZoom. Nothing runs while a coroutine controls the
    /// camera, the window is unfocused, a fullscreen message blocks, or the pause menu is shown.
    /// </summary>
    private void Update()
    {
        if (_isCameraBeingControlled || !Application.isFocused || MessageHandler.IsFullscreenBlocked || IsPauseMenuOpen)
        {
            return;
        }

        switch (playerInputType)
        {
            case PlayerInputType.KeyboardMouse:
                // Middle-button drag pans; the press and release are handled by the input
                // callbacks subscribed in Start.
                if (ControlsHandler.Instance.inputActions.UI.MiddleButton.IsPressed())
                {
                    IsPanCameraButtonHeld();
                }

                PanWithKeyboard();

                if (allowEdgePanning && !IsPauseMenuOpen)
                {
                    PanCameraAtScreenEdge();
                }

                // Scroll and zoom keys are ignored while the selected building is rotatable.
                if (!(SelectionHandler.Instance.CurrentlySelectedBuilding &&
                      SelectionHandler.Instance.CurrentlySelectedBuilding.Rotatable))
                {
                    float scroll = ControlsHandler.Instance.GetScroll().y;
                    // Only the sign of the scroll is used, so each frame with scroll input gives a
                    // fixed step of sensitivity ±1.
                    if (scroll < 0f)
                    {
                        ZoomCamera(-1);
                    }
                    else if (scroll > 0f)
                    {
                        ZoomCamera(1);
                    }

                    // Key bindings are read from the player's settings each frame and skipped
                    // while a control is being remapped; Key.None means unbound.
                    if (!ControlsHandler.IsRemappingControl && Keyboard.current != null)
                    {
                        Key keyZoomIn = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyZoomIn");
                        Key keyZoomOut = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyZoomOut");
                        Key keyResetZoom = CampaignStateManager.Instance.PlayerProfileState.settingsState.GetKeySetting("KeyResetZoom");
                        
                        float zoomFraction = (targetZoom - minimumHeight) / (maximumHeight * maxZoomMultiplier - minimumHeight);
                        float zoomModifier = Mathf.Lerp(_zoomSensitivityZoomedIn, _zoomSensitivityZoomedOut, zoomFraction);

                        // Zoom-in wins when both keys are held; reset fires once on the press
                        // frame rather than while the key is held.
                        if (keyZoomIn != Key.None && Keyboard.current[keyZoomIn].isPressed) {
                            ZoomCamera(zoomModifier);
                        } else if (keyZoomOut != Key.None && Keyboard.current[keyZoomOut].isPressed) {
                            ZoomCamera(-zoomModifier);
                        }

                        if (keyResetZoom != Key.None &&
                            Keyboard.current[keyResetZoom].wasPressedThisFrame) ResetZoom();
                    }
                }

                break;
            case PlayerInputType.Touch:
                ReadOnlyArray<Touch> activeTouches = Touch.activeTouches;

                // With no touches the pan flag is cleared; break rather than return, so the easing
                // below still runs.
                if (activeTouches.Count == 0)
                {
                    isPanningWithTouch = false;
                    break;
                }

                HandleTouches(activeTouches);

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Handles all max boundaries for edge panning and player controlled panning
        edgeBoundaryCorrection = ApplyBoundaryCorrection(targetPivotPos);
        // Example: with minBounds.x 0 and a target x of −3, the correction is +3 and the target
        // returns to 0; only the target is corrected, and the pivot then eases onto it.
        targetPivotPos += edgeBoundaryCorrection;

        // Clamping here makes every writer, including CutToPoint and LerpToCenterEnumerator, end
        // up within the height range.
        targetZoom = Mathf.Clamp(targetZoom, minimumHeight, maximumHeight * maxZoomMultiplier);

        Vector3 targetTransformLocalPosition = transform.localPosition;
        targetTransformLocalPosition.z = targetZoom;
        // Exponential easing: each frame closes deltaTime * 8 of the gap, about 13% at 60 fps; at
        // 8 fps or slower the factor reaches 1 and the values snap instead of overshooting.
        float delta = Time.deltaTime * 8;
        if (delta >= 1)
        {
            transform.localPosition = targetTransformLocalPosition;
            pivot.position = targetPivotPos;
        }
        else
        {
            transform.localPosition += (targetTransformLocalPosition - transform.localPosition) * delta;
            pivot.position += (targetPivotPos - pivot.position) * delta;
        }

        // The ortho size follows targetZoom linearly; its own rate _zoomSpeed lets it settle more
        // slowly than the distance after LerpToCenterEnumerator.
        _targetOrthoSize = Mathf.Lerp(minOrthoSize, maxOrthoSize * maxZoomMultiplier,
            (targetZoom - minimumHeight) / (maximumHeight * maxZoomMultiplier - minimumHeight));
        if (Time.deltaTime * _zoomSpeed >= 1)
            _camera.orthographicSize = _targetOrthoSize;
        else
            _camera.orthographicSize += (_targetOrthoSize - _camera.orthographicSize) * Time.deltaTime * _zoomSpeed;

        firstUpdateFinished = true;
    }

    /// <summary>
    ///  Handles general pan and zoom touches
    /// </summary>
    private void HandleTouches(ReadOnlyArray<Touch> touches)
    {
        // it skips first update to avoid stutter panning
        if (!firstUpdateFinished) return;

        // The first touch pans; a second one also pinches further down, so a two-finger gesture
        // both pans and zooms.
        if (touches.Count >= 1)
        {
            Touch primaryTouch = touches[0];
            skipPanUpdate = false;
            if (touches.Count > 1)
            {
                Touch secondaryTouch = touches[1];
                // If the first finger lifts, the second becomes the first next frame; seeding
                // _prevMousePosition with its position prevents a pan jump.
                if (primaryTouch.phase is TouchPhase.Ended or TouchPhase.Canceled)
                {
                    // Reset the previous mouse pos back to a the secondary, this removes
                    // the 1 frame jerk when going from 2 touches to 1 touch

                    _prevMousePosition = secondaryTouch.screenPosition;
                    skipPanUpdate = true;
                }

                // When a second finger lands, the pan restarts from the first finger's current
                // spot and is skipped this frame.
                if (secondaryTouch.phase == TouchPhase.Began)
                {
                    _prevMousePosition = primaryTouch.screenPosition;
                    skipPanUpdate = true;
                }
            }

            HandlePrimaryTouchFlags(primaryTouch);

            // While a placement drag is held, touching an edge zone also pans by the edge rule.
            if (TouchPlacementHandler.Instance.TouchPlacementDragDown) ClickEdgePan(primaryTouch.screenPosition);

            if (CanPanCameraWithTouch)
            {
                PanCamera(primaryTouch.screenPosition);
                ONMousePan?.Invoke();
                isPanningWithTouch = true;
            }
        }
        else isPanningWithTouch = false;

        if (touches.Count > 1)
        {
            Touch primaryTouch = touches[0];
            Touch secondaryTouch = touches[1];

            PinchZoom(primaryTouch, secondaryTouch);
        }
    }

    /// <summary>
    /// A bunch of flags for the touch states
    /// </summary>
    private void HandlePrimaryTouchFlags(Touch primaryTouch)
    {
        // On Began the pan anchor resets to the touch and the over-UI check is taken once, so a
        // touch that starts on UI cannot pan for as long as it lasts.
        switch (primaryTouch.phase)
        {
            case TouchPhase.Began:
                _hasMovedMouse = false;
                _prevMousePosition = primaryTouch.screenPosition;
                touchToPanStartedOverUI = SelectionHandler.IsPointerOverUIObject();
                break;
            case TouchPhase.Moved:
                _hasMovedMouse = true;
                break;
        }
    }

    /// <summary>
    /// The player controlled pan command with touches
    /// </summary>
    private void ClickEdgePan(Vector2 pointerPosition)
    {
        // Example on a 1920x1080 screen with a touch at (1800, 540): only the right zone matches,
        // so edgeDelta is (1, −1); the direction from the center is (1, 0), adding (0, −1) gives
        // (1, −2), which normalizes to about (0.45, −0.89).
        Vector2 edgeDelta = GetEdgePositionDelta(pointerPosition);

        // Only ccalculate pan if we are within a valid edge pan 
        if (edgeDelta == Vector2.zero) return;

        // Normalize and get the vector towards the edge
        Vector2 edgePanNormalized = (pointerPosition - CurrentScreenSize * 0.5f).normalized;
        // Get the direction towards the edge, but with 45 degree rotation
        // To make it fit into the world axis where (1,0) is at 45 degrees into world
        edgeDelta += new Vector2(edgePanNormalized.y, -edgePanNormalized.x);

        edgeDelta.Normalize();

        if (edgeDelta.magnitude > Mathf.Epsilon) ONEdgePan?.Invoke();

        // Same zoom-scaled speed as keyboard panning.
        float targetZoomPercent = (targetZoom - minimumHeight) / (maximumHeight * maxZoomMultiplier - minimumHeight);
        float panModifier = Mathf.Lerp(_panSensitivityZoomedIn, _panSensitivityZoomedOut, targetZoomPercent);
        pivot.position = targetPivotPos =
            pivot.position + edgeDelta.ToVector3XZ() * (Time.deltaTime * panModifier);

        // Setting the anchor to the pointer makes the PanCamera call that follows in HandleTouches
        // see no drag this frame, so only the edge pan moves the view.
        _prevMousePosition = pointerPosition;
    }

    /// <summary>
    /// Return -1,0,1 depending on the pointer position relative to the screen edge
    /// </summary>
    private Vector2 GetEdgePositionDelta(Vector2 pointerPosition)
    {
        // Zones add up: a touch in the bottom-left corner matches both left and bottom, giving
        // (−1, 1) + (−1, −1) = (−2, 0).
        Vector2 delta = Vector2.zero;

        if (pointerPosition.x <= CurrentScreenSize.x * edgePanningTapZone) delta += new Vector2(-1, 1);
        if (pointerPosition.x >= CurrentScreenSize.x * (1 - edgePanningTapZone)) delta += new Vector2(1, -1);
        if (pointerPosition.y <= CurrentScreenSize.y * edgePanningTapZone) delta += new Vector2(-1, -1);
        if (pointerPosition.y >= CurrentScreenSize.y * (1 - edgePanningTapZone)) delta += new Vector2(1, 1);

        return delta;
    }

    /// <summary>
    /// Used to correct boundaries of max and min camera bounds, so the world doesn't roll off into space
    /// The other check is done in the pan function
    /// </summary>
    private Vector3 ApplyBoundaryCorrection(Vector3 targetPivotPos)
    {
        // Returns the offset that moves the point back inside the rectangle on x and z, or zero on
        // an axis that is already inside; the parameter shadows the field of the same name.
        Vector3 boundaryCorrection = Vector3.zero;
        if (targetPivotPos.x < minBounds.x)
        {
            boundaryCorrection.x = minBounds.x - targetPivotPos.x;
        }
        else if (targetPivotPos.x > (maxBounds * maxBoundsMultiplier).x)
        {
            boundaryCorrection.x = (maxBounds * maxBoundsMultiplier).x - targetPivotPos.x;
        }

        if (targetPivotPos.z < minBounds.y)
        {
            boundaryCorrection.z = minBounds.y - targetPivotPos.z;
        }
        else if (targetPivotPos.z > (maxBounds * maxBoundsMultiplier).y)
        {
            boundaryCorrection.z = (maxBounds * maxBoundsMultiplier).y - targetPivotPos.z;
        }

        return boundaryCorrection;
    }


    /// Note - this could be tested with higher distance numbers
    private void PinchZoom(Touch primaryTouch, Touch secondaryTouch)
    {
        if (SelectionHandler.Instance.BlockCameraMovementFromTouch || lockCameraZoom) return;
        if (GameController.Instance.CurrentInteractionMode.disableCameraControls) return;

        // Subtracting this frame's delta gives each finger's position on the previous frame, so
        // the ratio reflects only this frame's change in spread.
        float previousTouchDistance = Vector2.Distance(
            primaryTouch.screenPosition - primaryTouch.delta,
            secondaryTouch.screenPosition - secondaryTouch.delta);
        float currentTouchDistance = Vector2.Distance(
            primaryTouch.screenPosition,
            secondaryTouch.screenPosition);

        if (currentTouchDistance <= minPinchDistance) return;

        // The local targetZoom here is an ortho size, not the height field. Example: fingers
        // moving from 200 to 250 pixels apart scale the ortho size by 0.8, zooming in.
        float targetZoom =
            Mathf.Clamp(_camera.orthographicSize * (previousTouchDistance / currentTouchDistance), minOrthoSize,
                maxOrthoSize * maxZoomMultiplier);
        // A smooth time of one frame's duration brings the size close to the target within a few
        // frames; pinchVelocity carries over between calls.
        _camera.orthographicSize =
            Mathf.SmoothDamp(_camera.orthographicSize, targetZoom, ref pinchVelocity, Time.deltaTime);

        _targetOrthoSize = targetZoom;
        // The height field is set to the matching point of the height range, so Update's ortho
        // recompute agrees with the pinch instead of undoing it.
        float ratio = Mathf.InverseLerp(minOrthoSize, maxOrthoSize * maxZoomMultiplier, _targetOrthoSize);
        this.targetZoom = ratio * (maximumHeight * maxZoomMultiplier - minimumHeight) + minimumHeight;

        ONZoom?.Invoke();
    }

    /// <summary>
    /// Middle button pressed: anchors the drag at the mouse and resets the click timer and the
    /// moved flag that PanCameraEnd reads.
    /// </summary>
    private void PanCameraStart(InputAction.CallbackContext context)
    {
        if (!SelectionHandler.Instance || SelectionHandler.Instance.BlockCameraMovementFromTouch || MessageHandler.IsFullscreenBlocked) return;

        _prevMousePosition = ControlsHandler.Instance.GetMousePosition();
        _mouseClick2Time = 0;
        _hasMovedMouse = false;
    }

    /// <summary>
    /// Pan Ended, used to create more visuals when pan is released, like confetti
    /// </summary>
    private void PanCameraEnd(InputAction.CallbackContext context)
    {
        // CameraPanEnded fires before the guard, so listeners are told of every release even when
        // the reset is blocked.
        CameraPanEnded?.Invoke();
        if (!SelectionHandler.Instance || SelectionHandler.Instance.BlockCameraMovementFromTouch || MessageHandler.IsFullscreenBlocked) return;

        // Example: a press and release within 0.3 s without moving resets the zoom; a 0.6 s hold
        // or any movement does not.
        if (_mouseClick2Time < 0.5f && !_hasMovedMouse && playerInputType == PlayerInputType.KeyboardMouse) ResetZoom();
    }

    /// <summary>
    /// Pans the camera while the pan button is held
    /// </summary>
    private void IsPanCameraButtonHeld()
    {
        if (SelectionHandler.Instance.BlockCameraMovementFromTouch) return;
        // super hacky fix for middle mouse scrollwheel clicking
        _mouseClick2Time += Time.deltaTime;
        // Movement is checked before PanCamera updates the anchor, so any drag counts.
        if ((ControlsHandler.Instance.GetMousePosition() - _prevMousePosition).sqrMagnitude >
            Mathf.Epsilon) _hasMovedMouse = true;
        PanCamera(ControlsHandler.Instance.GetMousePosition());
        ONMousePan?.Invoke();
    }

    /// <summary>
    /// Pans the camera when the mouse is at the screen edge
    /// </summary>
    private void PanCameraAtScreenEdge()
    {
        if (!Application.isFocused) return;
        if (MessageHandler.IsFullscreenBlocked) return;
        if (GameController.Instance != null && GameController.Instance.CurrentInteractionMode.disableCameraControls)
            return;
        if (QuantumConsole.Instance != null && QuantumConsole.Instance.IsActive) return;

        Vector2 InputToArrow = Vector2.zero;

        Vector2 mouse = ControlsHandler.Instance.GetMousePosition();
        // Screen.width - 1 is the last pixel column, so with a margin of 2 the right zone is x ≥
        // width − 3; corners combine two diagonals as the keyboard keys do.
        if (mouse.x <= _screenEdgePanError) InputToArrow += new Vector2(-1, 1);
        if (mouse.x >= Screen.width - 1 - _screenEdgePanError) InputToArrow += new Vector2(1, -1);
        if (mouse.y <= _screenEdgePanError) InputToArrow += new Vector2(-1, -1);
        if (mouse.y >= Screen.height - 1 - _screenEdgePanError) InputToArrow += new Vector2(1, 1);
        InputToArrow.Normalize();

        if (InputToArrow.magnitude > Mathf.Epsilon) ONEdgePan?.Invoke();

        float zoomFraction = (targetZoom - minimumHeight) / (maximumHeight * maxZoomMultiplier - minimumHeight);
        float panModifier = Mathf.Lerp(_panSensitivityZoomedIn, _panSensitivityZoomedOut, zoomFraction);
        pivot.position = targetPivotPos = pivot.position + InputToArrow.ToVector3XZ() * (Time.deltaTime * panModifier);
    }


    // Returns where _groundPlane intersects with ray cast between unit and camera
    private Vector3 GetGroundHitPoint(Vector3 refWorldPos)
    {
        // Travels along the stored forward by height / sin(pitch) to reach y = 0 from a point
        // above the plane. Example: at height 20 with a 30° pitch the distance is 20 / 0.5 = 40.
        // The pitch must be above zero for the sine to be nonzero.
        float distFromCamToImpactVertical =
            (1 / Mathf.Sin(Mathf.Deg2Rad * transform.rotation.eulerAngles.x)) * refWorldPos.y;

        return refWorldPos + _zoomForward * distFromCamToImpactVertical;
    }

    /// <summary>
    /// Only the target height resets; Update eases the view back to the start height.
    /// </summary>
    private void ResetZoom()
    {
        targetZoom = _startZ;
    }

    /// <summary>
    /// Changing the setting also re-applies the cursor lock state for the current screen mode.
    /// </summary>
    public static void AllowEdgePanning(bool isAllowed)
    {
        allowEdgePanning = isAllowed;
        SetDefaultCursorLockState();
    }

    public static void AllowScreenShake(bool isAllowed)
    {
        allowScreenShake = isAllowed;
    }

    /// <summary>
    /// Caches the flag and re-applies the cursor lock, which reads Screen.fullScreenMode rather
    /// than this flag.
    /// </summary>
    public static void IsFullScreen(bool fullScreen)
    {
        isFullScreen = fullScreen;
        Debug.Log($"Updated CameraController cached full screen bool with {fullScreen}");
        SetDefaultCursorLockState();
    }

    /// <summary>
    /// Draws the pivot bounds on the ground in red, with white diagonals, while the object is
    /// selected in the editor.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Vector3 v0 = new Vector3(this.minBounds.x, 0, (this.maxBounds * this.maxBoundsMultiplier).y);
        Vector3 v1 = new Vector3((this.maxBounds * this.maxBoundsMultiplier).x, 0, this.minBounds.y);
        Vector3 v2 = new Vector3(this.minBounds.x, 0, this.minBounds.y);
        Vector3 v3 = new Vector3((this.maxBounds * this.maxBoundsMultiplier).x, 0, (this.maxBounds * this.maxBoundsMultiplier).y);

        Gizmos.DrawLine(v0, v3);
        Gizmos.DrawLine(v3, v1);
        Gizmos.DrawLine(v1, v2);
        Gizmos.DrawLine(v2, v0);

        Gizmos.color = Color.white;
        Gizmos.DrawLine(v0, v1);
        Gizmos.DrawLine(v3, v2);
    }

    private void OnDestroy()
    {
        // If the controls handler is already gone there are no subscriptions to remove.
        if (ControlsHandler.Instance == null) return;
        ControlsHandler.Instance.inputActions.UI.MiddleButton.started -= PanCameraStart;
        ControlsHandler.Instance.inputActions.UI.MiddleButton.canceled -= PanCameraEnd;
    }

    /// <summary>
    /// Only used for cursor lock state and visibility
    /// </summary>
    /// <returns>the new lock state relative to full screen mode</returns>
    public static CursorLockMode SetDefaultCursorLockState()
    {
        // Borderless fullscreen and windowed modes free the cursor; exclusive fullscreen and
        // maximized-window modes confine it to the window.
        FullScreenMode screenMode = Screen.fullScreenMode;
        if (screenMode is FullScreenMode.FullScreenWindow or FullScreenMode.Windowed)
        {
            Cursor.lockState = CursorLockMode.None;
            return CursorLockMode.None;
        }

        Cursor.lockState = CursorLockMode.Confined;
        return CursorLockMode.Confined;
    }

    /// <summary>
    /// This is used when we want to ignore camera input when we hover over these rect transforms
    /// </summary>
    public void AddIgnoredRectTransform(RectTransform rectTransform)
    {
        // Duplicates are skipped, so ZoomCamera tests each rect only once.
        if (_ignoredRectTransforms.Contains(rectTransform)) return;
        _ignoredRectTransforms.Add(rectTransform);
    }
}
