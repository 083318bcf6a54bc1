/*
 * Raises every tile within Range of the hit tile by one height step in one command, then forces a
 * sync of all tiles. Tiles deeper than -1 keep their type; any other tile becomes Wasteland.
 */
using System.Collections.Generic;
using Controller;
using Controller.Map;
using Model;
using Model.Commands;
using View.Tiles.Gameplay;
using Utils;

namespace Lib.Powers
{
  public class RaiseLand : ChangeTerrain
  {
    public override void ChangeTiles()
    {
      List<Delta> deltas = new List<Delta>();
      
      foreach (var changedTile in GetTilesInCircle(Range, HitTile))
      {
        Tile addHeightTile = MonoSingleton<MapController>.Instance.MapState.GetTile(changedTile.X, changedTile.Z);
        
        // A tile at -3 goes to -2 and keeps its type; a tile at -1 goes to 0 and becomes
        // Wasteland.
        if (addHeightTile.height < -1)
        {
          Delta changeWaterHeight = new Delta(addHeightTile, addHeightTile.type, null, null, addHeightTile.height + 1, null, null, true, -98);
          deltas.Add(changeWaterHeight);
        }
        else
        {
          Delta changeType = new Delta(addHeightTile, Model.Type.Wasteland, null, null, addHeightTile.height + 1, null, null, true, -98);
          deltas.Add(changeType);
        }
      }

      // One command covers every changed tile.
      Command c = new Command(deltas);
      MonoSingleton<GameController>.Instance.ExecuteCommand(c);
      MonoSingleton<MapSyncController>.Instance.ForceSyncAllTiles();
    }
  }
}
