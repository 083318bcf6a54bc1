/*
 * Placement step that sets Unity's global time scale; PostStepsCleanup always restores 1, whatever
 * the earlier steps set.
 */
using Global;
using UnityEngine;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    public class SetTimeScale : PlacementInstruction
    {
        [SerializeField] private float timeScale = 1;
        
        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef)
        {
            Debug.Log($"Set time scale to {timeScale}");
            // A value of 0 pauses scaled time, including WaitForSeconds delays.
            Time.timeScale = timeScale;
        }

        public override void PostStepsCleanup()
        {
            Debug.Log(($"Reset time scale to 1"));
            Time.timeScale = 1;
        }
    }
}
