/*
 * Placement step that changes one tile at coords by type, height or concrete height, according to
 * placementMode, through the shared helpers in PlacementInstruction.
 */
using System;
using Controller.Map;
using Global;
using UnityEngine;
using Utils;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    [Serializable]
    public class PlaceSingleTile : PlacementInstruction
    {
        [SerializeField] private TileInstructionPlacementMode placementMode;
        public Model.Type type;
        public int height;
        public int concreteHeight;

        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            // Whether the change is also synced to the view is decided by time, inside the
            // helpers.
            Model.Tile tile = MonoSingleton<MapController>.Instance.MapState.GetTile(coords);
            // Nothing happens when coords is off the map; CalderaLake and other modes are ignored
            // here.
            if (tile)
            {
                switch (placementMode)
                {
                    case TileInstructionPlacementMode.Type:
                        ChangeTileTypeAt(tile, type);
                        break;
                    case TileInstructionPlacementMode.Height:
                        ChangeTileHeight(tile, height);
                        break;
                    case TileInstructionPlacementMode.Concrete:
                        ChangeTileConcreteHeight(tile, concreteHeight);
                        break;
                }
                
            }
        }
    }
}
