/*
 * Defines a mode for the difficulty select screen. It shows that panel, takes over the camera
 * centre point, locks camera controls and blocks building placement and selection.
 */
using UnityEngine;

namespace Lib.InteractionModes {
	public class DifficultySelectInteractionMode : InteractionMode
	{
		public override bool ControlCameraCenterPoint => true;

		public DifficultySelectInteractionMode()
		{
			SetBuildingPlacementState(false, false);
			showTierCompletionMessages = false;
			disableCameraControls = true;
			difficultySelectPanelElementState = ElementState.Enabled;
		}
	}
}
