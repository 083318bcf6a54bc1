/*
 * Placement step that asks SelectionHandler to create a new building of buildingType as the
 * current selection, ready for later selected-building steps.
 */
using System;
using Global;
using UnityEngine;
using Utils;
using View.Handlers.Selection;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    [Serializable]
    public class SelectBuilding : PlacementInstruction
    {
        [SerializeField] private Model.Type buildingType;
        
        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            Debug.Log($"Selecting building {buildingType}");
            MonoSingleton<SelectionHandler>.Instance.CreateNewBuilding(buildingType, true);
        }
    }
}
