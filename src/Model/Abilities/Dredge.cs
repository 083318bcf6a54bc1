/*
 * Implements the dredge power of an undersea dredger building. Legal targets are water, concrete
 * or rubble tiles of height -1 or -2 that the building's pathable pylons cover, minus the tiles of
 * the dredger's own circle. From a target, a seeded random flood fill picks such tiles within
 * radius 10 and emits a Wasteland delta for each until a budget of 145 depth units is spent. Every
 * tile of the dredger circle also gets a delta one height lower. The same deltas drive the hover
 * preview and, on activation, are handed to the view dredger component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Controller;
using Controller.Map;
using Data;
using Framework;
using Model.Buildings;
using Model.Buildings.Tier1;
using Model.Buildings.Tier2;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Buildings;
using View.Buildings.Tier1;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;

namespace Model.Abilities
{
    public class Dredge : Ability
    {
        /// <summary>
        /// Budget for the flood fill, where each accepted tile spends its depth of 1 or 2. That
        /// gives at most 145 tiles, and at least 73 unless the fill runs out of tiles first.
        /// </summary>
        private int _targetFill = 145;
        /// <summary>
        /// Radius around the target that the flood fill may not leave.
        /// </summary>
        private int _maxRad = 10;

        public Dredge(AbilityData data, ViewBuilding sourceBuilding) : base(data, sourceBuilding)
        {
        }

        protected override HashSet<GameplayTile> GetPossibleTargetTiles()
        {
            var result = new HashSet<GameplayTile>();
            // The source building must be castable to MonorailPylon, or this throws
            // InvalidCastException.
            var pylon = (MonorailPylon)SourceBuilding.UnderlyingBuilding;
            var dredgeTiles = this.CalculateDredgeCircle();
            var relevantTiles = pylon.GetTilesCoveredByPylons(pylon.GetPathablePylons());
            foreach (var tile in relevantTiles)
            {
                if (TileTypeCheck(tile) && TileHeightCheck(tile))
                {
                    var gameplayTile = MonoSingleton<MapController>.Instance.GetGameplayTile(tile.x, tile.z);
                    // Tiles inside the dredger's own circle are never targets.
                    if (!dredgeTiles.Contains(gameplayTile))
                    {
                        result.Add(gameplayTile);
                    }
                }
            }
            return result;
        }

        protected override HashSet<GameplayTile> GetAffectedTargetTiles()
        {
            // A valid target previews the tiles its deltas change outside the dredger circle.
            // Otherwise only the hovered tile is returned, which UpdateTargetTile draws in the
            // invalid colour.
            if (this.IsCurrentTargetValid())
            {
                return GetAffectedTiles();
            }
            var result = new HashSet<GameplayTile>();
            result.Add(TargetTile);
            return result;
        }

        public override void ActivateAbility()
        {
            // Deselects at once instead of after the base's delay and does not call the base, so
            // no cost command is run here. The target and deltas are handed to the
            // ViewUnderseaDredger component on the source building.
            MonoSingleton<SelectionHandler>.Instance.DeselectCurrentAbility(false);
            CreateLeafTornado();
            MonoSingleton<GameController>.Instance.GameState.buildingUnlocksAuxState.UseAbility(Data.abilityType);

            SourceBuilding.GetComponent<ViewUnderseaDredger>().Dredge(TargetTile, GetDredgeDeltas());
        }

        private HashSet<GameplayTile> CalculateDredgeCircle()
        {
            var dredger = (UnderseaDredger)SourceBuilding.UnderlyingBuilding;
            var result = new HashSet<GameplayTile>();
            // The circle is centred one tile over in x and z from the dredger's stored position,
            // and its radius is the remaining dredge count.
            var centerTile = MonoSingleton<MapController>.Instance.GetGameplayTile(dredger.x + 1, dredger.z + 1);
            var tilesInCircle = GetTilesInCircle(dredger.GetRemainingDredgeCount(), centerTile);
            foreach (var tile in tilesInCircle)
            {
                // Only ocean, dirty ocean and dredger tiles within that radius belong to the
                // circle.
                if (tile.type == Type.DirtyOcean || tile.type == Type.Ocean 
                                                      || tile.type == Type.UnderseaDredger)
                {
                    result.Add(tile);
                }
            }

            return result;
        }

        private HashSet<GameplayTile> GetAffectedTiles()
        {
            // Deltas for dredger-circle tiles are filtered out, so the preview shows only the fill
            // area.
            var dredgeCircle = this.CalculateDredgeCircle();
            var result = new HashSet<GameplayTile>();
            foreach (var delta in GetDredgeDeltas())
            {
                if (!dredgeCircle.Contains(MonoSingleton<MapController>.Instance.GetGameplayTile(delta.x, delta.z)))
                {
                    result.Add(MonoSingleton<MapController>.Instance.GetGameplayTile(delta.x, delta.z));
                }
            }

            return result;
        }

        private List<Delta> GetDredgeDeltas()
        {
            List<Delta> toReturn = new();
            // Returns no deltas without a target or for a target outside PossibleTargets; Select
            // must have built that set before this runs.
            if (TargetTile == null)
            {
                return toReturn;
            }

            if (!PossibleTargets.Contains(TargetTile))
            {
                return toReturn;
            }

            var dredgeCircle = this.CalculateDredgeCircle();
            var tileQueue = new Queue<Tile>();
            tileQueue.Enqueue(TargetTile.UnderlyingTile);
            // Guard against runaway looping: after 1001 dequeues it logs an error and stops with
            // the deltas found so far.
            var count = 1000;
            var targetFill = _targetFill;
            var handledTiles = new HashSet<Tile>();
            // Seeded from the target's coordinates, so the same target always gives the same fill
            // and the hover preview matches the activation.
            var random = new System.Random(GetSeedForTile(TargetTile.UnderlyingTile));
            while (targetFill > 0 && tileQueue.Count > 0)
            {
                var currTile = tileQueue.Dequeue();
                bool isInRightTile = TileTypeCheck(currTile);
                bool isInRightHeightKindaPlace = TileHeightCheck(currTile);
                bool wasHandled = handledTiles.Contains(currTile);
                bool isInCircleRange =
                    CartesianUtils.IsPointInsideCircle(TargetTile.X, TargetTile.Z, currTile.x, currTile.z, _maxRad);
                bool isNotInDredgeCircle =
                    !dredgeCircle.Contains(MonoSingleton<MapController>.Instance.GetGameplayTile(currTile.x, currTile.z));
                // A tile is taken once, and only if it is a dredgeable type at a valid depth,
                // within radius 10 of the target and outside the dredger circle. Rejected tiles do
                // not spread the fill.
                if (isInRightTile && isInRightHeightKindaPlace && wasHandled == false && isInCircleRange && isNotInDredgeCircle)
                {
                    // The tile's depth as a positive number: height -2 gives 2, which is
                    // subtracted from the remaining budget.
                    var offset = 0 - currTile.height;
                    toReturn.Add(new Delta(currTile, Type.Wasteland, null, null, 0, null, null, true, -98));
                    handledTiles.Add(currTile);
                    targetFill -= offset;
                    foreach (var neighbour in currTile.Get4Neighbours())
                    {
                        // Each neighbour not already waiting in the queue joins it with 90%
                        // probability, so the fill's shape depends on the seed. A tile that was
                        // dequeued before can be queued again, and the handled set then rejects
                        // it.
                        if (!tileQueue.Contains(neighbour) && random.NextDouble() < 0.9)
                        {
                            tileQueue.Enqueue(neighbour);
                        }
                    }
                }
                
                count--;
                if (count < 0)
                {
                    Debug.LogError("Infinite loop in dredge logic");
                    break;
                }
            }

            // Every dredger-circle tile also gets a delta with its own type and its height lowered
            // by one, whatever the fill produced.
            foreach (var tile in dredgeCircle)
            {
                var mtile = tile.UnderlyingTile;
                toReturn.Add(new Delta(mtile, mtile.type, null, null, mtile.height - 1, null, null, true, -98));
            }

            return toReturn;

        }

        public override string GetDescription()
        {
            var baseString = base.GetDescription();
            var dredger = (UnderseaDredger)SourceBuilding.UnderlyingBuilding;
            int current = dredger.GetRemainingDredgeCount();
            // Shows remaining over maximum dredges, for example 2/5, in green while any remain and
            // in red at zero.
            var colorHex = current > 0 ? Color.green.ToHex() : Color.red.ToHex();
            var countString = $"<color=#{colorHex}>{current}/{dredger.GetMaxDredgeCount()}</color>";
            var remainingString = String.Format(MonoSingleton<StringsController>.Instance.GetStringOrDefault("Power.Dredge.RemainingDredges"),
                countString);
            return baseString + "\n\n" + remainingString;
        }

        public override bool CanActivate()
        {
            // Besides enough currency, at least one dredge must remain.
            return base.CanActivate() && ((UnderseaDredger)SourceBuilding.UnderlyingBuilding).GetRemainingDredgeCount() > 0;
        }
        private bool TileTypeCheck(Tile tile)
        {
            return tile.type == Type.DirtyOcean || tile.type == Type.Concrete || tile.type == Type.Ocean
                   || tile.type == Type.ConcreteCleanWater || tile.type == Type.Rubble 
                   || tile.type == Type.RubbleCleanWater || tile.type == Type.RubbleLagoon;
        }

        private bool TileHeightCheck(Tile tile)
        {
            // For integer heights this accepts only -1 and -2.
            return tile.height < 0 && tile.height > -3;
        }

        private int GetSeedForTile(Tile tile)
        {
            // Combines x and z into the seed: x 2 and z 3 give (713 + 2) * 31 + 3 = 22168.
            var ret = unchecked(23 * 31 + tile.x);
            return ret * 31 + tile.z;
        }
    }
}
