/*
 * Tracks which map tile is under the pointer each frame and sends input to the item currently
 * being placed or aimed: a building preview, an ability, a power or an animal group. Update gets
 * the cursor position from the active ISelectionMode component and raycasts it to a tile. A frame
 * is marked dirty when that tile changes or _forceDirty is set. Only the first non-empty
 * selection, in that order, gets position, highlight, cancel and placement handling. The Select,
 * Create and Deselect methods clear some or all of the other selections first and raise the public
 * Action fields. The remaining helpers raycast physics layers or the UI canvas to find what lies
 * under a screen position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Lib.Debug;
using DebugUtils = Lib.Debug.DebugUtils;
using Lib.Powers;
using Menus;
using Model;
using Model.Abilities;
using Model.Buildings.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using View.Buildings;
using View.Buildings.Interfaces;
using View.Buildings.Tier1;
using View.Tiles.Gameplay;
using View.UiHelpers.AnimalInterface;
using Power = Lib.Powers.Power;
using Type = Model.Type;

namespace View.Handlers.Selection
{
    public class SelectionHandler : MonoSingleton<SelectionHandler>
    {
        /// <summary>
        /// Raised at the end of CreateNewBuilding with the newly instantiated preview building,
        /// after its first position and highlights are set.
        /// </summary>
        public Action<ViewBuilding> NewBuildingCreated;
        /// <summary>
        /// Raised by every call to DeselectCurrentBuilding, even one made when no building was
        /// selected.
        /// </summary>
        public Action BuildingDeselect;
        /// <summary>
        /// Raised by every call to DeselectCurrentPower, whether or not a power was selected.
        /// </summary>
        public Action PowerSelectionComplete;
        public Action<Power> NewPowerSelected;
        public Action<Ability> AbilitySelected;

        private enum SelectionMode
        {
            Mouse,
            Touch
        }

        /// <summary>
        /// The cast to SelectionHandlerTouch only runs when IsInTouchMode is true, because
        /// &amp;&amp; short-circuits.
        /// </summary>
        public bool BlockCameraMovementFromTouch => IsInTouchMode && ((SelectionHandlerTouch) _selectionModeBehaviour).DragWithTouch;

        [SerializeField] private GameObject tileHighlight;
        public GameObject TileHighlight => tileHighlight;
        private ViewBuilding _currentlySelectedBuilding;
        public ViewBuilding CurrentlySelectedBuilding => _currentlySelectedBuilding;
        /// <summary>
        /// Uses Unity's implicit bool conversion, so this is false for a null reference and for a
        /// building whose GameObject has been destroyed.
        /// </summary>
        public bool HasCurrentlySelectedBuilding => _currentlySelectedBuilding;
        private Power _currentlySelectedPower;
        public Power CurrentlySelectedPower => _currentlySelectedPower;
        private Ability _currentlySelectedAbility;
        public Ability CurrentlySelectedAbility => _currentlySelectedAbility;
        private ViewAnimalGroup _currentlySelectedAnimalGroup;
        public ViewAnimalGroup CurrentlySelectedAnimalGroup => _currentlySelectedAnimalGroup;
        /// <summary>
        /// The tile from the previous frame where one was found. Update compares _selectedTile
        /// against it to decide whether the frame is dirty.
        /// </summary>
        private GameplayTile _prevTile;
        public bool IsInTouchMode => _selectionMode == SelectionHandler.SelectionMode.Touch;
        private bool _buildingAllowedOnTile;
        public bool BuildingAllowedOnTile => _buildingAllowedOnTile;
        private Vector2 _prevCursorPos;
        public Vector2 PrevCursorPos => _prevCursorPos;
        private Vector2 _cursorPos;
        public Vector2 CursorPos => _cursorPos;
        private GameplayTile _selectedTile;
        public GameplayTile SelectedTile => _selectedTile;
        private SelectionMode _selectionMode;
        public ISelectionMode SelectionModeBehaviour => _selectionModeBehaviour;
        private ISelectionMode _selectionModeBehaviour;
        /// <summary>
        /// Counted down in Update. TryEnableTileHighlight refuses to show the highlight until it
        /// reaches zero or below.
        /// </summary>
        private float _disableTileHighlightTimer;
        /// <summary>
        /// Set after a rotation so the next Update treats the frame as dirty even though the tile
        /// did not change. Update clears it after one use.
        /// </summary>
        private bool _forceDirty;
        /// <summary>
        /// Together with the next two fields, this delays the building effect preview until the
        /// cursor has rested on one allowed tile for a short time.
        /// </summary>
        private bool _showDelayedBuildingPreviews;
        private float _delayedBuildingPreviewTimer;
        private GameplayTile _tileWasTargetingForDelayed;
        private GraphicRaycaster _graphicRaycaster;
        private EventSystem _eventSystem;
        /// <summary>
        /// Reused by AnimalButtonCast and IsOverUI to avoid allocating a new list on each UI
        /// raycast.
        /// </summary>
        private List<RaycastResult> _raycastResults;
        private bool refreshHighlightsForNewPlacement;
        /// <summary>
        /// Screen-space step, in pixels, used by the fallback search in
        /// SetSelectedTileClosestToCenter.
        /// </summary>
        private int _selectedTileSearchStep = 50;

        public override void Awake()
        {
            base.Awake();
            // The mode set here decides which behaviour component is added. All later cursor,
            // button and spawn-tile queries go through _selectionModeBehaviour.
            _selectionMode = SelectionMode.Mouse;
            if (_selectionMode == SelectionMode.Mouse)
            {
                _selectionModeBehaviour = gameObject.AddComponent<SelectionHandlerMouse>();
            }
            else if (_selectionMode == SelectionMode.Touch)
            {
                _selectionModeBehaviour = gameObject.AddComponent<SelectionHandlerTouch>();
            }
        }

        private void Update()
        {
            // Nothing runs until a MapController exists and is initialized, or while a cutscene
            // interaction mode is active. The highlight timer is also not counted down during
            // those frames.
            if (!MapController.Instance)
            {
                return;
            }

            if (!MapController.Instance.Initialized)
            {
                return;
            }

            if (GameController.Instance.CurrentInteractionMode is Lib.InteractionModes.CutsceneInteractionMode)
            {
                return;
            }

            _disableTileHighlightTimer -= Time.deltaTime;

            _cursorPos = _selectionModeBehaviour.GetCursorPosition();

            // In tutorial recording mode, the FakeCursor position replaces the real cursor for all
            // tile picking this frame.
            if (GameController.Instance.InTutorialRecordingMode)
            {
                _cursorPos = FakeCursor.Instance.GetPosition();
            }
            
            // Pixel distance the cursor moved since last frame. The delayed building preview below
            // only fires when this is under 4.
            float distFromLast = Vector2.Distance(_cursorPos, _prevCursorPos);

            // When the behaviour says the cursor should not drive selection this frame, or no tile
            // is hit, _selectedTile keeps its previous value.
            if (_selectionModeBehaviour.UpdateWithCursor())
            {
                var gameplayTile = GetGameplayTile(_cursorPos);
                if (gameplayTile != null)
                {
                    _selectedTile = gameplayTile;
                    // While a RecyclingBeacon preview is held, pointing at an activatable building
                    // snaps the selection to that building's root tile instead of the tile under
                    // the cursor.
                    if (UpdateGameplayTileForMonorailBeaconUsability(_cursorPos, out GameplayTile overrideTile))
                    {
                        _selectedTile = overrideTile;
                    }
                }
            }

            // && binds tighter than ||, so this reads (tile found and changed) or forced. A frame
            // with no tile is never dirty unless forced.
            bool dirty = _selectedTile != null && _selectedTile != _prevTile || _forceDirty;

            if (_forceDirty)
            {
                _forceDirty = false;
            }

            if (dirty)
            {
                RunSkyscraperLogic(_cursorPos);
            }

            // The else-if chain makes the selections exclusive per frame: a held building takes
            // priority over an ability, then a power, then an animal group.
            if (_currentlySelectedBuilding)
            {
                // Moving the preview and recomputing placement validity happen only on dirty
                // frames, so a cursor resting on one tile does no repeated placement checks.
                if (_selectedTile && dirty)
                {
                    UpdateBuildingPosition(_selectedTile);
                }

                if (dirty)
                {
                    _buildingAllowedOnTile = IsBuildingAllowedAtCurrentTile();
                    UpdateBuildingColoursAndHighlights();
                }

                if (_selectionModeBehaviour.WasCancelBuildingButtonPressed())
                {
                    DeselectCurrentBuilding();
                }

                // Rotation is handled before the placement check, so keys still rotate the preview
                // while the pointer is over UI.
                RunRotationListeners();
                // Returning here, or after placement below, also skips RunAdditionalInputLogic and
                // the _prevTile and _prevCursorPos updates at the end of Update. A tile change
                // seen this frame therefore still counts as dirty next frame.
                if (!IsBuildingPlacementAllowed())
                {
                    return;
                }

                if (_buildingAllowedOnTile && _selectionModeBehaviour.WasPlaceBuildingButtonPressed())
                {
                    PlaceCurrentBuilding();
                    return;
                }

                if (GameController.Instance.CurrentInteractionMode.HideHoverPopup)
                {
                    UIHandler.Instance.hoverPopup.Hide();
                }

                // Example: with the mouse, UpdateBuildingColoursAndHighlights sets the timer to
                // 0.03. After about two frames on the same tile with the cursor moving under 4
                // pixels per frame, the effect preview appears once and the flag is cleared.
                if (_showDelayedBuildingPreviews && _selectedTile == _tileWasTargetingForDelayed)
                {
                    _delayedBuildingPreviewTimer -= Time.deltaTime;
                    if (_delayedBuildingPreviewTimer <= 0f && distFromLast < 4f)
                    {
                        _tileWasTargetingForDelayed = null;
                        _showDelayedBuildingPreviews = false;
                        ShowEffectPreviewForBuilding();
                    }
                }
            }
            else if (_currentlySelectedAbility != null && _selectedTile != null)
            {
                // The selected ability is run every frame while a tile is known. Its target is
                // moved only when the tile changed.
                _currentlySelectedAbility.RunAbility();

                if (dirty)
                {
                    _currentlySelectedAbility.UpdateTargetTile(_selectedTile);
                }

                if (!IsInTouchMode && IsPointerOverUIObject())
                {
                    UIHandler.Instance.HideTextAboveCursor();
                }

                if (_selectionModeBehaviour.WasCancelBuildingButtonPressed())
                {
                    DeselectCurrentAbility(true);
                }

                UIHandler.Instance.hoverPopup.Hide();
                DisableTileHighlight();
            }
            else if (_currentlySelectedPower)
            {
                // The power reads its own input each frame. Highlights are redrawn on dirty frames
                // unless the power asks to keep them.
                _currentlySelectedPower.PollInput();

                if (dirty && !_currentlySelectedPower.SkipBuildingHighlightReset)
                {
                    UpdatePowerHighlights();
                }

                if (_selectionModeBehaviour.WasCancelBuildingButtonPressed())
                {
                    DeselectCurrentPower();
                }

                // The field is checked again because the cancel handling just above may have
                // cleared it. The AnimalLure power is the one case that keeps the hover popup.
                if (_currentlySelectedPower && _currentlySelectedPower.powerType != Model.Power.AnimalLure)
                {
                    UIHandler.Instance.hoverPopup.Hide();
                }
            }
            else if (_currentlySelectedAnimalGroup != null)
            {
                if (_selectionModeBehaviour.WasCancelBuildingButtonPressed())
                {
                    DeselectCurrentAnimalGroup();
                }

                // The null-conditional is needed because the cancel handling just above sets the
                // field to null.
                _currentlySelectedAnimalGroup?.UpdateIfDirty();
            }

            _selectionModeBehaviour.RunAdditionalInputLogic();

            // _prevTile is left unchanged on frames without a tile, so losing the tile for a frame
            // does not by itself make the next frame dirty.
            if (_selectedTile)
            {
                _prevTile = _selectedTile;
            }

            _prevCursorPos = _cursorPos;
        }

        /// <summary>
        /// Unlike SetSelectedTileClosestToCenter, this may set _selectedTile to null when no tile
        /// is under the position.
        /// </summary>
        public void OverrideCurrentlySelectedTile(Vector2 newPosition)
        {
            _selectedTile = GetGameplayTile(newPosition);
        }

        /// <summary>
        /// Selects the tile under the point when there is one. Otherwise it probes further points
        /// until a tile is hit or y passes the screen height, and leaves the selection unchanged if
        /// none is found.
        /// </summary>
        public void SetSelectedTileClosestToCenter(Vector2 center)
        {
            var tile = GetGameplayTile(center);
            if (tile != null)
            {
                _prevTile = _selectedTile;
                _selectedTile = tile;
            }
            else
            {
                // Each probe moves 50 pixels right and 50 up. Example: a centre of (400, 300) is
                // tried at (450, 300), then (500, 350), then (550, 400), and so on.
                var y = (int)center.y;
                while (y <= Screen.height)
                {
                    center.y = y;
                    center.x += _selectedTileSearchStep;
                    tile = GetGameplayTile(center);
                    if (tile != null)
                    {
                        _prevTile = _selectedTile;
                        _selectedTile = tile;
                        return;
                    }

                    y += _selectedTileSearchStep;
                }
            }
        }

        public bool UpdatePositionOutOfBounds()
        {
            return _selectionModeBehaviour.UpdatePositionOutOfBounds();
        }

        public void UpdateBuildingPosition(GameplayTile gT)
        {
            if (_currentlySelectedBuilding && gT)
            {
                // The model is placed 0.01 units above the tile surface. The building's logical X
                // and Z are then updated so validity checks use the new tile.
                _currentlySelectedBuilding.transform.position = gT.GetSurfacePosition().PlusY(0.01f);
                _currentlySelectedBuilding.UpdateBuildingLocation(gT.X, gT.Z);
                UpdateBuildingAppearance(gT);
            }
        }

        /// <summary>
        /// Assumes an ability is selected, because the target is updated without a null check. A
        /// point with no tile leaves both the selected tile and the target unchanged.
        /// </summary>
        public void UpdateAbilityPosition(Vector2 moveToPosition)
        {
            var tile = GetGameplayTile(moveToPosition);
            if (tile == null)
            {
                return;
            }

            _selectedTile = tile;
            _currentlySelectedAbility.UpdateTargetTile(_selectedTile);
        }

        /// <summary>
        /// Checks the building's stored X and Z, so UpdateBuildingPosition must have run for the
        /// current tile first.
        /// </summary>
        private bool IsBuildingAllowedAtCurrentTile()
        {
            return MapController.Instance.CanPlaceBuildingAtLocation(_currentlySelectedBuilding.UnderlyingBuilding,
                new Vector2Int(_currentlySelectedBuilding.X, _currentlySelectedBuilding.Z));
        }

        /// <summary>
        /// Reads _buildingAllowedOnTile as it stands, so callers set it first. The rotation paths
        /// call this with the value from before rotating and set _forceDirty, which makes the next
        /// Update recompute it and redraw.
        /// </summary>
        public void UpdateBuildingColoursAndHighlights()
        {
            tileHighlight.SetActive(false);
            PreviewHandler.Instance.HideEffectPreviews(_currentlySelectedBuilding, false);
            PreviewHandler.Instance.ShowFootprintTiles(_currentlySelectedBuilding.UnderlyingBuilding, _buildingAllowedOnTile);
            PreviewHandler.Instance.ShowAllowedTilesForBuilding(_currentlySelectedBuilding.UnderlyingBuilding);

            if (!_buildingAllowedOnTile)
            {
                PreviewHandler.Instance.ChangeBuildingRendererColors(Color.red, _currentlySelectedBuilding);
            }
            else
            {
                // An allowed tile tints the preview green and arms the delayed effect preview for
                // this tile. Touch waits 0.25 seconds and mouse waits 0.03 seconds. A blocked tile
                // only tints it red.
                _showDelayedBuildingPreviews = true;
                if (IsInTouchMode)
                {
                    _delayedBuildingPreviewTimer = 0.25f;
                }
                else
                {
                    _delayedBuildingPreviewTimer = 0.03f;
                }

                _tileWasTargetingForDelayed = _selectedTile;
                PreviewHandler.Instance.ChangeBuildingRendererColors(Color.green, _currentlySelectedBuilding);
            }

            UpdateOtherBuildingIndicators();
        }

        /// <summary>
        /// The flag is checked again because the tile may have become blocked between arming the
        /// delay and the timer running out.
        /// </summary>
        private void ShowEffectPreviewForBuilding()
        {
            if (_buildingAllowedOnTile)
            {
                PreviewHandler.Instance.ShowEffectPreviewForBuilding(_currentlySelectedBuilding);
            }
        }

        public void HighlightBuilding(ViewBuilding viewBuilding, Color color)
        {
            PreviewHandler.Instance.HideEffectPreviews(viewBuilding, true);
            PreviewHandler.Instance.ChangeBuildingRendererColors(color, viewBuilding);
        }

        public void HighlightAnimalGroup(ViewAnimalGroup viewAnimalGroup, Color color)
        {
            PreviewHandler.Instance.ChangeAnimalGroupRendererColors(color, viewAnimalGroup);
        }

        private void UpdatePowerHighlights()
        {
            tileHighlight.SetActive(false);
            PreviewHandler.Instance.HideEffectPreviews(_currentlySelectedPower);
            PreviewHandler.Instance.ShowEffectPreviewForPower(_currentlySelectedPower);
        }

        private void RunRotationListeners()
        {
            // Forward maps to Rotate(false) and backward to Rotate(true). After rotating, the
            // preview is re-seated on its root tile because the footprint may have changed.
            if (_currentlySelectedBuilding && _currentlySelectedBuilding.Rotatable)
            {
                if (_selectionModeBehaviour.WasRotateForwardsButtonPressed())
                {
                    _currentlySelectedBuilding.Rotate(false);
                    UpdateBuildingPosition(_currentlySelectedBuilding.GetRootTile);
                    UpdateBuildingColoursAndHighlights();
                    _forceDirty = true;
                }
                else if (_selectionModeBehaviour.WasRotateBackwardsButtonPressed())
                {
                    _currentlySelectedBuilding.Rotate(true);
                    UpdateBuildingPosition(_currentlySelectedBuilding.GetRootTile);
                    UpdateBuildingColoursAndHighlights();
                    _forceDirty = true;
                }
            }
        }
        
        /// <summary>
        /// Same steps as the key-driven rotation in RunRotationListeners, for callers that pass an
        /// explicit direction. RotateBuildingDirection.Forward maps to Rotate(true) here.
        /// </summary>
        public void RotateCurrentBuilding(RotateBuildingDirection direction)
        {
            if (_currentlySelectedBuilding == null || !_currentlySelectedBuilding.Rotatable)
            {
                return;
            }
            
            _currentlySelectedBuilding.Rotate(direction == RotateBuildingDirection.Forward);
            UpdateBuildingPosition(_currentlySelectedBuilding.GetRootTile);
            UpdateBuildingColoursAndHighlights();
            _forceDirty = true;
        }

        private bool UpdateGameplayTileForMonorailBeaconUsability(Vector2 screenPosition, out GameplayTile gameplayTile)
        {
            gameplayTile = null;
            if (_currentlySelectedBuilding && _currentlySelectedBuilding.type == Type.RecyclingBeacon)
            {
                var hitBuilding = AbilityBuildingCast(screenPosition);
                if (hitBuilding)
                {
                    gameplayTile = hitBuilding.GetRootTile;
                    return true;
                }
            }

            return false;
        }

        public GameplayTile GetGameplayTileAtCursor()
        {
            return GetGameplayTile(_selectionModeBehaviour.GetCursorPosition());
        }

        public GameplayTile GetGameplayTileAtScreenCenter()
        {
            return GetGameplayTile(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
        }

        /// <summary>
        /// Tiles on the Highlight layer are tried first, but only when PreviewHandler reports
        /// available tiles. Otherwise, or when nothing is hit there, the Gameplay layer is used.
        /// </summary>
        public GameplayTile GetGameplayTile(Vector2 screenPosition)
        {
            GameplayTile gameplayTile = null;
            var previewHandler = MonoSingleton<PreviewHandler>.Instance;
            if (previewHandler.HasAvailableTiles)
            {
                gameplayTile = GetGameplayTileFromLayer(screenPosition, LayerMasks.Highlight);
            }
            if (gameplayTile != null)
            {
                return gameplayTile;
            }
            gameplayTile = GetGameplayTileFromLayer(screenPosition, LayerMasks.Gameplay);
            return gameplayTile;
        }
        
        private GameplayTile GetGameplayTileFromLayer(Vector2 screenPosition, LayerMask layerMask)
        {
            // The ray reaches 100 units. The hit point's X and Z are turned into a tile by
            // MapController, so the collider hit need not belong to the tile itself.
            var ray = Camera.main.ScreenPointToRay(screenPosition);
            var hits = Physics.RaycastAll(ray, 100f, layerMask);
            if (hits.Length != 0)
            {
                if (hits.Length > 1)
                {
                    // RaycastAll returns hits in no set order; sorting by distance makes hits[0]
                    // the nearest hit along the ray, the tile seen under the cursor. With one hit
                    // the sort is skipped.
                    hits = hits.OrderBy(h => h.distance).ToArray();
                }

                var hit = hits[0];
                return MapController.Instance.GetGameplayTile(hit.point.x, hit.point.z);
            }
            return null;
        }
        
        public GameplayTile GetGameplayTileFromLayerViewport(Vector2 viewportPosition, int layerMask)
        {
            var ray = Camera.main.ViewportPointToRay(viewportPosition);
            // Draws the ray in the scene view for 10 seconds. This has no effect on the result.
            Debug.DrawRay(ray.origin, ray.direction * 100f, Color.green, 10f);
            var hits = Physics.RaycastAll(ray, 1000f, layerMask);
            if (hits.Length != 0)
            {
                if (hits.Length > 1)
                {
                    // Same ordering as the screen-space version: after the sort, hits[0] is the
                    // nearest hit within 1000 units.
                    hits = hits.OrderBy(h => h.distance).ToArray();
                }

                var hit = hits[0];
                return MapController.Instance.GetGameplayTile(hit.point.x, hit.point.z);
            }

            return null;
        }

        private void RunSkyscraperLogic(Vector2 screenPosition)
        {
            // With no building held, a skyscraper under the cursor is made transparent. When the
            // ray hits nothing, all skyscrapers are made opaque. A hit without a ViewSkyscraper
            // parent changes nothing.
            if (!_currentlySelectedBuilding)
            {
                if (Physics.Raycast(Camera.main.ScreenPointToRay(screenPosition), out var hit, 1000f,
                    (int)LayerMasks.Skyscraper))
                {
                    var skyscraper = hit.collider.GetComponentInParent<ViewSkyscraper>();
                    if (skyscraper)
                    {
                        skyscraper.TurnTransparent();
                        return;
                    }
                }
                else if (MapController.Instance)
                {
                    MapController.Instance.MakeAllSkyscrapersOpaque();
                }
            }
            else
            {
                // While a building is held, every skyscraper is set the same way: opaque when the
                // building type interacts with skyscrapers, transparent otherwise.
                if (_currentlySelectedBuilding.type.InteractsWithSkyscraper())
                {
                    MapController.Instance.MakeAllSkyscrapersOpaque();
                }
                else
                {
                    MapController.Instance.MakeAllSkyscrapersTransparent();
                }
            }
        }

        /// <summary>
        /// Only colliders on the activatable-building layer within 100 units count. The result is
        /// the ViewBuilding on the same object as the AbilityBuilding parent, or null.
        /// </summary>
        public ViewBuilding AbilityBuildingCast(Vector2 screenPosition)
        {
            if (Physics.Raycast(Camera.main.ScreenPointToRay(screenPosition), out var hit, 100f,
                (int)LayerMasks.ActivatableBuilidng))
            {
                var building = hit.collider.GetComponentInParent<AbilityBuilding>();
                if (building)
                {
                    return building.GetComponent<ViewBuilding>();
                }
            }

            return null;
        }

        public ViewBuilding MaintainerBuildingCast(Vector2 screenPosition)
        {
            if (Physics.Raycast(Camera.main.ScreenPointToRay(screenPosition), out var hit, 100f,
                (int)LayerMasks.Maintainer))
            {
                var building = hit.collider.GetComponentInParent<ViewBuilding>();
                if (building)
                {
                    return building;
                }
            }

            return null;
        }

        /// <summary>
        /// An exact ray hit on an animal wins. Otherwise a 1.5-unit-radius sphere cast collects
        /// nearby animals, and the group of the one drawn closest to the cursor on screen is
        /// chosen.
        /// </summary>
        public ViewAnimalGroup AnimalGroupCast(Vector2 screenPosition)
        {
            var camera = CameraController.Instance.MainCamera;
            if (Physics.Raycast(camera.ScreenPointToRay(screenPosition), out var hit, 100f,
                (int)LayerMasks.Animal))
            {
                var group = hit.collider.GetComponentInParent<ViewAnimalGroup>();
                if (group)
                {
                    return group;
                }
            }
            
            var allHits = Physics.SphereCastAll(camera.ScreenPointToRay(screenPosition), 1.5f, 100f, (int)LayerMasks.Animal);
            ViewAnimalGroup closestGroup = null;
            var closestDistance = float.MaxValue;
            foreach (var h in allHits)
            {
                var individual = h.collider.GetComponentInParent<ViewAnimalIndividual>();
                if (individual)
                {
                    var animalGroup = individual.GetComponentInParent<ViewAnimalGroup>();
                    if (animalGroup)
                    {
                        // Squared pixel distance on screen. Example: an animal drawn at (103, 104)
                        // with the cursor at (100, 100) scores 9 + 16 = 25, and beats one at (110,
                        // 100), which scores 100.
                        var dist = (screenPosition - camera.WorldToScreenPoint(individual.transform.position).XY()).sqrMagnitude;
                        if (closestDistance > dist)
                        {
                            closestGroup = animalGroup;
                            closestDistance = dist;
                        }
                    }
                }
            }

            return closestGroup;
        }

        /// <summary>
        /// The raycaster, event system and result list are looked up on first use and cached. Only
        /// the UI canvas's GraphicRaycaster is queried, and the first result carrying an
        /// AnimalGroupButton decides the group.
        /// </summary>
        public ViewAnimalGroup AnimalButtonCast(Vector2 screenPosition)
        {
            if (!_graphicRaycaster)
            {
                _graphicRaycaster = UIHandler.Instance.uiCanvas.GetComponent<GraphicRaycaster>();
            }

            if (!_eventSystem)
            {
                _eventSystem = FindObjectOfType<EventSystem>();
            }

            _raycastResults ??= new List<RaycastResult>();

            var pointerData = new PointerEventData(_eventSystem);
            pointerData.position = screenPosition;
            _raycastResults.Clear();
            
            _graphicRaycaster.Raycast(pointerData, _raycastResults);

            foreach (var result in _raycastResults)
            {
                var animalGroupButton = result.gameObject.GetComponent<AnimalGroupButton>();
                if (animalGroupButton != null)
                {
                    return animalGroupButton.TargetAnimalGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// Tests the given screen position against the UI canvas only. IsPointerOverUIObject
        /// instead uses the current mouse position and every raycaster known to the event system.
        /// </summary>
        public bool IsOverUI(Vector2 screenPosition)
        {
            if (!_graphicRaycaster)
            {
                _graphicRaycaster = UIHandler.Instance.uiCanvas.GetComponent<GraphicRaycaster>();
            }

            if (!_eventSystem)
            {
                _eventSystem = FindObjectOfType<EventSystem>();
            }

            _raycastResults ??= new List<RaycastResult>();

            var pointerData = new PointerEventData(_eventSystem);
            pointerData.position = screenPosition;
            _raycastResults.Clear();
            
            _graphicRaycaster.Raycast(pointerData, _raycastResults);
            
            return _raycastResults.Count > 0;
        }
        
        /// <summary>
        /// Clears any held building, power and animal group before spawning the new preview.
        /// Passing deselectAbility as false keeps the current ability, which PlaceCurrentBuilding
        /// relies on to hand the building to a Monorail ability.
        /// </summary>
        public void CreateNewBuilding(Type type, bool deselectAbility = true)
        {
            if (_currentlySelectedBuilding)
            {
                DeselectCurrentBuilding();
            }

            if (_currentlySelectedPower)
            {
                DeselectCurrentPower();
            }

            if (_currentlySelectedAnimalGroup)
            {
                DeselectCurrentAnimalGroup();
            }

            if (deselectAbility)
            {
                if (_currentlySelectedAbility != null)
                {
                    DeselectCurrentAbility(false);
                }

                if (UIHandler.Instance.CurrentAbilityHover)
                {
                    UIHandler.Instance.HideCurrentAbilityHover();
                }
            }
            
            _currentlySelectedBuilding =
                Instantiate(ScriptableObjectSingleton<PrefabHolder>.Instance.GetBuildingPrefabFromType(type));
            
            if (_currentlySelectedBuilding.type.RequiresWaterDistanceCalculation())
            {
                GameController.Instance.RecalculateDistances();
            }

            // In recording mode the spawn tile follows the FakeCursor, falling back to the last
            // selected tile when the fake cursor is over no tile.
            var initialTile = _selectionModeBehaviour.GetInitialTileToSpawnBuilding();
            if (GameController.Instance.InTutorialRecordingMode)
            {
                initialTile = GetGameplayTile(FakeCursor.Instance.GetPosition());
                if (initialTile == null)
                {
                    initialTile = _selectedTile;
                }
            }
            
            // Set even when null. In that case the preview is not positioned until Update finds a
            // tile and marks the frame dirty.
            _selectedTile = initialTile;
            
            if (initialTile)
            {
                UpdateBuildingPosition(initialTile);
                _buildingAllowedOnTile = IsBuildingAllowedAtCurrentTile();
                UpdateBuildingColoursAndHighlights();
                UpdateOtherBuildingIndicators();
            }

            PreviewHandler.Instance.ShowAllowedTilesForBuilding(_currentlySelectedBuilding.UnderlyingBuilding);

            NewBuildingCreated?.Invoke(_currentlySelectedBuilding);
        }

        public GameplayTile GetGameplayTileAtMouseCursor()
        {
            return GetGameplayTile(ControlsHandler.Instance.GetMousePosition());
        }

        /// <summary>
        /// Clears only the held building and any previous power. An ability or animal group
        /// selection is left as it is.
        /// </summary>
        public void SelectPower(Power power)
        {
            DeselectCurrentBuilding();
            DeselectCurrentPower();
            _currentlySelectedPower = power;
            _currentlySelectedPower.SelectPower();
            
            NewPowerSelected?.Invoke(_currentlySelectedPower);
        }

        public void DeselectCurrentPower()
        {
            // Indicator hiding and the completion event happen on every call, including when no
            // power was selected.
            UIHandler.Instance.HideBuildingStatusIndicators();
            UIHandler.Instance.HideTextAboveCursor();

            if (_currentlySelectedPower)
            {
                _currentlySelectedPower.SetReady(false);
                _currentlySelectedPower.DeselectPower();
                PreviewHandler.Instance.ClearAllowedTiles();
                PreviewHandler.Instance.HideEffectPreviews(_currentlySelectedPower);
            }

            _currentlySelectedPower = null;
            
            PowerSelectionComplete?.Invoke();
        }

        public void SelectAbility(Ability ability)
        {
            DeselectCurrentBuilding();
            DeselectCurrentAbility(false);
            DeselectCurrentAnimalGroup();
            _currentlySelectedAbility = ability;
            _currentlySelectedAbility.Select();
            var tile = _selectionModeBehaviour.GetInitialTileToSpawnBuilding();
            if (tile)
            {
                ability.UpdateTargetTile(tile);
            }
            
            AbilitySelected?.Invoke(ability);
        }

        /// <summary>
        /// When showPanelOnDeselect is true and the ability being dropped is an AnimalLure, the
        /// animal goal popup is shown again if it is hidden.
        /// </summary>
        public void DeselectCurrentAbility(bool showPanelOnDeselect)
        {
            UIHandler.Instance.HideBuildingStatusIndicators();
            UIHandler.Instance.HideTextAboveCursor();
            
            if (UIHandler.Instance.CurrentAbilityHover)
            {
                UIHandler.Instance.HideCurrentAbilityHover();
            }

            if (showPanelOnDeselect && _currentlySelectedAbility != null && _currentlySelectedAbility is Model.Abilities.AnimalLure
                && AnimalGoalPopup.Instance.Hidden())
            {
                AnimalGoalPopup.Instance.Show();
            }

            if (_currentlySelectedAbility != null)
            {
                _currentlySelectedAbility.Deselect();
                PreviewHandler.Instance.ClearAllowedTiles();
                PreviewHandler.Instance.HideEffectPreviews();
            }

            _currentlySelectedAbility = null;
        }

        /// <summary>
        /// Selections from the world are ignored while the pointer is over UI. calledFromUI
        /// bypasses that check for buttons that select a group directly.
        /// </summary>
        public void SelectAnimalGroup(ViewAnimalGroup animalGroup, bool calledFromUI = false)
        {
            if (!calledFromUI && IsPointerOverUIObject())
            {
                return;
            }

            DeselectCurrentBuilding();
            DeselectCurrentAbility(false);
            DeselectCurrentAnimalGroup();
            DisableTileHighlight();
            
            _currentlySelectedAnimalGroup = animalGroup;
            _currentlySelectedAnimalGroup.Select();
        }

        public void DeselectCurrentAnimalGroup()
        {
            if (_currentlySelectedAnimalGroup != null)
            {
                PreviewHandler.Instance.ClearAnimalGroupTiles();
                // The group's colours are reset to white before it is deselected, undoing any
                // highlight tint.
                HighlightAnimalGroup(_currentlySelectedAnimalGroup, Color.white);
                _currentlySelectedAnimalGroup.Deselect();
                _currentlySelectedAnimalGroup = null;
            }
        }

        /// <summary>
        /// Each deselect runs only when something is held, so the events those methods raise fire
        /// only for selections that existed. Ability and animal-group hover panels are closed
        /// afterwards either way.
        /// </summary>
        public void DeselectAll()
        {
            if (_currentlySelectedBuilding)
            {
                DeselectCurrentBuilding();
            }

            if (_currentlySelectedPower)
            {
                DeselectCurrentPower();
            }

            if (_currentlySelectedAbility != null)
            {
                DeselectCurrentAbility(false);
            }

            if (_currentlySelectedAnimalGroup != null)
            {
                DeselectCurrentAnimalGroup();
            }

            if (UIHandler.Instance.CurrentAbilityHover)
            {
                UIHandler.Instance.HideCurrentAbilityHover();
            }

            if (UIHandler.Instance.CurrentAnimalGroupPanel)
            {
                UIHandler.Instance.HideCurrentAnimalGroupHover();
            }
        }
        
        public void PlaceCurrentBuilding()
        {
            // Validity is checked again at the moment of placement rather than trusting the cached
            // _buildingAllowedOnTile.
            if (!_currentlySelectedBuilding.IsBuildingAllowedAtLocation(new Vector2Int(_currentlySelectedBuilding.X,
                _currentlySelectedBuilding.Z)))
            {
                return;
            }

            if (_currentlySelectedAbility is Monorail monorail)
            {
                // In the Monorail flow, the preview is handed to the ability as its new location.
                // DeselectAll then destroys the preview object through DeselectCurrentBuilding and
                // drops the ability.
                monorail.SelectNewBuildingLocation(_currentlySelectedBuilding);
                DeselectAll();
            }
            else
            {
                GameController.Instance.PlaceSelectedBuilding(_currentlySelectedBuilding, isLoadingFromSave: false, playPlacementEffects: true);
                ResourceTornadoHandler.Instance.SendConstructionResourcesToPoint(_currentlySelectedBuilding.GetCentre());
                PreviewHandler.Instance.HideEffectPreviews(_currentlySelectedBuilding, true);
                PreviewHandler.Instance.ClearAllowedTiles();
                RemoveOtherBuildingIndicators();
                PreviewHandler.Instance.ChangeBuildingRendererColors(Color.white, _currentlySelectedBuilding);

                if (_currentlySelectedBuilding.UnderlyingBuilding.DontAllowUndo ||
                    TutorialController.Instance.TutorialInProgress)
                {
                    UIHandler.Instance.undoButton.Hide(false, false);
                }
                else
                {
                    UIHandler.Instance.undoButton.Show();
                }

                var rot = 0;
                if (_currentlySelectedBuilding.UnderlyingBuilding is IRotatable rotatable)
                {
                    rot = rotatable.GetRotation();
                }

                // Cost and rotation are read before the field is cleared. Clearing it keeps the
                // placed building out of reach of DeselectCurrentBuilding, which destroys whatever
                // the field holds.
                var cost = _currentlySelectedBuilding.UnderlyingBuilding.Cost;
                _currentlySelectedBuilding = null;
                // Holding the extra-placement key with enough currency re-presses the current
                // build button. If that creates a new preview, it takes the old rotation through
                // the null-conditional call.
                if (ControlsHandler.Instance.PlaceAdditionalBuildingKeyHeld() && GameController.Instance.GameState.currency >= cost)
                {
                    UIHandler.Instance.RePressCurrentlySelectedButton();
                    _currentlySelectedBuilding?.SetRotation(rot);
                }
            }
        }
        
        private void UpdateBuildingAppearance(GameplayTile tile)
        {
            if (!_currentlySelectedBuilding)
            {
                return;
            }

            // Buildings whose look depends on the tile provide IUpdateTileOnChange. Buildings
            // without it are left as they are.
            var update = _currentlySelectedBuilding.GetComponent<IUpdateTileOnChange>();
            if (update != null)
            {
                update.UpdateOnTileChange(tile);
            }
        }

        private void UpdateOtherBuildingIndicators()
        {
            if (!_currentlySelectedBuilding)
            {
                return;
            }

            UIHandler.Instance.ShowConnectivityLimitIndicators(_currentlySelectedBuilding);
            UIHandler.Instance.ShowLoadingPortPathIndicator(_currentlySelectedBuilding, _buildingAllowedOnTile);
            UIHandler.Instance.ShowPipeHubIndicator(_currentlySelectedBuilding, _buildingAllowedOnTile);
            // The parabolic line indicator is only shown on an allowed tile and only for buildings
            // with an IShowParabolicLine component.
            if (_buildingAllowedOnTile && _currentlySelectedBuilding.TryGetComponent<IShowParabolicLine>(out var show))
            {
                UIHandler.Instance.ShowParabolicLineIndicator(show);
            }
            UIHandler.Instance.ShowBuildingCantPlaceText(_currentlySelectedBuilding, _buildingAllowedOnTile, SelectedTile);

            if (ClimateInterfaceHandler.Instance)
            {
                ClimateInterfaceHandler.Instance.SelectBuilding(_currentlySelectedBuilding.UnderlyingBuilding);
            }
        }
        
        private void RemoveOtherBuildingIndicators()
        {
            UIHandler.Instance.HideBuildingStatusIndicators();
            UIHandler.Instance.HideTextAboveCursor();
            
            if (ClimateInterfaceHandler.Instance)
            {
                ClimateInterfaceHandler.Instance.DeselectBuilding();
            }

            if (HintHandler.Instance)
            {
                HintHandler.Instance.TriggerOnDeselect();
            }
        }

        /// <summary>
        /// Destroys the preview object, if any, and by default clears map tile restrictions. When a
        /// Monorail ability is in its moving-building mode, that ability is cancelled too, with its
        /// deselect panel enabled.
        /// </summary>
        public void DeselectCurrentBuilding(bool clearTileRestrictions = true)
        {
            RemoveOtherBuildingIndicators();
            if (_currentlySelectedBuilding)
            {
                PreviewHandler.Instance.HideEffectPreviews(_currentlySelectedBuilding, true);
                PreviewHandler.Instance.ClearAllowedTiles();
                Destroy(_currentlySelectedBuilding.gameObject);
            }

            if (clearTileRestrictions)
            {
                MapController.Instance.ClearTileRestrictions();
            }

            _currentlySelectedBuilding = null;
            BuildingDeselect?.Invoke();

            if (_currentlySelectedAbility != null
                && _currentlySelectedAbility is Monorail { InteractionMode: Monorail.Mode.MovingBuilding })
            {
                DeselectCurrentAbility(true);
            }
        }

        public void DebugSelectTileAt(Vector2Int coords)
        {
            var tile = MapController.Instance.GetGameplayTile(coords);
            if (tile != null)
            {
                _selectedTile = tile;
            }
        }

        /// <summary>
        /// Touch mode ignores whether the pointer is over UI. Mouse mode also blocks placement
        /// while the mouse is over any UI element.
        /// </summary>
        public static bool IsBuildingPlacementAllowed()
        {
            bool disableBuildingPlacement = GameController.Instance.CurrentInteractionMode.DisableBuildingPlacement;
            
            if (MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                return !disableBuildingPlacement;
            }

            return !IsPointerOverUIObject() && !disableBuildingPlacement;
        }

        /// <summary>
        /// Allocates a new result list on each call and tests the mouse position from
        /// ControlsHandler against every raycaster in the current event system.
        /// </summary>
        public static bool IsPointerOverUIObject()
        {
            var pointerData = new PointerEventData(EventSystem.current)
            {
                position = new Vector2(MonoSingleton<ControlsHandler>.Instance.GetMousePosition().x, MonoSingleton<ControlsHandler>.Instance.GetMousePosition().y)
            };

            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            return results.Count > 0;
        }

        public static GameObject GetUiObjectUnderPointer()
        {
            var pointerData = new PointerEventData(EventSystem.current)
            {
                position = new Vector2(MonoSingleton<ControlsHandler>.Instance.GetMousePosition().x, MonoSingleton<ControlsHandler>.Instance.GetMousePosition().y)
            };

            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            // EventSystem.RaycastAll returns results sorted front to back, so the first entry is
            // the topmost UI object.
            return results.Count > 0 ? results[0].gameObject : null;
        }

        /// <summary>
        /// A duration of zero or less hides the highlight with no scheduled return. A positive
        /// duration also arms the timer and schedules TryEnableTileHighlight after that many
        /// seconds.
        /// </summary>
        public void DisableTileHighlight(float duration = -1f)
        {
            tileHighlight.gameObject.SetActive(false);
            if (duration > 0f)
            {
                _disableTileHighlightTimer = duration;
                Invoke(nameof(TryEnableTileHighlight),duration);
            }
        }

        public void TryEnableTileHighlight()
        {
            // The highlight returns only in mouse mode once the timer has run out, with no footage
            // capture, hidden UI, selected animal group or appreciation state. An earlier
            // scheduled call that fires while a later, longer duration is still counting down
            // leaves the highlight off.
            if (_selectionMode == SelectionMode.Mouse && _disableTileHighlightTimer <= 0f && !DebugUtils.FootageCaptureEnabled()
                && !PauseMenu.IsUiHidden && _currentlySelectedAnimalGroup == null
                && !EndingScreenHandler.Instance.appreciate.IsAppreciating && !IsInTouchMode)
            {
                tileHighlight.gameObject.SetActive(true);
            }
        }
    }
}
