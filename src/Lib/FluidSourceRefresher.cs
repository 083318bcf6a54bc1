/*
 * Once new riverbed tiles appear, gathers each fluid source whose range reaches those tiles or
 * their neighbours. It then re-runs every source once with a zero-currency command and plays a
 * lava or river flood-fill outward from it.
 */
using Controller;
using Controller.Map;
using Model;
using Model.Buildings;
using Model.Buildings.Interfaces;
using Model.Buildings.Nature;
using Model.Commands;
using System.Collections.Generic;
using UnityEngine;
using View.Effects.TileAnims;

namespace Lib
{
  public class FluidSourceRefresher
  {
    public void RefreshAnyAdjacentFluidSources(List<Delta> newRiverbedTiles)
    {
      // A set, so a source near several new tiles is refreshed only once.
      HashSet<IFluidSource> fluidSources = new HashSet<IFluidSource>();

      foreach (var delta in newRiverbedTiles)
      {
        // Scans the 3×3 block around each delta, the delta included: a delta at (4, 7) checks x
        // 3..5 and z 6..8.
        for (int x = -1; x <= 1; x++)
        {
          for (int z = -1; z <= 1; z++)
          {
            Tile tile = MapController.Instance.MapState.GetTile(delta.x + x, delta.z + z);
            if (tile == null)
            {
              // Null tiles are skipped.
              continue;
            }
            foreach (var building in tile.BuildingsInRange)
            {
              if (building is IFluidSource s)
              {
                fluidSources.Add(s);
              }
            }
          }
        }
      }

      foreach (var fluidSourceFromSet in fluidSources)
      {
        // The cast requires each fluid source found to be a Building.
        Building sourceBuilding = (Building)fluidSourceFromSet;
        Command cmd = new Command(sourceBuilding) { currencyDelta = 0 };
        GameController.Instance.ExecuteCommand(cmd);
        
        TileAnimFloodFill.FillOutwards(
          new Vector2Int(sourceBuilding.x, sourceBuilding.z), 
          fluidSourceFromSet.TileIntervals(), 
          delay: 2f, 
          fluidSourceFromSet,
          fluidSourceFromSet is LavaSource ? Type.Lava : Type.River);
      }
    }
  }
}
