/*
 * Floods the eligible tiles within Range of HitTile in one command. Dry riverbeds return to
 * rivers, and every other non-ocean, non-rock tile without a building becomes wetland.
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
    public class CreateWetlands : ChangeTerrain
    {
        public override void ChangeTiles()
        {
            // River is not excluded, so existing rivers are rewritten as wetland.
            _disregardedTypes = new List<Model.Type>
            {
                Model.Type.Ocean,
                Model.Type.DirtyOcean,
                Model.Type.Rock
            };
            Type wetland = Type.Wetland;
            List<Delta> deltas = new List<Delta>();

            foreach (var tile in GetTilesInCircle(Range, HitTile))
            {
                Tile tt = MonoSingleton<MapController>.Instance.MapState.GetTile(tile.X, tile.Z);
                if (!_disregardedTypes.Contains(tile.type) && tile.Building == null)
                {
                    if (tile.type == Model.Type.DryRiverbed)
                    {
                        deltas.Add(new Delta(tt, Type.River));
                    }
                    else
                    {
                        deltas.Add(new Delta(tt, wetland));
                    }
                }
            }

            // Executed as one command, and then all tile views are resynced.
            Command c = new Command(deltas);
            MonoSingleton<GameController>.Instance.ExecuteCommand(c);
            
            MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
        }
    }
}
