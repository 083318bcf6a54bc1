/*
 * Drives a boat that sails over water-type tiles to the nearest loading port, recycles the
 * buildings within that port's range, collects the money, and then looks for the next port or
 * heads home. FixedUpdate is the control loop. It pauses during the money animation or while a
 * pound lock has control, retargets every 0.25 s when there is no target, and steps along
 * pathToTarget. It also clears the path when the target building is gone or the boat has sat on
 * one tile for 3 s. A new path is computed each time the boat reaches a new tile, limited to
 * PathableTypes. Pound locks take over through StartLockAnim and hand control back through
 * ExitLock, with a 10 s timeout as a fallback.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Lib.Pathfinding;
using Model;
using Model.Buildings;
using Model.Buildings.Tier3;
using Model.Commands;
using Model.Helpers;
using SoundManager;
using UnityEngine;
using View.Buildings.Tier3;
using View.UiHelpers;
using View.Tiles.Gameplay;
using Utils;
using View.Animals;
using View;
using View.Handlers;
using View.Handlers.Selection;

namespace Lib.Recyclers
{
    public class WaterRecycler : MonoBehaviour
    {
        /// <summary>
        /// Current destination: null while searching, a loading port tile while recycling, or
        /// _homeTile while returning.
        /// </summary>
        [SerializeField] private GameplayTile target;
        [SerializeField] public Animation boat;
        [SerializeField] private float boatYOffset;
        /// <summary>
        /// Tile types the boat may cross; passed to every Pathfind call and checked by
        /// CanBePathedTo.
        /// </summary>
        public static readonly Type[] PathableTypes =
            {
                Type.River,
                Type.WaterPump,
                Type.LoadingPort,
                Type.WaterRecyclerStation,
                Type.PoundLock,
                Type.DirtyOcean,
                Type.Ocean,
                Type.Concrete,
                Type.ConcreteCleanWater,
                Type.Kelp,
                Type.Rubble,
                Type.RubbleCleanWater,
                Type.RubbleLagoon,
                Type.Lagoon,
                Type.Coral,
                Type.CoralLabWater,
                Type.OceanRock,
                Type.Mangroves,
                Type.WildlifeBridge,
                Type.Wetland
            };
        /// <summary>
        /// The next tile to enter is read from the last element. The list is replaced by a fresh
        /// path on each tile arrival rather than shortened.
        /// </summary>
        [SerializeField] private List<GameplayTile> pathToTarget;
        
        private GameplayTile _currentTile;
        private GameplayTile _homeTile;
        /// <summary>
        /// Seconds since leaving _currentTile; _moveTime / MoveSpeed is the interpolation factor
        /// toward the next tile.
        /// </summary>
        private float _moveTime;
        /// <summary>
        /// While positive, FixedUpdate only counts it down and does nothing else; set to 3.6 after
        /// a recycle.
        /// </summary>
        private float _moneyAnimationTimer = 0;
        private float _resetTimer = 0;
        private float _arrowTimer = 0;
        private GameplayTile _prevTile;
        private float _lookForNewTargetTimer;
        /// <summary>
        /// Seconds per tile at normal speed. MoveSpeed divides it by the speed multiplier, so a
        /// multiplier of 2 gives 0.1 s per tile.
        /// </summary>
        private float _baseMoveSpeed = 0.2f;

        public GameplayTile CurrentTile => _currentTile;
        private float MoveSpeed => _baseMoveSpeed / TimeControl.RecyclingSpeedMultiplier;

        /// <summary>
        /// While true, FixedUpdate skips all movement and targeting; set on entering a pound lock
        /// and cleared by ExitLock or LockControlTimeout.
        /// </summary>
        [HideInInspector]
        public bool IsControlledByLock;

        public bool IsAtHome => _currentTile == _homeTile;

        private void Start()
        {
            // Clearing target first means UpdateCurrentTile only records the home tile and
            // computes no path.
            target = null;
            UpdateCurrentTile(Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(transform.position.x, transform.position.z));
            _homeTile = _currentTile;
            _resetTimer = 0;
            Utils.MonoSingleton<UIHandler>.Instance.noPathArrow.SetTarget(this.transform, Vector3.up);
            Utils.MonoSingleton<UIHandler>.Instance.noPathArrow.gameObject.SetActive(false);
            // Registers this boat with the GameController; the no-path arrow is attached to the
            // boat but starts hidden.
            Utils.MonoSingleton<GameController>.Instance.waterRecycler = this;
            _lookForNewTargetTimer = 0;
            Utils.MonoSingleton<ProgressionInterfaceHandler>.Instance.ShowRecyclingSpeedPanel();
        }

        private void FixedUpdate()
        {
            if (_moneyAnimationTimer > 0)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
                _moneyAnimationTimer -= Time.deltaTime;
                return;
            }
            
            //recon & path
            if (IsControlledByLock)
            {
                return;
            }

            if (!target)
            {
                // Limits the nearest-port search to four times a second while there is no target.
                _lookForNewTargetTimer -= Time.deltaTime;
                if (_lookForNewTargetTimer <= 0)
                {
                    _lookForNewTargetTimer = 0.25f;
                    UpdateTarget();
                }
            }

            if (pathToTarget != null && pathToTarget.Count > 0)
            {
                MoveToNextTileInPath();
            }
            else
            {
                boat.Play("Boat Idle");
            }

            if (target && target != _homeTile)
            {
                // Looks up the target again from the map by its X and Z and checks for a building
                // there; if the building has gone, the path is cleared and a new search follows.
                GameplayTile currentTarget = Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(target.X, target.Z);
                if (!Utils.MonoSingleton<MapController>.Instance.GetViewBuildingAt(currentTarget))
                {
                    ResetPath();
                }
                else if (_currentTile == currentTarget)
                {
                    RecycleAtTargetPoint(currentTarget);
                }
            }
            else if (_currentTile == _homeTile && target == _homeTile)
            {
                ResetPath();
            }

            // Stuck detection: the boat is on the same tile as in the previous step. Both timers
            // reach 3 s together, so the path is reset and, away from home, the no-path arrow is
            // shown.
            if (_prevTile == _currentTile)
            {
                _resetTimer += Time.deltaTime;
                _arrowTimer += Time.deltaTime;
                if (_resetTimer >= 3)
                {
                    _resetTimer = 0;
                    ResetPath();
                }

                if (_arrowTimer >= 3 && _currentTile != _homeTile)
                {
                    _arrowTimer = 0;
                    Utils.MonoSingleton<UIHandler>.Instance.noPathArrow.gameObject.SetActive(true);
                }
            }
            else
            {
                _arrowTimer = 0;
                Utils.MonoSingleton<UIHandler>.Instance.noPathArrow.gameObject.SetActive(false);
                _resetTimer = 0;
            }
            
            //boat bob
            Vector3 lp = boat.transform.localPosition;
            // Bobs by 0.01 units at 4 radians per second around the configured offset.
            lp.y = Mathf.Sin(Time.time * 4f) * 0.01f + boatYOffset;
            boat.transform.localPosition = lp;
            
            // Must come last so the next step compares against this step's tile.
            _prevTile = _currentTile;
        }

        private void ResetPath()
        {
            _moveTime = 0;
            target = null;
            pathToTarget = new List<GameplayTile>();
        }

        /// <summary>
        /// Recycles the buildings in a circle of the port building's range around the port tile,
        /// runs the command, then plays a tornado, poof and sound for each building that
        /// FinishRecycling returns. The 3.6 s money timer freezes FixedUpdate slightly longer than
        /// the coroutine's 3.2 s plus 0.3 s.
        /// </summary>
        private void RecycleAtTargetPoint(GameplayTile targetTile)
        {
            print($"Recycle at point {targetTile.X},{targetTile.Z}");
            Tile t = Utils.MonoSingleton<MapController>.Instance.MapState.GetTile(targetTile.X, targetTile.Z);

            HashSet<Building> poppingGlobalSet;
            Command command = new Command(RecyclingHelper.GetLoadingPortRecyclingDeltasInCircle(
                Utils.MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(t).Range, t, out poppingGlobalSet));
            // Item1 is the money passed on to the delayed command; Item2 holds the buildings that
            // get effects below.
            System.Tuple<int, HashSet<Building>> result = RecyclingHelper.FinishRecycling(command, new Building[] { });

            Utils.MonoSingleton<GameController>.Instance.ExecuteCommand(command);
            
            _moneyAnimationTimer = 3.6f;
            
            foreach (Building building in result.Item2)
            {
                GameplayTile tile = Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(building.x, building.z);
                Utils.MonoSingleton<ResourceTornadoHandler>.Instance.SendResourcesFromAtoB(tile.GetSurfacePosition(), transform.position.PlusY(1), 0f);
                Utils.MonoSingleton<MapSyncController>.Instance.ManuallySyncBuildingTiles(building);
                int radius = Mathf.Max(building.Footprint.x, building.Footprint.y);
                Utils.MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(tile.GetSurfacePosition(), radius);
                ScriptableObjectSingleton<AudioHolder>.Instance.generalRecycle.Play();

            }

            targetTile.GetComponentInChildren<ViewLoadingPort>().PlayLoadingAnim();
            ScriptableObjectSingleton<AudioHolder>.Instance.loadingPortRecycle.Play();
            StartCoroutine(ResourceTornadoDelayed(t, result.Item1));
        }

        /// <summary>
        /// After 3.2 s, runs a radius-1 recycling command for the LoadingPort type around the port
        /// tile, carrying the first recycle's money as its currency delta. It then refreshes the
        /// interface and re-syncs the boat's tile.
        /// </summary>
        private IEnumerator<YieldInstruction> ResourceTornadoDelayed(Tile t, int moneyAmount)
        {
            yield return new WaitForSeconds(3.2f);
            
            HashSet<Building> _;
            Command command = new Command(RecyclingHelper.GetRecyclingDeltasInCircle(
                1, t, out _, Type.LoadingPort));
            command.currencyDelta = moneyAmount;

            Utils.MonoSingleton<GameController>.Instance.ExecuteCommand(command);
            Utils.MonoSingleton<InterfaceController>.Instance.UpdateInterfaceWithCommand(command);
            Utils.MonoSingleton<ParticleEffectsHandler>.Instance.PlayBuildingRecyclePoof(transform.position, 1);
            Utils.MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(_currentTile.X, _currentTile.Z));
            // Clearing the target lets FixedUpdate search for the next port once the money timer
            // runs out.
            target = null;
            
            yield return new WaitForSeconds(0.3f);
            
            Utils.MonoSingleton<ResourceTornadoHandler>.Instance.SendResourceBackToCurrencyPointLots(transform.position, transform.position.PlusY(5));
        }

        /// <summary>
        /// Every tile arrival resets the move timer and, when there is a target, computes a new
        /// path from the new tile.
        /// </summary>
        private void UpdateCurrentTile(GameplayTile newTile)
        {
            _currentTile = newTile;
            _moveTime = 0;

            if (target != null)
            {
                pathToTarget = Pathfinder.Pathfind(
                    _currentTile,
                    Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(target.X, target.Z),
                    false,
                    false,
                    false,
                    false,
                    PathableTypes); // Update pathing when reached a new tile.
            }
        }

        /// <summary>
        /// While _moveTime is below MoveSpeed, the boat is lerped from the current tile toward the
        /// last path tile. After that, if its position now maps to a different tile, that tile
        /// becomes current, which repaths and zeroes the timer. Otherwise the timer is stepped back
        /// so the next step lerps again. Example: at 0.2 s per tile and a 0.02 s step, the boat is
        /// lerped over about ten steps.
        /// </summary>
        private void MoveToNextTileInPath()
        {
            GameplayTile currentPathTile = Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(transform.position.x, transform.position.z);
            _moveTime = _moveTime + Time.deltaTime;

            if (_moveTime < MoveSpeed)
            {
                GameplayTile nextPathTile = pathToTarget[pathToTarget.Count - 1];
                // Entering a pound lock hands control to the lock and schedules the 10 s fallback;
                // the boat does not move this step.
                if (nextPathTile.type == Type.PoundLock)
                {
                    IsControlledByLock = true;
                    Invoke(nameof(LockControlTimeout), 10);
                    nextPathTile.GetComponentInChildren<ViewPoundLock>().StartLockAnim(this);
                    return;
                }
                RotateToFaceMovement(nextPathTile.GetSurfacePosition());
                // Inside a lock the move starts from the lock's water surface rather than the tile
                // surface.
                Vector3 currentPos = _currentTile.type == Type.PoundLock ? Utils.MonoSingleton<MapController>.Instance.GetViewBuildingAt(_currentTile).GetComponent<ViewPoundLock>().water.transform.position : _currentTile.GetSurfacePosition();
                transform.position = Vector3.Lerp(currentPos, nextPathTile.GetSurfacePosition(), _moveTime / MoveSpeed);
                boat.Play("Boat Move");
                return;
            }
            if (currentPathTile != _currentTile)
            {
                UpdateCurrentTile(currentPathTile);
            }
            else
            {
                // Undoes this step's increment so the timer stays at the threshold until the boat
                // is found on a new tile.
                _moveTime -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Called by a pound lock to return control: sets the new tile, which repaths, and cancels
        /// any pending timeout.
        /// </summary>
        public void ExitLock(GameplayTile newCurrentTile)
        {
            UpdateCurrentTile(newCurrentTile);
            if (IsInvoking(nameof(LockControlTimeout)))
            {
                CancelInvoke(nameof(LockControlTimeout));
            }
            IsControlledByLock = false;
        }

        private void LockControlTimeout()
        {
            IsControlledByLock = false;
        }

        public void RotateToFaceMovement(Vector3 facing)
        {
            Vector3 direction = (facing.WithY(0) - _currentTile.GetSurfacePosition().WithY(0)).normalized;
            // Direction is flattened to the xz plane; the boat turns at most 10 radians per
            // second, scaled by the recycling speed multiplier.
            Vector3 newDirection = Vector3.RotateTowards(transform.forward, direction, 10 * Time.deltaTime * TimeControl.RecyclingSpeedMultiplier, 0);
            transform.rotation = Quaternion.LookRotation(newDirection);
        }

        /// <summary>
        /// Picks the port with the least straight-line distance between its grid x,z and the boat's
        /// world x,z, skipping null entries. On a tie the first port found is kept.
        /// </summary>
        private void UpdateTarget()
        {
            // Find closest dumpster.
            GameplayTile closestDumpster = null;
            float distance = float.MaxValue;
            foreach (LoadingPort dumpster in Utils.MonoSingleton<MapController>.Instance.MapState.LoadingPorts)
            {
                if (dumpster == null) continue;
                
                float dist = Vector2.Distance(
                    new Vector2(dumpster.x, dumpster.z),
                    new Vector2(transform.position.x, transform.position.z));

                if (dist < distance)
                {
                    distance = dist;
                    closestDumpster = Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(dumpster.x, dumpster.z);
                }
            }

            // Pathfind to closest dumpster.
            if (closestDumpster != null)
            {
                _moveTime = 0;
                target = closestDumpster;

                Tile closestTile = Utils.MonoSingleton<MapController>.Instance.MapState.GetTile(closestDumpster.X, closestDumpster.Z);
                
                // The port path passes true for the second and fourth Pathfind flags, while the
                // path home passes false for all four.
                pathToTarget = Pathfinder.Pathfind(
                    _currentTile,
                    Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(target.X, target.Z),
                    false,
                    true,
                    false,
                    true,
                    PathableTypes);
            }
            else if (_currentTile != _homeTile)
            {
                _moveTime = 0;
                target = _homeTile;
                pathToTarget = Pathfinder.Pathfind(
                    _currentTile,
                    Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(_homeTile.X, _homeTile.Z),
                    false,
                    false,
                    false,
                    false,
                    PathableTypes);
            }
        }

        public static bool CanBePathedTo(Type type)
        {
            return PathableTypes.Contains(type);
        }
    }
}
