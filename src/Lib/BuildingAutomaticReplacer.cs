/*
 * Puts a replacement building on a tile after destruction when the tile rules ask for a lava
 * source or a broken radioactive depot. It places the building through GameController, with
 * placement effects optional, and then hides the undo button.
 */
using Model;
using Model.Buildings;
using Model.Buildings.City;
using Model.Buildings.Nature;
using System.Collections.Generic;
using View.Handlers;

namespace Lib
{
  public class BuildingAutomaticReplacer
  {
    public void  ReplaceBuilding(Tile t, bool playPlacementEffects = true)
    {
      // Any other type returned here places nothing; only these two are handled.
      Type buildingType = TileRules.GetBuildingTypeWhenDestroyed(t.type);

      if (buildingType == Type.LavaSource)
      {
        LavaSource replacement = (LavaSource)BuildingFactory.CreateBuilding(
          Type.LavaSource, t.x, t.z, 0);
        // Placement goes through the normal cost path.
        Controller.GameController.Instance.PlaceBuilding(replacement, playPlacementEffects: playPlacementEffects);
      }

      if (buildingType == Type.RadioactiveDepotBroken)
      {
        RadioactiveDepotBroken replacement = (RadioactiveDepotBroken)BuildingFactory.CreateBuilding(
          Type.RadioactiveDepotBroken, t.x, t.z, 0);
        Controller.GameController.Instance.PlaceBuilding(replacement, playPlacementEffects: playPlacementEffects);
      }

      // Runs whether or not a replacement was placed.
      UIHandler.Instance.undoButton.Hide();
    }

    public void ReplaceBuildings(List<Model.Commands.Delta> deltasToCheck)
    {
      foreach (var delta in deltasToCheck)
      {
        Controller.Map.MapController.Instance.MapState.GetTile(delta.x, delta.z);
      }
    }
  }
}
