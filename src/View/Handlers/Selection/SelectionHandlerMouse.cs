/*
 * Drives mouse-based selection and hover feedback for the selection handler, reading input through
 * ControlsHandler and acting on the shared SelectionHandler found on the same object. Each call to
 * RunAdditionalInputLogic runs the hover pass. That pass works only while nothing is selected and
 * a tile is under the cursor. It resets last frame's highlights, raycasts for an ability building,
 * an animal button and an animal group, and handles the first match in that order. With no match
 * it falls back to a timed tile description popup. The cursor and button queries answer the
 * ISelectionMode contract, so the selection handler can treat mouse and touch the same way.
 */
using Controller;
using Data;
using DG.Tweening;
using Framework;
using Lib;
using Lib.InteractionModes;
using Model;
using Model.Abilities;
using RTLTMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using View.Buildings;
using View.Tiles.Gameplay;
using Random = UnityEngine.Random;

namespace View.Handlers.Selection
{
    public class SelectionHandlerMouse : MonoBehaviour, ISelectionMode
    {
        /// <summary>
        /// Seconds the cursor must stay still before the tile popup appears.
        /// </summary>
        private readonly float _tileHoverTime = 1f;
        /// <summary>
        /// Seconds the tile popup stays up. It bounds the show window in RunGenericTileHover and is
        /// also the delay of the scheduled HideTileHover call.
        /// </summary>
        private readonly float _tileHoverHideTime = 8f;
        private readonly float _timeSinceActionTimer = 3f;

        /// <summary>
        /// Countdown for the tile popup: reset to _tileHoverTime on movement, decremented while the
        /// cursor is still, and may go negative.
        /// </summary>
        private float _hoverTime;
        private SelectionHandler _selectionHandler;
        /// <summary>
        /// The three under-cursor fields keep the previous pass's targets so ClearPrevHighlights
        /// can reset them before they are recast.
        /// </summary>
        private ViewBuilding _buildingUnderCursor;
        private ViewAnimalGroup _animalGroupUnderCursor;
        /// <summary>
        /// Set externally by HoverAnimalButton, but each hover pass that reaches the cast
        /// overwrites it with the button raycast result.
        /// </summary>
        private ViewAnimalGroup _animalGroupFromButtonHover;

        private void Awake()
        {
            _selectionHandler = GetComponent<SelectionHandler>();
        }

        public Vector2 GetCursorPosition()
        {
            return ControlsHandler.Instance.GetMousePosition();
        }

        public bool WasPlaceBuildingButtonPressed()
        {
            return ControlsHandler.Instance.PlaceBuildingButtonClick();
        }

        public bool WasCancelBuildingButtonPressed()
        {
            return ControlsHandler.Instance.CancelButtonDown();
        }

        public bool WasRotateForwardsButtonPressed()
        {
            // The key and the mouse both rotate forwards, while only the mouse rotates backwards.
            return ControlsHandler.Instance.RotateKeyDown() || ControlsHandler.Instance.MouseRotateForward();
        }

        public bool WasRotateBackwardsButtonPressed()
        {
            return ControlsHandler.Instance.MouseRotateBackward();
        }

        public void RunAdditionalInputLogic()
        {
            RunHoverLogic();

            // While a building is selected and the selected ability is a Monorail, its text
            // follows the cursor each call.
            if (_selectionHandler.CurrentlySelectedBuilding)
                if (_selectionHandler.CurrentlySelectedAbility is Monorail monorailAbility)
                    UIHandler.Instance.ShowTextAboveCursor(monorailAbility.GetTextToShow(), "", AnimalType.Undiscovered);
        }

        public GameplayTile GetInitialTileToSpawnBuilding()
        {
            return SelectionHandler.Instance.GetGameplayTile(ControlsHandler.Instance.GetMousePosition());
        }

        /// <summary>
        /// With a mouse the building never leaves its tracked position on its own, so this always
        /// reports false, and UpdateWithCursor always follows the cursor.
        /// </summary>
        public bool UpdatePositionOutOfBounds()
        {
            return false;
        }

        public bool UpdateWithCursor()
        {
            return true;
        }

        private void RunHoverLogic()
        {
            // Hover runs only when no building, ability or animal group is selected and a tile is
            // under the cursor.
            if (_selectionHandler.CurrentlySelectedBuilding == null && _selectionHandler.CurrentlySelectedAbility == null && _selectionHandler.CurrentlySelectedAnimalGroup == null && _selectionHandler.SelectedTile)
            {
                _selectionHandler.TryEnableTileHighlight();
                // Lifts the highlight 0.05 above the tile surface.
                _selectionHandler.TileHighlight.transform.position = _selectionHandler.SelectedTile.GetSurfacePosition().PlusY(0.05f);

                // Except while recording tutorial video, an inactive highlight or a hidden
                // progression canvas clears every popup and ends the pass.
                if(GameController.LoadMode != LoadMode.TutorialVideoRecording)
                    if (!_selectionHandler.TileHighlight.activeInHierarchy || !ProgressionInterfaceHandler.Instance.IsCanvasShown)
                    {
                        HideAllHoverPopups();
                        return;
                    }

                // Must run before the casts below, because it uses the previous pass's targets to
                // reset their tint to white.
                ClearPrevHighlights();

                _animalGroupUnderCursor = TryGetAnimalGroupUnderCursor();
                _buildingUnderCursor = TryGetBuildingUnderCursor();
                _animalGroupFromButtonHover = TryGetAnimalButtonUnderCursor();

                // Priority runs ability building, then animal button, then world animal group,
                // then plain tile. Each earlier match returns before the later ones run.
                if (_buildingUnderCursor && _buildingUnderCursor.IsAbilityBuilding(out AbilityBuilding ab))
                {
                    RunAbilityBuildingHover(ab);
                    return;
                }

                if (UIHandler.Instance.CurrentAbilityHover)
                {
                    UIHandler.Instance.HideCurrentAbilityHover();
                }

                if (_animalGroupFromButtonHover)
                {
                    PreviewHandler.Instance.ClearAnimalGroupTiles();
                    ButtonHoverTerritory(_animalGroupFromButtonHover);
                    return;
                }


                if (_animalGroupUnderCursor)
                {
                    RunAnimalGroupHover(_animalGroupUnderCursor);
                    return;
                }

                // No animal target this pass, so any animal panel and territory preview left from
                // earlier passes is removed before the tile hover.
                if (UIHandler.Instance.CurrentAnimalGroupPanel)
                {
                    UIHandler.Instance.HideCurrentAnimalGroupHover();
                }
                PreviewHandler.Instance.ClearAnimalGroupTiles();
                
                RunGenericTileHover();
            }
        }
        

        private void RunGenericTileHover()
        {
            // A still cursor means it moved less than 1 pixel since PrevCursorPos and no pan key
            // is held. Anything else restarts the countdown.
            if (Vector2.Distance(ControlsHandler.Instance.GetMousePosition(), _selectionHandler.PrevCursorPos) < 1 && !ControlsHandler.Instance.AnyPanKeyHeld())
            {
                _hoverTime -= Time.deltaTime;
            }
            else
            {
                _hoverTime = _tileHoverTime;
            }

            // The popup shows while _hoverTime is in (-8, 0). Example: after 1 s still it hits 0
            // and the popup shows, and at 9 s it passes -8 and showing stops. Default interaction
            // mode, a pointer not over UI, and no ability hover or animal group are also required.
            if (_hoverTime < 0 && _hoverTime > -_tileHoverHideTime
                               && GameController.Instance.CurrentInteractionMode is DefaultInteractionMode
                               && !SelectionHandler.IsPointerOverUIObject()
                               && !UIHandler.Instance.CurrentAbilityHover && !_animalGroupUnderCursor)
            {
                
                ShowTileHover();
                // Schedules a single hide per showing, since ShowTileHover is called every frame
                // inside the window.
                if (!IsInvoking(nameof(HideTileHover)))
                {
                    Invoke(nameof(HideTileHover), _tileHoverHideTime);
                }
                
                
            }
            else if (Vector2.Distance(ControlsHandler.Instance.GetMousePosition(), _selectionHandler.PrevCursorPos) > 1 || ControlsHandler.Instance.AnyPanKeyHeld())
            {
                // hide hover popup when hovering over a tile and the cursor has moved but we are still in line of sight
                if (!UIHandler.Instance.hoverPopup.IsHidden && SelectionHandler.IsBuildingPlacementAllowed())
                {
                    UIHandler.Instance.hoverPopup.Hide();
                    // Restarting the countdown and cancelling the pending hide keeps a later still
                    // period from inheriting the old timer.
                    _hoverTime = _tileHoverTime;
                    if (IsInvoking(nameof(HideTileHover)))
                    {
                        CancelInvoke(nameof(HideTileHover));
                    }
                }
            }
        }

        private void ClearPrevHighlights()
        {
            // Resets last pass's animal group and building tint to white so only the current
            // target stays highlighted.
            if (_animalGroupUnderCursor)
            {
                _selectionHandler.HighlightAnimalGroup(_animalGroupUnderCursor, Color.white);
            }

            if (_buildingUnderCursor)
            {
                _selectionHandler.HighlightBuilding(_buildingUnderCursor, Color.white);
            }
        }

        /// <summary>
        /// Hides the tile popup, the ability hover and the animal group panel, each only if
        /// present.
        /// </summary>
        private void HideAllHoverPopups()
        {
            HideTileHover();

            if (UIHandler.Instance.CurrentAbilityHover)
            {
                UIHandler.Instance.HideCurrentAbilityHover();
            }

            if (UIHandler.Instance.CurrentAnimalGroupPanel)
            {
                UIHandler.Instance.HideCurrentAnimalGroupHover();
            }
        }

        private void ShowTileHover()
        {
            Type type = _selectionHandler.SelectedTile.type;
            GameplayTile tile = _selectionHandler.SelectedTile;
            // Anchors the popup at a world offset of (0.33, 0.75, 0) from the tile surface,
            // converted to screen space with the main camera.
            Vector3 hoverPosition = Camera.main.WorldToScreenPoint(tile.GetSurfacePosition() + new Vector3(0.33f, 0.75f, 0f));
            // Builds the lookup key "Type.<name>.Name" from the tile type's string form, and
            // passes the type and tile for the rest of the text.
            string description = StringsController.Instance.GetTypeHoverString(string.Format("Type.{0}.Name", TypeExtensions.GetTypeForString(type)), type, tile);

            Sprite icon = ScriptableObjectSingleton<UiPrefabObjectsHolder>.Instance.GetSpriteForType(type);

            UIHandler.Instance.hoverPopup.ShowAtPosition(hoverPosition, description, icon);
        }

        private ViewBuilding TryGetBuildingUnderCursor()
        {
            // An ability building hit by the raycast wins, and otherwise the building standing on
            // the tile under the cursor is used.
            var ab = _selectionHandler.AbilityBuildingCast(ControlsHandler.Instance.GetMousePosition());
            if (ab)
            {
                return ab;

            }

            if (_selectionHandler.SelectedTile && _selectionHandler.SelectedTile.Building)
            {
                return _selectionHandler.SelectedTile.Building;
            }

            return null;
        }

        private ViewAnimalGroup TryGetAnimalGroupUnderCursor()
        {
            var ag = _selectionHandler.AnimalGroupCast(ControlsHandler.Instance.GetMousePosition());
            if (ag)
                return ag;

            return null;
        }

        private ViewAnimalGroup TryGetAnimalButtonUnderCursor()
        {
            ViewAnimalGroup ag = _selectionHandler.AnimalButtonCast(ControlsHandler.Instance.GetMousePosition());
            if (ag)
                return ag;

            return null;
        }

        private void RunAbilityBuildingHover(AbilityBuilding abilityBuilding)
        {
            // Selectability and default interaction mode gate the highlight and hover, while
            // CanUse separately gates the click.
            if (!abilityBuilding.CanSelect()) return;

            if (!(GameController.Instance.CurrentInteractionMode is DefaultInteractionMode)) return;
            _selectionHandler.HighlightBuilding(abilityBuilding.GetComponent<ViewBuilding>(), Color.green);
            // Creates the hover only once, while none is shown.
            if (UIHandler.Instance.CurrentAbilityHover == null)
            {
                abilityBuilding.CreateHover();
            }

            if (!abilityBuilding.CanUse()) return;

            if (WasPlaceBuildingButtonPressed())
            {
                // The building reacts first, then its hover closes, then an ability built from its
                // ability type and view building becomes the current selection.
                abilityBuilding.OnPress();
                UIHandler.Instance.HideCurrentAbilityHover();
                SelectionHandler.Instance.SelectAbility(AbilityFactory.CreateAbility(abilityBuilding.ability, abilityBuilding.GetComponent<ViewBuilding>()));
            }
        }
        private void RunAnimalGroupHover(ViewAnimalGroup animalGroup)
        {
            if (!(GameController.Instance.CurrentInteractionMode is DefaultInteractionMode)) return;

            SelectionHandler.Instance.HighlightAnimalGroup(animalGroup, Color.green);
            // The first hover opens the panel, and later passes only refresh it when its data is
            // dirty.
            if (UIHandler.Instance.CurrentAnimalGroupPanel == null)
            {
                animalGroup.HoverOver();
            }
            else
            {
                animalGroup.UpdateIfDirty();
            }
            

            // A click selects the group unless the pointer is over UI.
            if (WasPlaceBuildingButtonPressed() && !SelectionHandler.Instance.IsOverUI(ControlsHandler.Instance.GetMousePosition()))
            {
                SelectionHandler.Instance.SelectAnimalGroup(animalGroup);
            }
        }

        private void ButtonHoverTerritory(ViewAnimalGroup animalGroup)
        {
            if (!(GameController.Instance.CurrentInteractionMode is DefaultInteractionMode)) return;

            PreviewHandler.Instance.ShowAnimalGroupTerritory(animalGroup);
        }

        public void HoverAnimalButton(ViewAnimalGroup animalGroup)
        {
            _animalGroupFromButtonHover = animalGroup;
        }

        /// <summary>
        /// Called directly and also by the Invoke scheduled in RunGenericTileHover, so it only
        /// hides a popup that is still visible.
        /// </summary>
        private void HideTileHover()
        {
            if (!UIHandler.Instance.hoverPopup.IsHidden)
            {
                UIHandler.Instance.hoverPopup.Hide();
            }
        }
    }
}
