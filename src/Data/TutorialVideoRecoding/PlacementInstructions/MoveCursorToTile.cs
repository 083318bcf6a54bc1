/*
 * Placement step that glides the on-screen fake cursor to a map tile over duration seconds and
 * sets the Input System mouse position to that tile at once. Unlike ClickAtTile it neither warps
 * the system cursor nor clicks.
 */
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
    public class MoveCursorToTile : PlacementInstruction
    {
        [OdinSerialize] private Vector2 _offset;
        [SerializeField] private float duration = 0.5f;
        private Mouse _mouse;

        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            _mouse = Mouse.current;
            _mouse.MakeCurrent();
            
            Vector3 tilePos = Camera.main.WorldToScreenPoint(
                                  MonoSingleton<MapController>.Instance.GetGameplayTile(coords)
                                      .GetSurfacePosition()) + _offset.ToVector3();
            FakeCursor.Instance.ShowCursor();
            FakeCursor.Instance.MoveCursor(tilePos, duration);
            // The device position jumps to the target immediately, while the fake cursor is still
            // travelling.
            InputState.Change(_mouse.position, tilePos, InputUpdateType.None);
        }
    }
}
