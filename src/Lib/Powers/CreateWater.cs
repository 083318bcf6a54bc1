/*
 * Restores water within Range of HitTile: dry riverbeds become rivers and dirty ocean becomes
 * ocean. All other tiles are left alone.
 */
using System;
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Model;
using Model.Commands;
using UnityEngine;
using Utils;
using View;

namespace Lib.Powers
{
    public class CreateWater : ChangeTerrain
    {
        /// <summary>
        /// An allow list used instead of _disregardedTypes; only these two types, on tiles without
        /// a building, produce a delta.
        /// </summary>
        private List<Model.Type> validTypes = new List<Model.Type>()
        {
            Model.Type.DryRiverbed,
            Model.Type.DirtyOcean
        };

        public override void ChangeTiles()
        {
            List<Delta> deltas = new List<Delta>();

            foreach (var tile in GetTilesInCircle(Range, HitTile))
            {
                Tile tt = MonoSingleton<MapController>.Instance.MapState.GetTile(tile.X, tile.Z);
                if (validTypes.Contains(tile.type) && tile.Building == null)
                {
                    if (tile.type == Model.Type.DryRiverbed)
                    {
                        deltas.Add(new Delta(tt, Model.Type.River));
                    }
                    else
                    {
                        deltas.Add(new Delta(tt, Model.Type.Ocean));
                    }
                }
            }

            Command c = new Command(deltas);
            MonoSingleton<GameController>.Instance.ExecuteCommand(c);
            
            MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
        }
    }
}
