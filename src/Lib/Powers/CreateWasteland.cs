/*
 * Degrades the tiles within Range of HitTile, all in one command: rivers dry out, clean ocean
 * turns dirty, and other eligible tiles become wasteland.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Model;
using Model.Commands;
using UnityEngine;
using Utils;
using View;
using Type = Model.Type;

namespace Lib.Powers
{
    public class CreateWasteland : ChangeTerrain
    {
        public override void ChangeTiles()
        {
            // Tiles that are already degraded are skipped and add no delta. River and Ocean stay
            // eligible so the branches below can convert them.
            _disregardedTypes = new List<Model.Type>
            {
                Model.Type.Wasteland,
                Model.Type.DryRiverbed,
                Model.Type.DirtyOcean,
                Model.Type.Rock
            };
            List<Delta> deltas = new List<Delta>();

            foreach (var tile in GetTilesInCircle(Range, HitTile))
            {
                Tile tt = MonoSingleton<MapController>.Instance.MapState.GetTile(tile.X, tile.Z);
                if (!_disregardedTypes.Contains(tile.type) && tile.Building == null)
                {
                    if (tile.type == Model.Type.River)
                    {
                        deltas.Add(new Delta(tt, Type.DryRiverbed));
                    }
                    else if (tile.type == Model.Type.Ocean)
                    {
                        deltas.Add(new Delta(tt, Type.DirtyOcean));
                    }
                    else
                    {
                        deltas.Add(new Delta(tt, Type.Wasteland));
                    }
                }
            }

            Command c = new Command(deltas);
            MonoSingleton<GameController>.Instance.ExecuteCommand(c);
            
            MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
        }
    }
}
