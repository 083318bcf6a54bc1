/*
 * Covers eligible tiles within Range of HitTile with one vegetation type, applied as one command:
 * fynbos normally, or tundra on the PolarVolcano mission.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Model;
using Model.Commands;
using UnityEngine;
using Utils;
using Type = Model.Type;

namespace Lib.Powers
{
    public class CreateFynbos : ChangeTerrain
    {
        public override void ChangeTiles()
        {
            // Unlike the other terrain powers here, this list also excludes Lava, so lava tiles
            // are never overwritten.
            _disregardedTypes = new List<Model.Type>
            {
                Model.Type.River,
                Model.Type.DryRiverbed,
                Model.Type.Ocean,
                Model.Type.DirtyOcean,
                Model.Type.Rock,
                Model.Type.Lava
            };
            
            List<Delta> deltas = new List<Delta>();
            // Chosen once before the loop because it depends only on the mission, not on the tile.
            Type fynbos = Type.Fynbos;
            if (MonoSingleton<GameController>.Instance.GameState.missionKey == Mission.PolarVolcano)
            {
                fynbos = Type.Tundra;
            }

            foreach (var tile in GetTilesInCircle(Range, HitTile))
            {
                Tile tt = MonoSingleton<MapController>.Instance.MapState.GetTile(tile.X, tile.Z);
                if (!_disregardedTypes.Contains(tile.type) && tile.Building == null)
                {
                    deltas.Add(new Delta(tt, fynbos));
                }
            }

            Command c = new Command(deltas);
            MonoSingleton<GameController>.Instance.ExecuteCommand(c);
            
            MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
        }
    }
}
