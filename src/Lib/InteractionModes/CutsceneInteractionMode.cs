/*
 * Defines a cutscene mode that takes over the camera centre point, locks camera controls and
 * blocks building placement and selection. It also hides tier completion messages and disables the
 * camera and main lighting elements.
 */
namespace Lib.InteractionModes {
	public class CutsceneInteractionMode : InteractionMode
	{
		public override bool ControlCameraCenterPoint => true;

		public CutsceneInteractionMode()
		{
			SetBuildingPlacementState(false, false);
			showTierCompletionMessages = false;
			disableCameraControls = true;
			// Camera and main lighting start out Enabled in the base class, so they have to be
			// switched off explicitly here.
			cameraElementState = ElementState.Disabled;
			mainLightingElementState = ElementState.Disabled;
		}
	}
}
