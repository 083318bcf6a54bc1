/*
 * Turns every tile within Range of HitTile that is not water or rock and has no building into ash,
 * or into dead forest where the tile has a tree. All changes are applied as one command.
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
using View.Tiles.Gameplay;
using Type = Model.Type;

namespace Lib.Powers
{
    public class CreateAsh : ChangeTerrain
    {
        public override void ChangeTiles()
        {
            _disregardedTypes = new List<Model.Type>
            {
                Model.Type.River,
                Model.Type.DryRiverbed,
                Model.Type.Ocean,
                Model.Type.DirtyOcean,
                Model.Type.Rock
            };
            
            List<Delta> deltas = new List<Delta>();

            foreach (var tile in GetTilesInCircle(Range, HitTile))
            {
                // Conditions are read from the gameplay tile, but each Delta targets the matching
                // model tile, looked up by the same X and Z.
                Tile tt = MonoSingleton<MapController>.Instance.MapState.GetTile(tile.X, tile.Z);
                if (!_disregardedTypes.Contains(tile.type) && tile.Building == null)
                {
                    if (tile.hasTree)
                    {
                        deltas.Add(new Delta(tt, Type.DeadForest));
                    }
                    else
                    {
                        deltas.Add(new Delta(tt, Type.Ash));
                    }
                }
            }

            // All deltas go into a single Command, and then every tile view is resynced so the map
            // shows the new types.
            Command c = new Command(deltas);
            MonoSingleton<GameController>.Instance.ExecuteCommand(c);
            
            MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
        }
    }
}
