/*
 * Defines a mode that shows the handbook and utilities panel, locks camera controls and blocks
 * building placement and selection.
 */
using UnityEngine;

namespace Lib.InteractionModes {
	[System.Serializable]
	public class HandbookInteractionMode : InteractionMode
	{
		public HandbookInteractionMode()
		{
			utilitiesPanelElementState = ElementState.Enabled;
			handbookElementState = ElementState.Enabled;
			disableCameraControls = true;
			SetBuildingPlacementState(false, false);
		}
	}
}
