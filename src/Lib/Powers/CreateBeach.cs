/*
 * Turns eligible land within Range of HitTile into beach, sometimes with vegetation. Ocean or
 * DirtyOcean tiles in the circle become coral, and everything is applied in one command.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Model;
using Model.Commands;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Lib.Powers
{
    public class CreateBeach : ChangeTerrain
    {
        /// <summary>
        /// Percent chance per tile of beach vegetation. Random.Range(0, 100) yields 0 to 99, so a
        /// value of 20 passes for 21 of the 100 results, which is 21%.
        /// </summary>
        [SerializeField] private float _beachVegetationChance = 20;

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
                Tile tt = MonoSingleton<MapController>.Instance.MapState.GetTile(tile.X, tile.Z);
                if (!_disregardedTypes.Contains(tile.type) && tile.Building == null)
                {
                    if (Random.Range(0, 100) <= _beachVegetationChance)
                    {
                        deltas.Add(new Delta(tt, Type.BeachVegetation));
                    }
                    else
                    {
                        deltas.Add(new Delta(tt, Type.Beach));
                    }
                }
                // Add a coral reef when here is ocean
                else if (tile.type == Type.Ocean || tile.type == Type.DirtyOcean)
                {
                    deltas.Add(new Delta(tt, Type.Coral));
                }
            }

            // Applied as one command, followed by a full resync of the tile views.
            Command c = new Command(deltas);
            MonoSingleton<GameController>.Instance.ExecuteCommand(c);
            
            MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
        }
    }
}
