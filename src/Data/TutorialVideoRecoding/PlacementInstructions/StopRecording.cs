/*
 * Placement step with an empty Execute; it differs from StartRecording only by type.
 */
using Global;

namespace Data.TutorialVideoRecoding.PlacementInstructions
{
    public class StopRecording : PlacementInstruction
    {
        public override void Execute(TutorialVideoRecorder tutorialVideoRecorder, CampaignStateManager campaignRef) { }
    }
}
