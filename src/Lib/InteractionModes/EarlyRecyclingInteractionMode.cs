/*
 * Defines a mode that shows the early recycling, goal and utilities panels and blocks both
 * building placement and building selection.
 */
using UnityEngine;

namespace Lib.InteractionModes {
	[System.Serializable]
	public class EarlyRecyclingInteractionMode : InteractionMode
	{
		public EarlyRecyclingInteractionMode()
		{
			earlyRecyclingPanelElementState = ElementState.Enabled;
			goalPanelElementState = ElementState.Enabled;
			utilitiesPanelElementState = ElementState.Enabled;
			SetBuildingPlacementState(false, false);
		}
	}
}
