/*
 * A targeting power that lets the player pick a map tile, pays its cost, plays a sonar effect and,
 * one second later, checks the chosen animal type's spawn requirements against that tile and the
 * tiles within radius _range of it. With a mouse, PollInput tracks the tile under the cursor on
 * each poll and fires on the place-building click. In touch mode the hit tile follows the touch
 * drag handle instead, and PollInput never fires. Start copies the range into the static Range and
 * stores the instance, so the static GetTilesForScan only works once an AnimalLure has started.
 * SelectPower and DeselectPower create and tear down the target info UI and the animal goal popup.
 */
using System.Collections.Generic;
using System.Linq;
using Controller;
using Data;
using Framework;
using Global;
using Model;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using View.Animals;
using View.Audio;
using View.Handlers;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.UiHelpers;
using View.UiHelpers.AnimalInterface;
using Object = UnityEngine.Object;
using Utils;
 
namespace Lib.Powers
{
    public class AnimalLure : Power
    {
        /// <summary>
        /// Instance radius used for highlights and scans; Start copies it into the static Range so
        /// callers without an instance can use it.
        /// </summary>
        private int _range = 5;
        public static int Range;

        private bool _hasValidAnimals;
        
        public override string PowerLabel { get { return "#Animal Lure#"; } }
        public override string PowerActionName { get { return "Lure"; } }
        public GameObject indicatorIcon;
        private GameObject activeIndicatorIcon;
        [SerializeField] private GameObject sonarScanEffect;
        [SerializeField] private AnimalLureTargetInfo targetInfoPrefab;
        /// <summary>
        /// Set in Start and used by GetTilesForScan; stays null until some AnimalLure has started,
        /// and the last one started wins.
        /// </summary>
        private static AnimalLure _instance;

        /// <summary>
        /// False while the pointer is over UI; otherwise true whenever a tile is under the cursor.
        /// The touch branch of PollInput returns before touching it.
        /// </summary>
        private bool _isTargetValid;
        private AnimalLureTargetInfo _targetInfo;

        public bool IsTargetValid => _isTargetValid;

        protected override void Start()
        {
            base.Start();
            Range = _range;
            _instance = this;
        }

        public override HashSet<GameplayTile> GetHighlightTiles()
        {
            // With no valid target the highlight is empty, so previews show nothing while the
            // pointer is over UI or off the map.
            if (!_isTargetValid)
            {
                return new HashSet<GameplayTile>();
            }
            HashSet<GameplayTile> tilesToReturn= new HashSet<GameplayTile>();
            if (_hitTile != null)
            {
                // The set drops any tile that GetTilesInCircle yields more than once.
                foreach (var t in GetTilesInCircle(_range, _hitTile))
                {
                    tilesToReturn.Add(t);
                }
            }
            return tilesToReturn;
        }

        /// <summary>
        /// Static counterpart of GetHighlightTiles that works from any center tile, using Range and
        /// the stored instance's GetTilesInCircle. A null center gives an empty list.
        /// </summary>
        public static List<GameplayTile> GetTilesForScan(GameplayTile center)
        {
            List<GameplayTile> tilesToReturn= new List<GameplayTile>();
            if (center != null)
            {
                foreach (var t in _instance.GetTilesInCircle(Range, center))
                {
                    tilesToReturn.Add(t);
                }
            }
            return tilesToReturn;
        }
        
        public override void PollInput()
        {
            if (IsReady)
            {
                // In touch mode each poll only moves the hit tile with the drag handle and
                // refreshes the out-of-bounds highlight.
                if (Utils.MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
                {
                    CheckToCreateOutOfBoundsTouchTileHighlight();
                    UpdateHitTileToTouchDragHandle();
                    UpdateOutOfBoundsHighlightVisibility();
                    return;
                }

                // Over UI the target is invalidated so nothing is highlighted, but _hitTile keeps
                // its last value.
                if (SelectionHandler.IsPointerOverUIObject())
                {
                    _isTargetValid = false;
                    return;
                }
                
                _hitTile = Utils.MonoSingleton<SelectionHandler>.Instance.GetGameplayTileAtMouseCursor();
                _isTargetValid = _hitTile != null;
                if (_hitTile && Utils.MonoSingleton<ControlsHandler>.Instance.PlaceBuildingButtonClick())
                {
                    PayCost();
                    // The effect is spawned at the tile surface, rotated 270 degrees about x, and
                    // destroyed after 2 seconds.
                    Object.Destroy(Object.Instantiate(sonarScanEffect, _hitTile.GetSurfacePosition(), 
                        Quaternion.Euler(270, 0, 0)), 2);
                    
                    AnimalType animalType = Utils.MonoSingleton<AnimalGoalPopup>.Instance.SelectedAnimalType;
                    AnimalConfig config = ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.animalConfigs[animalType];
                    // The context, including the highlighted tiles, is captured at click time, so
                    // pointer movement during the one-second delay does not change what is
                    // scanned.
                    AnimalRequirementsContext reqContext = new AnimalRequirementsContext(animalType, _hitTile, GetHighlightTiles().ToList(), config);
                    
                    CoroutineUtils.AfterSecondsRoutine(1, () =>
                    {
                        Scan(reqContext);
                    });
                    
                    DeselectOrContinue();
                }
            }
            else
            {
                // While not ready, a poll only calls SetReady(true); targeting and firing begin on
                // a later poll.
                SetReady(true);
            }
        }

        /// <summary>
        /// Debug helper that raycasts the UI at the current mouse position and logs the topmost
        /// hit, if any.
        /// </summary>
        public static void PrintCurrentlyOver()
        {
            var eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            eventDataCurrentPosition.position = new Vector2(Utils.MonoSingleton<ControlsHandler>.Instance.GetMousePosition().x, Utils.MonoSingleton<ControlsHandler>.Instance.GetMousePosition().y);
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
            
            if(results.Count > 0)
            {
                UnityEngine.Debug.Log(results[0]);
            }
        }

        private void Scan(AnimalRequirementsContext reqContext)
        {
            // Only a scan that meets the spawn requirements spawns the herd and marks the animal
            // as discovered; every scan is still recorded below.
            if (reqContext.config.spawnRequirements.EvaluateRequirements(reqContext))
            {
                ScriptableObjectSingleton<AnimalsPrefabHolder>.Instance.SpawnAnimalHerd(
                    reqContext.AnimalType, reqContext.selectedTile);
                Utils.MonoSingleton<CampaignStateManager>.Instance.PlayerProfileState.metaProgressState.DiscoverAnimal(reqContext.AnimalType);
            }

            AnimalRequirement.RequirementsEvalResult[] result = reqContext.config.spawnRequirements.GetResultOfGuess(reqContext);
            // The guess is stored under the tile's X and Z, together with the per-requirement
            // results.
            Utils.MonoSingleton<GameController>.Instance.GameState.animalGuessesState.AddGuessToAnimal(reqContext.AnimalType, new Vector2Int(reqContext.selectedTile.X, reqContext.selectedTile.Z), result);
            Utils.MonoSingleton<AnimalGoalPopup>.Instance.ShowScanResult(reqContext, result);
        }

        private void UpdateHitTileToTouchDragHandle()
        {
            // Without an active indicator icon the hit tile is left unchanged.
            if (activeIndicatorIcon == null)
                return;
            
            Vector2 offsetInitial = Utils.MonoSingleton<TouchPlacementHandler>.Instance.PointerPositionInitialOffset;
            // Maps the touch handle's initial pointer offset to a tile, then rebuilds the effect
            // previews so the highlight follows the handle.
            _hitTile = Utils.MonoSingleton<SelectionHandler>.Instance.GetGameplayTile(offsetInitial);

            Utils.MonoSingleton<PreviewHandler>.Instance.HideEffectPreviews(this);
            Utils.MonoSingleton<PreviewHandler>.Instance.ShowEffectPreviewForPower(this);
        }

        public override void SelectPower()
        {
            base.SelectPower();

            Pointer currentPointer = Pointer.current;
            // A new target info object is created on every selection; DeselectPower destroys it
            // and clears the field.
            _targetInfo = Instantiate(targetInfoPrefab);
            _targetInfo.Init(this);

            Utils.MonoSingleton<AnimalGoalPopup>.Instance.Show();

            if (Utils.MonoSingleton<SelectionHandler>.Instance.IsInTouchMode)
            {
                UpdateHitTileToTouchDragHandle();
            }
        }
        
        public override void DeselectPower()
        {
            Utils.MonoSingleton<AnimalGoalPopup>.Instance.Hide(false);
            if (_targetInfo)
            {
                _targetInfo.DestroyInfo();
                _targetInfo = null;
            }

            Destroy(activeIndicatorIcon);
            DestroyOutOfBoundsHighlight();
        }

        public override Vector3 GetOutOfBoundsGroundPosition()
        {
            return this.outOfBoundsTouchHighlight.transform.position;
        }
    }
}
