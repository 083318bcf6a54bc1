/*
 * Defines a touch mode that shows the info panel and blocks placement, selection and camera
 * controls. The goal and climate panels are Contextual and depend on tutorial progress and region.
 */
using System;
using Controller;
using Model;
using Utils;

namespace Lib.InteractionModes {
	[Serializable]
	public class TouchInfoPopupInteractionMode : InteractionMode
	{
		public TouchInfoPopupInteractionMode()
		{
			infoPanelElementState = ElementState.Enabled;
			goalPanelElementState = ElementState.Contextual;
			climatePanelElementState = ElementState.Contextual;
			SetBuildingPlacementState(false, false);
			disableCameraControls = true;
		}

		/// <summary>
		/// This checks Region rather than Mission. The panel is hidden only in the Temperate region
		/// before the research centre has been placed.
		/// </summary>
		protected override bool ShouldEnableClimatePanelContextual()
		{
			return MonoSingleton<GameController>.Instance.Region != Region.Temperate || MonoSingleton<GameController>.Instance.GameState.hasResearchCenterBeenPlaced;
		}

		/// <summary>
		/// The goal panel is hidden while a tutorial is in progress at a step below 8. For example,
		/// step 7 during the tutorial gives !(true &amp;&amp; true), which is false. Step 8, or no
		/// tutorial, gives true.
		/// </summary>
		protected override bool ShouldEnableGoalPanelContextual()
		{
			return !(MonoSingleton<TutorialController>.Instance.TutorialInProgress && MonoSingleton<TutorialController>.Instance.Step < 8);
		}
	}
}
