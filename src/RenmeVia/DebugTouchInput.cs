/*
 * Adds a touch section to the DebugOnGui overlay that lists the phases and screen positions of
 * active Enhanced Touch touches. Start subscribes to the secondary touch contact's start and
 * cancel events, which set and clear a flag. OnDestroy removes those handlers from whichever
 * ControlsHandler instance exists at that time. Update keeps retrying the handler lookup, so the
 * overlay drops its missing-handler notice once one appears.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using View.Handlers;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace RenmeVia;

public class DebugTouchInput : DebugOnGui
{
    bool primaryFingerIsPressed;
    Vector2 primaryFingerPosition;

    bool secondaryFingerIsPressed;
    Vector2 secondaryFingerPosition;

    float primarySecondaryDistance;
    bool secondaryStarted;

    private Vector2 mousePosition;
    ControlsHandler controlsHandlerInstance;

    void Start()
    {
        if ((controlsHandlerInstance = ControlsHandler.Instance) == null)
            return;

        controlsHandlerInstance.inputActions.UI.SecondaryTouchContact.started += OnSecondaryStarted;
        controlsHandlerInstance.inputActions.UI.SecondaryTouchContact.canceled += OnSecondaryCanceled;
    }

    private void Update()
    { 
        // Only the cached reference is refreshed here; the event subscriptions are made solely in
        // Start.
        if (controlsHandlerInstance == null)
            controlsHandlerInstance = ControlsHandler.Instance;
    }

    protected override void DrawDebugInfo()
    {
        base.DrawDebugInfo();

        DrawHeading("Touch Info");

        if (controlsHandlerInstance == null)
        {
            DrawHeading("No Controls Handler Instance");
            return;
        }

        // Touch.activeTouches is read only while Enhanced Touch support is enabled; otherwise the
        // section ends after its heading.
        if (!EnhancedTouchSupport.enabled)
            return;

        var touches = Touch.activeTouches;

        if (touches.Count == 0)
            DrawProperty("Touches : ", "None");

        // With exactly one touch, its phase and position are shown; with two or more, only the
        // next branch runs and shows the second touch.
        if (touches.Count == 1)
        {
            var firstTouch = touches[0];

            var firstTouchPhase = firstTouch.phase;
            var firstTouchPosition = firstTouch.screenPosition;
            DrawProperty("Touch 1 Phase", $"{firstTouchPhase}");
            DrawProperty("Touch 1 Position", $"{firstTouchPosition}");
        }

        if (touches.Count > 1)
        {
            var firstTouch = touches[1];

            var secondTouchPhase = firstTouch.phase;
            var secondTouchPosition = firstTouch.screenPosition;
            DrawProperty("Touch 2 Phase", $"{secondTouchPhase}");
            DrawProperty("Touch 2 Position", $"{secondTouchPosition}");
            // The difference is the first position minus the second, e.g. (300,200) - (100,50)
            // gives (200,150).
            DrawProperty("Difference", (touches[0].screenPosition - secondTouchPosition).ToString());
        }


    }

    void OnSecondaryCanceled(InputAction.CallbackContext obj)
    {
        secondaryStarted = false;
    }

    void OnSecondaryStarted(InputAction.CallbackContext obj)
    {
        secondaryStarted = true;
    }


    private void OnDestroy()
    {
        // The instance is looked up again so the handlers are removed from the current
        // ControlsHandler rather than from a stale cached one.
        if ((controlsHandlerInstance = ControlsHandler.Instance) == null)
            return;

        controlsHandlerInstance.inputActions.UI.SecondaryTouchContact.started -= OnSecondaryStarted;
        controlsHandlerInstance.inputActions.UI.SecondaryTouchContact.canceled -= OnSecondaryCanceled;
    }
}
