/*
 * Adapts the shared SelectionHandler to touch input. It has no button polling: every Was…Pressed
 * query returns false. Placement, cancelling, rotation and movement instead go through public
 * methods. Each frame it checks the selected tile, tinting the carried building red when none is
 * under it. Whether the building follows the pointer depends on the drag flag set through
 * DragBuilding.
 */
using Controller;
using Controller.Map;
using Lib.InteractionModes;
using Model;
using Model.Buildings;
using UnityEngine;
using Utils;
using View.Handlers;
using View.Tiles.Gameplay;

namespace View.Handlers.Selection
{
    public class SelectionHandlerTouch : MonoSingleton<SelectionHandlerTouch>, ISelectionMode
    {
        private SelectionHandler _selectionHandler;
        private bool _cancelButtonPressedThisFrame;
        private bool _dragWithTouch;
        private Vector2 lastCursorPosition;

        public bool DragWithTouch => _dragWithTouch;

        public override void Awake()
        {
            base.Awake();
            _selectionHandler = GetComponent<SelectionHandler>();
            // Touch has no hover, so the tile highlight starts hidden.
            _selectionHandler.TileHighlight.SetActive(false);
        }

        public Vector2 GetCursorPosition()
        {
            // Uses the touch pointer position with its initial offset applied, rather than a raw
            // touch point.
            return TouchPlacementHandler.Instance.PointerPositionInitialOffset;
        }

        public bool WasPlaceBuildingButtonPressed()
        {
            return false;
        }

        public bool WasCancelBuildingButtonPressed()
        {
            return false;
        }

        public bool WasRotateForwardsButtonPressed()
        {
            return false;
        }

        public bool WasRotateBackwardsButtonPressed()
        {
            return false;
        }

        private void Update()
        {
            ValidateSelectedTile();
        }

        public void RunAdditionalInputLogic()
        {
        }

        private void ValidateSelectedTile()
        {
            // With no tile under the building, its effect previews are hidden and it is tinted red
            // to show it cannot be placed.
            if (_selectionHandler.SelectedTile == null)
            {
                PreviewHandler.Instance.HideEffectPreviews(_selectionHandler.CurrentlySelectedBuilding, false);
                PreviewHandler.Instance.ChangeBuildingRendererColors(Color.red, _selectionHandler.CurrentlySelectedBuilding);
            }
        }


        public GameplayTile GetInitialTileToSpawnBuilding()
        {
            // Spawns at the tile under the screen centre. On a 1920×1080 screen that is (960,
            // 540).
            return _selectionHandler.GetGameplayTile(new Vector2(Screen.width / 2f, Screen.height / 2f));
        }

        /// <summary>
        /// Reports out of bounds exactly when no tile is under the building.
        /// </summary>
        public bool UpdatePositionOutOfBounds()
        {
            return _selectionHandler.SelectedTile == null;
        }

        public bool UpdateWithCursor()
        {
            // The building follows the pointer only while a drag is active.
            return _dragWithTouch;
        }

        public void DragBuilding(bool drag)
        {
            _dragWithTouch = drag;
        }

        public void Place()
        {
            // Placement requires three things in order: the interaction mode allows placement, a
            // building is selected, and the current tile allows it. Otherwise the call does
            // nothing.
            if (GameController.Instance.CurrentInteractionMode.DisableBuildingPlacement) return;
            if (_selectionHandler.CurrentlySelectedBuilding == null) return;
            if (!_selectionHandler.BuildingAllowedOnTile) return;

            _selectionHandler.PlaceCurrentBuilding();
        }

        public void CancelBuilding()
        {
            _selectionHandler.DeselectCurrentBuilding();
        }

        public void CancelAbility()
        {
            _selectionHandler.DeselectCurrentAbility(true);
        }

        public void PressRotateForwardButton()
        {
            _selectionHandler.RotateCurrentBuilding(RotateBuildingDirection.Forward);
        }

        public void PressRotateBackwardsButton()
        {
            _selectionHandler.RotateCurrentBuilding(RotateBuildingDirection.Backward);
        }

        public void MoveBuildingTo(Vector2 moveToPosition)
        {
            // Looks up the tile at the given screen position, moves the building there, then
            // refreshes colours and highlights to match the new tile.
            var tile = _selectionHandler.GetGameplayTile(moveToPosition);
            _selectionHandler.UpdateBuildingPosition(tile);
            _selectionHandler.UpdateBuildingColoursAndHighlights();
        }

        public void MoveAbilityTo(Vector2 moveToPosition)
        {
            _selectionHandler.UpdateAbilityPosition(moveToPosition);
        }
    }
}
