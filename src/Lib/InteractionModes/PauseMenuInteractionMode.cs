/*
 * Defines a pause mode that shows only the pause menu, locks camera controls and blocks building
 * placement and selection.
 */
using System;
using UnityEngine;
using Utils;

namespace Lib.InteractionModes {
	[Serializable]
	public class PauseMenuInteractionMode : InteractionMode
	{
		public PauseMenuInteractionMode()
		{
			pauseMenuElementState = ElementState.Enabled;
			disableCameraControls = true;
			SetBuildingPlacementState(false, false);
		}
	}
}
