using System;
using Global;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;
using View.Handlers;
using View.Handlers.Selection;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    /// <summary>
    /// Assumes the building is already selected (probably because it was placed in the last frame).
    /// </summary>
    [Serializable]
    public class RotateSelectedBuilding : PlacementInstruction
    {
        /// <summary>
        /// Direction used for one rotation step.
        /// </summary>
        [SerializeField] private RotateBuildingDirection direction;

        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            Debug.Log($"Rotating selected building {MonoSingleton<SelectionHandler>.Instance.CurrentlySelectedBuilding.type} in direction {direction}");
            MonoSingleton<SelectionHandler>.Instance.RotateCurrentBuilding(direction);
        }
    }
}
