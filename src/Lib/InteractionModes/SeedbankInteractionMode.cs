/*
 * Defines a seedbank mode that shows the seedbank UI with the goal and utilities panels, locks
 * camera controls and blocks building placement and selection.
 */
using System;
using View.Handlers.Selection;

namespace Lib.InteractionModes {
	[Serializable]
	public class SeedbankInteractionMode : InteractionMode
	{
		public SeedbankInteractionMode()
		{
			goalPanelElementState = ElementState.Enabled;
			utilitiesPanelElementState = ElementState.Enabled;
			seedbankUiElementState = ElementState.Enabled;
			disableCameraControls = true;
			SetBuildingPlacementState(false, false);
		}
	}
}
