/*
 * Spreads tile simulation over time by shuffling every map coordinate into numbered buckets and
 * handling one bucket per tick of timeBetweenUpdates seconds, once MapController reports it is
 * initialized. Each tick runs tile rules on unlocked tiles, feeds herd evaluation, and syncs the
 * view of any tile whose model differs. It then applies the tick's queued deltas as one command. A
 * sync that finds a difference zeroes the pass counter. After more than numberOfDivisions ticks
 * without one, a one-time stable pass refreshes caches, buildings, progression and meshes, and
 * locked tiles are later cleared on a countdown.
 */
using System.Collections.Generic;
using Config;
using Controller.Map;
using Framework;
using Lib.View;
using Model;
using Model.Buildings;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Buildings;
using View.Handlers;
using View.Tiles.Gameplay;

namespace Controller
{
    public class MapSyncController : MonoSingleton<MapSyncController>
    {
        /// <summary>
        /// Number of buckets and also the stability threshold. It must be positive: with zero, the
        /// first bucket test compares against NaN, no bucket is created and the first Add throws.
        /// </summary>
        [SerializeField]
        private float numberOfDivisions;

        /// <summary>
        /// Seconds between bucket ticks; also the step by which both lock-clear timers count down
        /// in SystemStable.
        /// </summary>
        [SerializeField]
        private float timeBetweenUpdates;

        /// <summary>
        /// Buckets keyed consecutively from 1, each holding a disjoint share of the shuffled
        /// coordinates; key order is processing order.
        /// </summary>
        private Dictionary<int, List<Vector2Int>> _indices;

        private float _deltaTime;
        private int _currentIdx = 1;

        private HashSet<Vector2Int> _lockedTiles;

        /// <summary>
        /// Lock count from the end of the previous tick; starting at -1 guarantees no match before
        /// a real count has been recorded.
        /// </summary>
        private int _prevLockCount = -1;

        /// <summary>
        /// True from the first stable pass until Reset; it does not turn false again when tiles
        /// change.
        /// </summary>
        public bool IsStable => _hasRunThisRound;

        private void Start()
        {
            var mapCount = GameConstants.MapSize * GameConstants.MapSize;

            var points = new List<Vector2Int>();
            for (var x = 0; x < GameConstants.MapSize; x++)
            {
                for (var z = 0; z < GameConstants.MapSize; z++)
                {
                    points.Add(new Vector2Int(x, z));
                }
            }

            points.Shuffle();

            _indices = new Dictionary<int, List<Vector2Int>>();
            var index = 0;
            for (var i = 0; i < mapCount; i++)
            {
                // A new bucket opens each time i reaches the next multiple of mapCount /
                // numberOfDivisions. With 16 tiles and 4 divisions, buckets 1 to 4 open at i = 0,
                // 4, 8 and 12. A fractional 2.5 opens buckets at 0, 7 and 13, giving three.
                if (i >= mapCount * index / numberOfDivisions)
                {
                    index += 1;
                    _indices[index] = new List<Vector2Int>();
                }

                _indices[index].Add(points[i]);
            }

            // The tick, LockTile and AddToTileDeltas all need these, so Start must run first;
            // SyncTile alone tolerates a missing lock set.
            _lockedTiles = new HashSet<Vector2Int>();
            _tileRuleDeltas = new List<Delta>();
            _tileRuleDeltaCallbacks = new Dictionary<Delta, System.Action>();
        }

        private void Update()
        {
            if (!MonoSingleton<MapController>.Instance.Initialized)
            {
                return;
            }

            _deltaTime += Time.deltaTime;

            // At most one tick runs per frame, and subtracting the interval rather than zeroing
            // keeps the remainder, so a backlog drains one bucket per frame.
            if (_deltaTime > timeBetweenUpdates)
            {
                // The returned flag decides whether this tick's tiles join a herd evaluation,
                // which is finished after the loop.
                var isNewHerdEvalRound = AnimalsHandler.Instance.StartNewHerdEvaluation();

                _deltaTime -= timeBetweenUpdates;

                // Currency adjustments are summed from zero each tick, so only those added after
                // this point reach this tick's command.
                _tileRuleCurrencyDelta = 0;

                foreach (var point in _indices[_currentIdx])
                {
                    // Locked tiles get no rules, no herd entry and no sync.
                    if (!_lockedTiles.Contains(point))
                    {
                        RunTileRules(point);
                        if (isNewHerdEvalRound)
                        {
                            AnimalsHandler.Instance.AddTileToHerdEvaluation(point);
                        }
                        SyncTile(point, false);
                        SyncIdealVisuals(point);
                    }
                }

                if (_tileRuleDeltas.Count > 0)
                {
                    // Deltas queued through AddToTileDeltas during the pass are applied together
                    // after every tile in the bucket has run its rules.
                    RunTileDeltas();
                }

                if (isNewHerdEvalRound)
                {
                    AnimalsHandler.Instance.FinishNewHerdEvaluation();
                }

                _currentIdx += 1;
                _sameCount += 1;
                // Keys are consecutive from 1, so the first missing key ends a pass and wraps back
                // to bucket 1.
                if (!_indices.ContainsKey(_currentIdx))
                {
                    _currentIdx = 1;
                }
                // if a full round has been run with no changes: system is stable, update locks
                if (_sameCount > numberOfDivisions)
                {
                    // With 4 divisions this first runs on the fifth consecutive tick without a
                    // changed tile. It then runs every tick until a sync resets the count.
                    SystemStable();
                }
                // Stored after SystemStable, so SystemStable compares the current lock count with
                // the count from the previous tick.
                _prevLockCount = _lockedTiles.Count;
            }
        }

        /// <summary>
        /// Called every tick while stable. The first call after startup or Reset does the one-time
        /// work. Each call then advances the lock-clear countdown, but only when locks exist and
        /// their count matched the previous tick.
        /// </summary>
        private void SystemStable()
        {
            if (!_hasRunThisRound)
            {
                _hasRunThisRound = true;
                MonoSingleton<MapController>.Instance.MapState.RefreshCache();
                if (AnimalsHandler.Instance)
                {
                    AnimalsHandler.Instance.UpdateAllHerdTerritory();
                }

                ForceSyncBuildings();
                MonoSingleton<GameController>.Instance.SyncProgression();
                MonoSingleton<MeshCombiningHandler>.Instance.Run();
                Debug.Log("System stable".Green());
            }

            // If the system is stable, and there are locked tiles, and the number of locked
            // tiles has not changed, run the lock clear logic
            if (_lockedTiles.Count > 0 && _prevLockCount == _lockedTiles.Count)
            {
                // Returning before either timer is decremented pauses the countdown instead of
                // restarting it.
                if (MonoSingleton<MapController>.Instance.GetMonorailVehicleCount() > 0)
                {
                    // If there are rail cars in motion: do not clear terrain with locked tiles
                    return;
                }
                // The delay from DisableClearTimerFor is used up first; 1 second with a 0.25
                // second interval holds off the main countdown for four qualifying ticks.
                if (_disableClearTimer > 0.0f)
                {
                    _disableClearTimer -= timeBetweenUpdates;
                    return;
                }
                // With the 5 second LockClearTimer and a 0.5 second interval, locks clear on the
                // tenth qualifying tick; any changed tile in between re-arms this timer through
                // SyncTile.
                _lockClearTimer -= timeBetweenUpdates;
                if (_lockClearTimer <= 0.0f)
                {
                    ClearLockedTiles();
                }
            }
        }

        private void ClearLockedTiles()
        {
            _lockClearTimer = LockClearTimer;
            print($"Clear all locked tiles".Magenta().Bold());
            _lockedTiles.Clear();
        }

        /// <summary>
        /// Lets the next stable pass repeat the one-time work and re-arms the lock countdown.
        /// _sameCount is untouched, so an already stable system repeats that work on the next tick.
        /// </summary>
        public void Reset()
        {
            _hasRunThisRound = false;
            ResetLockClearTimer();
        }

        /// <summary>
        /// Returns false both when the tile already matches and when SyncGameplayTile reports
        /// false. Only a detected difference unlocks the tile, re-arms the lock timer and marks the
        /// system unstable.
        /// </summary>
        private bool SyncTile(Vector2Int point, bool isUndo, bool minorEvent = false)
        {
            if (MonoSingleton<MapController>.Instance.IsGameplayTileDifferentToTile(point))
            {
                // The null check lets manual syncs run before Start has created the set.
                if (_lockedTiles != null && _lockedTiles.Contains(point))
                {
                    _lockedTiles.Remove(point);
                }

                ResetLockClearTimer();
                _sameCount = 0; // System is unstable, reset the count of subsequent re-runs with no changes
                return MonoSingleton<MapController>.Instance.SyncGameplayTile(point, isUndo, minorEvent);
            }
            return false;
        }

        private void SyncIdealVisuals(Vector2Int point)
        {
            var tile = MonoSingleton<MapController>.Instance.GetGameplayTile(point);
            if (tile)
            {
                tile.CellVisuals.SyncIdealVisuals();
            }
        }

        public bool ManuallySyncTile(Vector2Int point, bool isUndo = false)
        {
            return SyncTile(point, isUndo);
        }

        /// <summary>
        /// Covers the footprint from building.x, building.z in +x and +z, and keeps syncing after a
        /// failure. The result is false if any tile was unchanged or failed, so a fully unchanged
        /// footprint also gives false.
        /// </summary>
        public bool ManuallySyncBuildingTiles(Building building, bool isUndo = false)
        {
            var success = true;
            for (var x = 0; x < building.Footprint.x; x++)
            {
                for (var z = 0; z < building.Footprint.y; z++)
                {
                    if (!ManuallySyncTile(new Vector2Int(building.x + x, building.z + z), isUndo))
                    {
                        success = false;
                    }
                }
            }
            return success;
        }

        public void ForceSyncAllTiles()
        {
            // Zeroing the accumulator pushes the next scheduled tick a full interval away.
            _deltaTime = 0f;
            print($"Force sync all tiles".Yellow().Bold());
            // Visits every bucket and therefore every map point, ignoring locks, with isUndo true
            // for each sync.
            foreach (var indices in _indices)
            {
                foreach (var point in indices.Value)
                {
                    var gameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.y);
                    gameplayTile.burnable.ImmediatelySyncBurning();
                    SyncTile(point, true);
                    if (gameplayTile.type.IsBuilding() || MonoSingleton<MapController>.Instance.GetViewBuildingAt(gameplayTile) != null)
                    {
                        MonoSingleton<MapController>.Instance.SyncBuildings(MonoSingleton<MapController>.Instance.MapState.GetTile(point.x, point.y), gameplayTile, true);
                    }
                }
            }
            ClearLockedTiles();
        }

        /// <summary>
        /// Unlike ForceSyncAllTiles, this only syncs buildings, skips locked tiles and passes false
        /// to SyncBuildings.
        /// </summary>
        private void ForceSyncBuildings()
        {
            foreach (var indices in _indices)
            {
                foreach (var point in indices.Value)
                {
                    if (!_lockedTiles.Contains(point))
                    {
                        var gameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(point.x, point.y);
                        var tile = MonoSingleton<MapController>.Instance.MapState.GetTile(point.x, point.y);
                        // A tile qualifies when either the model or the view side has a building
                        // type or a building object.
                        if (gameplayTile.type.IsBuilding() || MonoSingleton<MapController>.Instance.GetViewBuildingAt(gameplayTile) != null || tile.type.IsBuilding() || MonoSingleton<MapController>.Instance.MapState.GetBuildingAt(tile) != null)
                        {
                            var viewBuilding = MonoSingleton<MapController>.Instance.GetViewBuildingAt(gameplayTile);
                            // The three nested checks together mean: sync unless a view building
                            // exists whose type is Exploder, AlgaeGreenhouseWater or Sandbank.
                            if (!viewBuilding || viewBuilding.type != Model.Type.Exploder) // Exploders need to not be checked, since they can remove themselves!
                            {
                                if (!viewBuilding || viewBuilding.type != Model.Type.AlgaeGreenhouseWater)
                                {
                                    if (!viewBuilding || viewBuilding.type != Model.Type.Sandbank)
                                    {
                                        MonoSingleton<MapController>.Instance.SyncBuildings(tile, gameplayTile, false);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void RunTileRules(Vector2Int point)
        {
            // In Update, the SyncTile call after this pushes any resulting model change to the
            // view.
            TileRules.RunTileRules(MonoSingleton<MapController>.Instance.MapState.GetTile(point.x, point.y));
        }

        public void LockTile(Vector2Int p)
        {
            // A set, so locking twice needs only one unlock.
            _lockedTiles.Add(p);
        }

        public void UnlockTile(Vector2Int p)
        {
            if (IsTileLocked(p))
            {
                _lockedTiles.Remove(p);
            }
        }

        public bool IsTileLocked(Vector2Int p)
        {
            return _lockedTiles.Contains(p);
        }

        public void LockTile(int x, int z)
        {
            LockTile(new Vector2Int(x, z));
        }

        /// <summary>
        /// Replaces any remaining delay rather than adding to it; it only counts down on stable
        /// ticks that reach the lock-clear branch.
        /// </summary>
        public void DisableClearTimerFor(float seconds)
        {
            _disableClearTimer = seconds;
        }

        public void ResetLockClearTimer()
        {
            _lockClearTimer = LockClearTimer;
        }

        #region Batched deltas

        private const float LockClearTimer = 5f;
        private float _disableClearTimer;

        private float _lockClearTimer = LockClearTimer;

        private List<Delta> _tileRuleDeltas;
        /// <summary>
        /// Optional callback per delta, run after the batch command executes and before that
        /// delta's tile is synced.
        /// </summary>
        private Dictionary<Delta, System.Action> _tileRuleDeltaCallbacks;
        private int _tileRuleCurrencyDelta;
        private int _sameCount; // Count the number of subsequent driver loops where no sync/state changes occurred
        private bool _hasRunThisRound;

        /// <summary>
        /// Deltas wait until the end of the next tick's pass. A second callback for an equal delta
        /// key replaces the first. Currency joins the running sum that Update zeroes at the start
        /// of each tick.
        /// </summary>
        public void AddToTileDeltas(Delta delta, int currencyAdjustment = 0, System.Action callback = null)
        {
            _tileRuleDeltas.Add(delta);
            if (callback != null)
            {
                _tileRuleDeltaCallbacks[delta] = callback;
            }

            _tileRuleCurrencyDelta += currencyAdjustment;
        }

        private void RunTileDeltas()
        {
            // One command carries the whole batch and its summed currency, so a tick's rule
            // changes execute together.
            var command = new Command(_tileRuleDeltas)
            {
                currencyDelta = _tileRuleCurrencyDelta,
            };

            MonoSingleton<GameController>.Instance.ExecuteCommand(command);
            foreach (var delta in _tileRuleDeltas)
            {
                if (_tileRuleDeltaCallbacks.ContainsKey(delta))
                {
                    _tileRuleDeltaCallbacks[delta]();
                }
                SyncTile(new Vector2Int(delta.x, delta.z), false, delta.minorEvent);
            }
            // Fresh collections rather than Clear, so the list object handed to the command is not
            // emptied afterwards.
            _tileRuleDeltas = new List<Delta>();
            _tileRuleCurrencyDelta = 0;
            _tileRuleDeltaCallbacks = new Dictionary<Delta, System.Action>();
        }

        #endregion
    }
}
