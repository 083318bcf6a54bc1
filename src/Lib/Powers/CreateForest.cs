/*
 * Plants forest over eligible land within Range of HitTile, applied as one command. On the
 * TropicalIsland mission, wetlands become mangroves and trees are tropical. Elsewhere, each tile
 * becomes forest ground or forest by chance.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Framework;
using Model;
using Model.Commands;
using Type = Model.Type;
using UnityEngine;
using Utils;
using View;
using View.Handlers.Selection;
using View.Tiles.Gameplay;
using Random = UnityEngine.Random;

namespace Lib.Powers
{
    public class CreateForest : ChangeTerrain
    {
        /// <summary>
        /// Percent chance of ForestGround instead of trees. With 70, the results 0 to 70 of
        /// Random.Range(0, 100) pass, so about 71% of eligible tiles become ground.
        /// </summary>
        [SerializeField] private float _forestGroundChance = 70;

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
                // The tree type is chosen for each tile but depends only on the mission, so it is
                // the same for every tile in one call.
                Type forest = Type.Forest;
                if (MonoSingleton<GameController>.Instance.GameState.missionKey == Model.Mission.TropicalIsland)
                {
                    forest = Type.TropicalForest;
                }

                if (!_disregardedTypes.Contains(tile.type) && tile.Building == null)
                {
                    // The wetland check comes first, so on TropicalIsland wetland tiles never go
                    // through the random roll.
                    if (MonoSingleton<GameController>.Instance.GameState.missionKey == Model.Mission.TropicalIsland && tile.type == Model.Type.Wetland)
                    {
                        deltas.Add(new Delta(tt, Type.Mangroves));
                    }
                    else if (Random.Range(0, 100) <= _forestGroundChance)
                    {
                        deltas.Add(new Delta(tt, Type.ForestGround));
                    }
                    else
                    {
                        deltas.Add(new Delta(tt, forest));
                    }
                }
            }

            Command c = new Command(deltas);
            MonoSingleton<GameController>.Instance.ExecuteCommand(c);
            
            MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
        }
    }
}
