/*
 * Builds a mode that blocks building placement and selection, hides tier completion messages and
 * locks camera controls.
 */
namespace Lib.InteractionModes {
	public class AllDisabledInteractionMode : InteractionMode
	{
		/// <summary>
		/// No element state is changed here, so every element stays at the base default: Disabled
		/// for most elements, Enabled for camera and main lighting.
		/// </summary>
		public AllDisabledInteractionMode()
		{
			SetBuildingPlacementState(false, false);
			showTierCompletionMessages = false;
			disableCameraControls = true;
		}
	}
}
