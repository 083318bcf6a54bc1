/*
 * Handles touch-specific building placement each LateUpdate in three steps: starting or ending a
 * drag of the selected building or ability target, reading Enhanced Touch taps, and spawning a
 * building once a drag started through StartCheckingForDragUpPlacement moves far enough up the
 * screen. A drag begins when the press lands within tapCheckRange pixels of the selected object's
 * screen position or on a draggable collider under it. initialOffset keeps the gap between finger
 * and object, so PointerPositionInitialOffset follows the finger without a jump. Single taps snap
 * the selected building or ability reticle to the tap, select usable ability buildings and set
 * monorail targets, while a second finger or a release ends the drag. SelectionHandlerTouch does
 * the actual moving and dragging.
 */
using Controller;
using Lib.InteractionModes;
using Menus;
using Model;
using Model.Abilities;
using UnityEngine;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.UI;
using View.Buildings;
using View.Handlers.Selection;
using View.Tiles;
using View.Tiles.Gameplay;
using Utils;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace View.Handlers
{
    public class TouchPlacementHandler : MonoSingleton<TouchPlacementHandler>
    {
        private SelectionHandler selectionHandler;
        private SelectionHandlerTouch selectionHandlerTouch;
        private ControlsHandler controllsHandler;

        /// <summary>
        /// True while a building or an ability is selected.
        /// </summary>
        public bool IsTouchPlacementActive => CurrentBuildingActive();
        public bool TouchPlacementDragDown => touchPlacementDragDown;
        private bool touchPlacementDragDown;

        private bool powerValid;
        private bool checkForDragUpPlacement = false;
        /// <summary>
        /// Only y is read: a screen-space height in pixels that the pointer must reach before a
        /// drag-up spawns the building.
        /// </summary>
        private Vector2 dragUpToPlaceDistanceThreshold = new Vector2(0, 300f);
        private bool spawnDraggedBuildingOnHandle = true;
        private Type buildingTypeToPlaceFromDragUp;
        /// <summary>
        /// Screen-pixel radius around the selected object within which a press starts a drag.
        /// </summary>
        public float tapCheckRange = 150f;
        /// <summary>
        /// Pointer plus initialOffset, which is the screen point where the dragged object should
        /// sit so the grab point stays under the finger.
        /// </summary>
        public Vector2 PointerPositionInitialOffset => ControlsHandler.Instance.GetMousePosition() + initialOffset;
        Vector2 initialOffset = Vector2.zero;
        /// <summary>
        /// Recorded when a touch begins and read when the same touch becomes a tap, so a tap that
        /// started on UI does not move the building.
        /// </summary>
        private bool touchTapStartedOverUI;

        /// <summary>
        /// Single-slot buffer for RaycastNonAlloc; it is reused across calls and never cleared.
        /// </summary>
        private RaycastHit[] raycastHits = new RaycastHit[1];

        private void Start()
        {
            controllsHandler = ControlsHandler.Instance;
            selectionHandler = SelectionHandler.Instance;
            selectionHandlerTouch = SelectionHandler.Instance.GetComponent<SelectionHandlerTouch>();
        }
        private void LateUpdate()
        {

            CheckDragToMove();

            HandleAdditionalTouchInput();
            CheckDragUpPlacement();
        }
        /// <summary>
        /// Starts a drag on the frame the press happens, and ends it on release or when
        /// ControlsHandler reports no input.
        /// </summary>
        private void CheckDragToMove()
        {
            if (controllsHandler.PrimaryPointerWasPressedThisFrame())
            {
                if (!BlockTapToMove())
                {
                    Vector2 pointerVector = controllsHandler.GetMousePosition();

                    Vector3 selectedBuildingPoint = Vector3.zero;

                    bool isBuildingSelected = false;

                    if(SelectionHandler.Instance.CurrentlySelectedBuilding != null)
                    {
                        selectedBuildingPoint = SelectionHandler.Instance.CurrentlySelectedBuilding.transform.position;
                        isBuildingSelected = true;
                    }
                    else if(SelectionHandler.Instance.CurrentlySelectedAbility != null && SelectionHandler.Instance.SelectedTile != null)
                    {
                        selectedBuildingPoint= SelectionHandler.Instance.SelectedTile.transform.position;
                        isBuildingSelected = true;
                    }

                    if(isBuildingSelected)
                    {
                        Vector3 selectedScreenPoint = CameraController.Instance.MainCamera.WorldToScreenPoint(selectedBuildingPoint);
                        // Offset from finger to object in screen pixels. Example: object at (500,
                        // 400) and press at (560, 420) give an offset of (-60, -20) and a distance
                        // of about 63, inside the default 150, so the drag starts and pointer plus
                        // offset keeps returning the object's own screen point.
                        Vector2 buildingOffset = (Vector2)selectedScreenPoint - pointerVector;

                        //if the first touch is within range of the tapped building, move the building, else do nothing
                        if ((Vector2.Distance(selectedScreenPoint, pointerVector) < tapCheckRange) || IsHittingDraggable(pointerVector))
                        {
                            initialOffset = buildingOffset;
                            selectionHandlerTouch.DragBuilding(true);
                        }
                    }
                    else
                    {
                        // Reached only with an ability selected but no selected tile, because
                        // BlockTapToMove already stops presses when nothing is selected.
                        Debug.LogError("Unable to drag to move, no selected tile or builing");
                    }
                }
            }

            // Release and lost input both end the drag and clear the offset, so the next drag or
            // drag-up spawn starts from zero.
            if (controllsHandler.PrimaryPointerWasReleasedThisFrame())
            {
                selectionHandlerTouch.DragBuilding(false);
                initialOffset = Vector2.zero;
            }
            if (controllsHandler.CheckForNoInput())
            {
                selectionHandlerTouch.DragBuilding(false);
                initialOffset = Vector2.zero;
            }
        }

        /// <summary>
        /// Casts up to 1000 units on the Draggable layer and accepts only a collider whose direct
        /// parent is the selected building. The hit count is checked because slot 0 still holds the
        /// collider from an earlier call when this cast hits nothing.
        /// </summary>
        bool IsHittingDraggable(Vector2 screenPosition)
        {
            var hit = Physics.RaycastNonAlloc(CameraController.Instance.MainCamera.ScreenPointToRay(screenPosition), raycastHits, 1000f, (int)LayerMasks.Draggable);

            var collider = raycastHits[0].collider;

            if (selectionHandler.CurrentlySelectedBuilding != null && collider != null && hit > 0 && collider.gameObject.transform.parent == selectionHandler.CurrentlySelectedBuilding.transform)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Presses are ignored over UI, while the pause menu or info popup is open, or when nothing
        /// is selected.
        /// </summary>
        private bool BlockTapToMove()
        {
            if (SelectionHandler.IsPointerOverUIObject() || PauseMenu.Instance.IsShown || !UIHandler.Instance.infoPopup.uiTweener.IsHidden || !CurrentBuildingActive())
            {
                return true;
            }
            return false;
        }
        
        private bool CurrentBuildingActive()
        {
            return SelectionHandler.Instance != null && (SelectionHandler.Instance.CurrentlySelectedBuilding != null || SelectionHandler.Instance.CurrentlySelectedAbility != null);
        }
        
        /// <summary>
        /// While the pointer is down, once its screen y reaches 300 pixels the pending type is
        /// spawned as a new building and dragged with zero offset, so it sits right under the
        /// finger. Resetting the type to None means one spawn per StartCheckingForDragUpPlacement
        /// call, and a pointer up ends the checking.
        /// </summary>
        private void CheckDragUpPlacement()
        {
            if(!checkForDragUpPlacement) return;
            
            if (controllsHandler.PointerUpThisFrame())
            {
                selectionHandlerTouch.DragBuilding(false);
                checkForDragUpPlacement = false;
            }

            if (controllsHandler.IsPrimaryPointerDown())
            {
                Vector2 pointer = ControlsHandler.Instance.GetMousePosition();
                //prevents loading of building if touch is not captured
                if (pointer == Vector2.zero)
                {
                    return;
                }

                if (pointer.y >= dragUpToPlaceDistanceThreshold.y)
                {
                    if (buildingTypeToPlaceFromDragUp != Type.None)
                    {
                        //create new building and apply dragging logic to it
                        selectionHandler.CreateNewBuilding(buildingTypeToPlaceFromDragUp, true);
                        buildingTypeToPlaceFromDragUp = Type.None;
                        selectionHandlerTouch.DragBuilding(true);
                        initialOffset = Vector2.zero;
                    }
                }
            }
        }
        
        /// <summary>
        /// Works only in the default mode: a tap on an ability building that can be selected and
        /// used selects a new ability created for it, switches to touch placement mode and shows
        /// its label.
        /// </summary>
        private void CheckIfActivatableBuildingUnderTap(Vector2 screenPosition)
        {            
            if (GameController.Instance.CurrentInteractionMode is DefaultInteractionMode)
            {
                var hitBuilding = SelectionHandler.Instance.AbilityBuildingCast(screenPosition);
                if(hitBuilding == null)
                {
                    return;
                }
                if(hitBuilding.TryGetComponent<AbilityBuilding>(out var building))
                {
                    if(building.CanSelect() && building.CanUse())
                    {
                        SelectionHandler.Instance.SelectAbility(AbilityFactory.CreateAbility(building.ability, building.GetComponent<ViewBuilding>()));
                        GameController.Instance.ChangeInteractionMode<TouchPlaceBuildingInteractionMode>();

                        TouchUIHandler.Instance.ShowAbilityLabel(hitBuilding, building.ability);
                    }
                }
            }
        }

        /// <summary>
        /// In touch placement mode with a monorail selecting its building, a tap on a tile that
        /// holds a building makes it the target and fires the ability at once.
        /// </summary>
        private void RunMonorailAbilityTapListener(Vector2 screenPosition)
        {
            if(GameController.Instance.CurrentInteractionMode is TouchPlaceBuildingInteractionMode)
            {
                Monorail monorail = SelectionHandler.Instance.CurrentlySelectedAbility as Monorail;
                if(monorail != null && monorail.InteractionMode == Monorail.Mode.SelectingBuilding)
                {
                    GameplayTile targetTile = SelectionHandler.Instance.GetGameplayTile(screenPosition);
                    if(targetTile && targetTile.Building)
                    {
                        monorail.UpdateTargetTile(targetTile);
                        monorail.ActivateAbility();
                    }
                }
            }
        }

        /// <summary>
        /// Public entry that turns on CheckDragUpPlacement for the given building type.
        /// </summary>
        public void StartCheckingForDragUpPlacement(Type buildingType)
        {
            checkForDragUpPlacement = true;
            buildingTypeToPlaceFromDragUp = buildingType;
        }

        /// <summary>
        /// Does nothing unless Enhanced Touch is on. A single touch records at its start whether it
        /// began over UI; when it becomes a tap, the building or reticle snaps to it unless it
        /// began over UI. Ability-building selection and monorail targeting then run on
        /// ControlsHandler's pointer position. Any second touch ends a building drag.
        /// </summary>
        private void HandleAdditionalTouchInput()
        {
            if (!EnhancedTouchSupport.enabled)
            {
                return;
            }

            ReadOnlyArray<Touch> touches = Touch.activeTouches;
            
            if (touches.Count == 0)
            {
                return;
            }

            if (touches.Count == 1)
            {
                {
                    Touch touch = touches[0];
                    if (touch.began)
                    {
                        touchTapStartedOverUI = SelectionHandler.IsPointerOverUIObject();
                    }
                    Vector2 position = touch.screenPosition;

                    if (touch.isTap)
                    {
                        if (!touchTapStartedOverUI)
                        {
                            MovePositionTo(position);
                        }
                        
                        // This can switch to touch placement mode, and the monorail listener below
                        // then runs for the same tap in that new mode.
                        CheckIfActivatableBuildingUnderTap(ControlsHandler.Instance.GetMousePosition());
                        RunMonorailAbilityTapListener(ControlsHandler.Instance.GetMousePosition());
                    }
                }
            }

            if (touches.Count > 1)
            {
                selectionHandlerTouch.DragBuilding(false);
            }
        }

        /// <summary>
        /// Moves a selected building to the input point
        /// </summary>
        /// <param name="newPosition">Position to move to</param>
        private void MovePositionTo(Vector2 newPosition)
        {   
            // A building moves only when the pointer is off UI and placement is not disabled; an
            // ability reticle moves whenever a tile is selected, without those checks.
            if(AllowSnapToMove() && selectionHandler.CurrentlySelectedBuilding != null)
            {
                selectionHandlerTouch.MoveBuildingTo(newPosition);
                selectionHandler.OverrideCurrentlySelectedTile(newPosition);
            }
            else if(SelectionHandler.Instance.CurrentlySelectedAbility != null && SelectionHandler.Instance.SelectedTile != null)
            {
                //Monorail Targeting Reticle (mouse selection is updated outside this function)
                selectionHandlerTouch.MoveAbilityTo(newPosition);
            }
        }

        private bool AllowSnapToMove()
        {
            return !SelectionHandler.IsPointerOverUIObject() && !GameController.Instance.CurrentInteractionMode.DisableBuildingPlacement;
        }
    }
}
