/*
 * Placement step whose Execute does nothing, so it contributes only its type and the inherited
 * time and coords.
 */
using System;
using Global;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Utils;
using View.Handlers;
using View.Handlers.Selection;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    [Serializable]
    public class StartRecording : PlacementInstruction
    {
        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef) { }
    }
}
