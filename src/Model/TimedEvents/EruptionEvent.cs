/*
 * Warns of, then carries out, an eruption at a random spot on the map. WarnAboutNextEvent picks a
 * center tile and stores the gameplay tiles in a filled circle of radius 2 around it. ExecuteEvent
 * uses both stored fields, so it must run after the warning. It builds one Command that burns or
 * turns to rock the circle's tiles and stamps a fissure footprint. It then runs that command,
 * places the fissure building and resyncs each affected tile. The stored tile set is emptied after
 * each eruption.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Model.Buildings;
using Model.Buildings.Nature;
using Model.Commands;
using UnityEngine;
using Utils;
using View.Tiles.Gameplay;
using View.Tiles.New.Landscape;
using Type = Model.Type;

namespace Model.TimedEvents
{
    public class EruptionEvent : TimedEvent
    {
        /// <summary>
        /// Filled by WarnAboutNextEvent and replaced with an empty set at the end of ExecuteEvent.
        /// </summary>
        private HashSet<GameplayTile> _willErupt;

        private Tile _center;
        public EruptionEvent(float secondsOfWarning, FloatRange timeBetweenEvents, string textKey) : base(secondsOfWarning, timeBetweenEvents, textKey)
        {
        }

        public override void WarnAboutNextEvent()
        {
            base.WarnAboutNextEvent();
            // The integer Random.Range excludes its maximum, so each coordinate falls in
            // 2..MapSize-3, two cells in from every edge.
            _center = MonoSingleton<MapController>.Instance.MapState.GetTile(
                UnityEngine.Random.Range(2, Config.GameConstants.MapSize - 2), UnityEngine.Random.Range(2, Config.GameConstants.MapSize - 2));
            var filledCircle =
                CartesianUtils.GetFilledCircle(2f,
                    new Vector2Int(_center.x, _center.z));
            _willErupt = new HashSet<GameplayTile>();
            foreach (var v in filledCircle)
            {
                var tile = MonoSingleton<MapController>.Instance.GetGameplayTile(v.x, v.y);
                // Cells that have no gameplay tile are left out of the set.
                if (tile)
                {
                    _willErupt.Add(tile);
                }
            }
        }

        public override void ExecuteEvent()
        {
            base.ExecuteEvent();
            MonoSingleton<HighlightHandler>.Instance.ClearWarningTiles();
            // The fissure's origin sits one cell below the center on both x and z.
            var fissure =
                (Fissure) BuildingFactory.CreateBuilding(Type.Fissure, _center.x - 1, _center.z - 1);
            var command = new Command(fissure);
            foreach (var tile in _willErupt)
            {
                var worldTile = MonoSingleton<MapController>.Instance.MapState.GetTile(tile.X, tile.Z);
                var chance = UnityEngine.Random.value;
                // Water-textured tiles are skipped. Otherwise, a roll below 0.5 records a delta
                // that keeps the tile's current type with fixed extra arguments and sets the tile
                // burning. A roll from 0.5 up to but not including 1 turns the tile to Rock.
                // Random.value can return exactly 1, which leaves the tile as it is.
                if (!tile.type.IsWaterTextureType())
                {
                    if (chance < .5f)
                    {
                        command.deltas.Add(new Delta(worldTile, worldTile.type, null, null, -99, null, null, true, -98, -1, -1, 1));
                        MonoSingleton<MapController>.Instance.GetGameplayTile(worldTile.x, worldTile.z).burnable
                            .StartBurning();
                    }
                    else if (chance < 1f)
                    {
                        command.deltas.Add(new Delta(worldTile, Type.Rock));
                    }
                }
            }

            // Each footprint cell that MapState holds gets a Fissure delta at the fissure's
            // height; cells beyond the map are skipped.
            for (int x = 0; x < fissure.Footprint.x; x++)
            {
                for (int z = 0; z < fissure.Footprint.y; z++)
                {
                    Tile tile = MonoSingleton<MapController>.Instance.MapState.GetTile(fissure.x + x,
                        fissure.z + z);

                    if (tile == null) continue;
                    
                    command.deltas.Add(new Delta(tile, Type.Fissure, newHeight: fissure.Height));
                }
            }
            // The single command carrying every delta runs before the fissure building is placed.
            // Only after both are the circle's tiles synced one by one.
            MonoSingleton<GameController>.Instance.ExecuteCommand(command);
            MonoSingleton<GameController>.Instance.PlaceBuilding(fissure);
            foreach (var tile in _willErupt)
            {
                MonoSingleton<MapSyncController>.Instance.ManuallySyncTile(new Vector2Int(tile.X, tile.Z));
            }
            _willErupt = new HashSet<GameplayTile>();
        }
    }
}
