/*
 * Placement step that drops the building currently held by SelectionHandler at coords. It then
 * shows a click effect at the fake cursor's position rather than at the tile.
 */
using System;
using Controller.Map;
using Framework;
using Global;
using UnityEngine;
using View.Handlers.Selection;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    [Serializable]
    public class PlaceSelectedBuilding : PlacementInstruction
    {
        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {

            // A building must already be selected, for example by a SelectBuilding step, since
            // this log reads its type.
            Debug.Log($"Placing selected building {Utils.MonoSingleton<SelectionHandler>.Instance.CurrentlySelectedBuilding.type}");
            View.Tiles.Gameplay.GameplayTile gameplayTile = Utils.MonoSingleton<MapController>.Instance.GetGameplayTile(coords);
            if (gameplayTile != null)
            {
                // When coords has no gameplay tile, the building is placed wherever it already is.
                Utils.MonoSingleton<SelectionHandler>.Instance.UpdateBuildingPosition(gameplayTile);
            }
            Utils.MonoSingleton<SelectionHandler>.Instance.PlaceCurrentBuilding();
            ShowClickAt(FakeCursor.Instance.GetPosition());
        }
    }
}
