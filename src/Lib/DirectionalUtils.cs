/*
 * Gives the horizontal unit direction from a command's building to a delta's tile, ignoring
 * height.
 */
using Model.Buildings;
using Model.Commands;
using UnityEngine;

namespace Lib
{
  public static class DirectionalUtils
  {
    public static Vector3 GetDirFromCommandToDelta(Delta delta, Command command)
    {
      if ((delta == null || command == null) || (command.building == null))
      {
        // This fallback diagonal is not normalized; its length is about 1.41.
        return new Vector3(1, 0, 1);
      }
      var dir = new Vector3(delta.x, 0, delta.z) - new Vector3(command.building.x, 0, command.building.z);
      return dir.normalized;
    }
  }
}
