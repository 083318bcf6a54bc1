/*
 * Placement step that moves the real mouse onto a map tile and clicks it. Execute finds the tile's
 * surface point on screen, adds an offset, warps the cursor there and writes the position into the
 * Input System. A coroutine then clicks a hundredth of a second later.
 */
using System.Collections;
using Controller.Map;
using Framework;
using Global;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Utils;
using View.Handlers;
using View.Handlers.Selection;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    public class ClickAtTile : PlacementInstruction
    {
        [OdinSerialize] private Vector2 _offset;
        private Mouse _mouse;
        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            _mouse = Mouse.current;
            _mouse.MakeCurrent();
            // Screen position of the tile surface plus _offset, so the offset shifts the click in
            // screen space.
            Vector3 tilePos = Camera.main.WorldToScreenPoint(MonoSingleton<MapController>.Instance.GetGameplayTile(coords).GetSurfacePosition()) + _offset.ToVector3();

            if (MonoSingleton<SelectionHandler>.Instance)
            {
                MonoSingleton<SelectionHandler>.Instance.DebugSelectTileAt(coords);
            }
            
            _mouse.WarpCursorPosition(tilePos);
            // Also writes the position into the Input System mouse state directly, not only
            // through the cursor warp.
            InputState.Change(_mouse.position, tilePos, InputUpdateType.None);

            ShowClickAt(tilePos);
            CoroutineUtils.StartCoroutine(ClickMouse());
        }
        
        IEnumerator ClickMouse()
        {
            // WaitForSeconds uses scaled time, so after a SetTimeScale step of 0 the click waits
            // until the scale rises.
            yield return new WaitForSeconds(0.01f);
            if (MonoSingleton<ControlsHandler>.Instance)
            {
                MonoSingleton<ControlsHandler>.Instance.DebugLeftMouseClick();
            }
            else
            {
                // Without ControlsHandler this queues a press and then a release. The position is
                // copied into both because each queued state replaces the whole mouse state, which
                // would otherwise put the pointer at zero.
                MouseState[] mouseDown = { default, default };
                mouseDown[0] = mouseDown[0].WithButton(MouseButton.Left);
                mouseDown[1] = mouseDown[1].WithButton(MouseButton.Left, false);
                var cursorPosition = _mouse.position.ReadValue();
                mouseDown[0].position = cursorPosition;
                mouseDown[1].position = cursorPosition;
                InputSystem.QueueStateEvent(_mouse, mouseDown[0]);
                InputSystem.QueueStateEvent(_mouse, mouseDown[1]);
            }
        }
    }
}
